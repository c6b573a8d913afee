namespace CForce2.Engine
{
    /// <summary>
    /// State of the controller. A case that is not running is Stopped; Running lasts from the
    /// start of the time loop until the loop ends.
    /// </summary>
    public enum ControllerStatus
    {
        NotYetStarted,
        Running,
        Stopped
    }

    /// <summary>
    /// State of one model in the run summary.
    /// </summary>
    public enum ModelRunStatus
    {
        Waiting,
        Running,
        Stopped
    }

    public enum ControllerMessageTypes
    {
        Information,
        Warning,
        Error
    }

    public enum ControllerMessageOwner
    {
        CForce,
        SYVOLIAModel,
        LedaFlow
    }
}
