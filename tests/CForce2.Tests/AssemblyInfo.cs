// The tests share SYVOLIA_HOME, the wellbore server's port and the view models' interaction handlers.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
