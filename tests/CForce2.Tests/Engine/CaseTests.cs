/*
 * Drives a case through the main view model's commands as a user would: create, save, save as,
 * open, close, validate, refresh and exit. The registered interaction handlers record every
 * message shown and answer every file dialog with whatever path the test last put in answer.
 * Datasets are written to a temporary folder, models are added and wells coupled by name the way
 * the model pages do it, and then the tests check titles and which commands may execute. They also
 * check the .lck files that mark who owns a case, the saved XML, and the couplings and time series
 * derived from the models.
 */
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using CForce2.Engine;
using CForce2.ViewModels;
using ReactiveUI;
using Splat;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Engine;

/// <summary>
/// The case as the main window drives it: VmMain's commands, with the file dialogs answering with
/// a path the test chose and the message box recording what it is shown.
/// </summary>
[Collection("VmMain")]
public sealed class CaseTests : IDisposable
{
    /// <summary>
    /// Every file a test creates, case files and their .lck locks included, lives here and is
    /// deleted in Dispose.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("case").FullName;
    /// <summary>
    /// Messages shown through Interactions.ShowMessage, in order; tests read the last one or the
    /// only one.
    /// </summary>
    private readonly List<string> shown = new();
    private readonly CompositeDisposable handlers = new();
    private readonly VmMain vm;
    /// <summary>
    /// Path returned by the next file dialog; it is read through a lambda, so changing it between
    /// commands changes the answer.
    /// </summary>
    private string answer;

    public CaseTests()
    {
        Handlers(handlers, shown, () => answer);
        vm = new VmMain();
    }

    /// <summary>What InteractionHandlers and MainWindow register, answering with the given path.</summary>
    internal static void Handlers(CompositeDisposable d, List<string> shown, Func<string> path)
    {
        // Registered as the IScheduler so code that resolves its scheduler through Splat runs work
        // at once on the calling thread.
        Locator.CurrentMutable.RegisterConstant<IScheduler>(ImmediateScheduler.Instance);
        // Every message is recorded and acknowledged straight away, so no command waits on a user.
        d.Add(Interactions.ShowMessage.RegisterHandler(c => { shown.Add(c.Input); c.SetOutput(Unit.Default); }));
        d.Add(Interactions.SaveFile.RegisterHandler(c => c.SetOutput(path())));
        d.Add(Interactions.OpenFile.RegisterHandler(c => c.SetOutput(path())));
    }

    public void Dispose()
    {
        // The case may still hold its lock, which is released before the folder is deleted.
        vm.CfCase?.ReleaseFileLock();
        handlers.Dispose();
        Directory.Delete(dir, true);
    }

    private string P(string name) => Path.Combine(dir, name);
    private static bool Can(ICommand c) => c.CanExecute(null);
    /// <summary>
    /// Blocks until the command's observable completes, so each step sees the effects of the one
    /// before.
    /// </summary>
    private static void Run(ReactiveCommand<Unit, Unit> c) => c.Execute().Wait();

    private string Dataset(string name, string wells, string outboard = "*OUTBOARD 'LedaFlow'\n*OB-IPR *WELL *LAYER")
    {
        // Writes one *WELL and *PERF pair per space-separated name; the outboard section defaults
        // to one with IPR output, and an empty string leaves it out.
        File.WriteAllText(P(name + ".dat"), "*INUNIT *SI *OUTUNIT *SI\n*COMPNAME 'CO2' 'C1' *MW 44.01 16.043\n*DATE 2030 01 01\n" +
            string.Concat(wells.Split(' ').Select(w => $"*WELL '{w}'\n*PERF '{w}'\n  1510 1500 50 2e6\n")) + $"*DATE 2030 02 01\n{outboard}\n*STOP\n");
        return P(name + ".dat");
    }

    // As the models page adds them: the model joins the case, then wells are coupled by name.
    private SyvoliaModel AddDataset(string wells)
    {
        // The file is named after the number of models already in the case, so each call writes a
        // new dataset.
        var m = SyvoliaAdapter.GetSyvoliaModel(Dataset("res" + vm.CfCase.SyvoliaModels.Count, wells));
        vm.CfCase.SyvoliaModels.Add(m);
        vm.CfCase.AutoCoupleWellsByName();
        return m;
    }

    private LedaFlowModel AddCase(string uuid, string wells)
    {
        // The uuid becomes the model's ModelId in the run summary, and CaseName is what couplings
        // record.
        var m = new LedaFlowModel { Uuid = uuid, CaseName = "case " + uuid };
        m.WellNames.AddRange(wells.Split(' '));
        m.ComponentNames.AddRange(new[] { "CO2", "N2" });
        vm.CfCase.LedaFlowModels.Add(m);
        vm.CfCase.AutoCoupleWellsByName();
        return m;
    }

    [Fact]
    public void NewCaseIsTitledNewAndStartsOnlyWithACoupling()
    {
        Assert.Equal("CO2LINK", vm.Title);
        Run(vm.CreateNewCommand);
        Assert.Equal("CO2LINK -- New", vm.Title);
        // Start needs a case with at least one coupling; creating or saving an empty case does not
        // enable it.
        Assert.False(Can(vm.StartCommand));
        answer = P("a.cfc");
        Run(vm.SaveAsCommand);
        Assert.False(Can(vm.StartCommand));
        AddDataset("INJ1");
        AddCase("u1", "INJ1");
        Assert.True(Can(vm.StartCommand));
        // a controller that has not run yet starts from its own page too
        vm.Controller.Status = ControllerStatus.NotYetStarted;
        var view = new VmController(vm);
        Assert.True(Can(view.StartCommand) && Can(vm.StartCommand));
        view.Dispose();
    }

    [Fact]
    public void SaveAsWritesTheCaseAndTakesItsLockUnlessTheTargetIsLocked()
    {
        Run(vm.CreateNewCommand);
        answer = P("a.cfc");
        Run(vm.SaveCommand);
        // Saving a new case goes through the save dialog and takes a .lck file beside the .cfc.
        Assert.True(File.Exists(answer) && File.Exists(P("a.lck")));
        Assert.Equal("CO2LINK -- " + answer, vm.Title);

        // An existing b.lck marks b.cfc as owned elsewhere, so Save As must refuse it and leave
        // the current case as it was.
        File.WriteAllText(P("b.lck"), "");
        answer = P("b.cfc");
        Run(vm.SaveAsCommand);
        Assert.Equal("Cannot save to: " + answer + " because it is locked by another process.", shown.Single());
        Assert.False(File.Exists(answer));
        Assert.Equal("CO2LINK -- " + P("a.cfc"), vm.Title);

        answer = P("c.cfc");
        Run(vm.SaveAsCommand);
        // A successful Save As moves the lock: the old path's lock goes and the new path's is
        // taken.
        Assert.True(!File.Exists(P("a.lck")) && File.Exists(P("c.lck")));

        // a place that cannot be written: the library's message is shown, the case keeps its path and lock
        answer = P("missing/d.cfc");
        Run(vm.SaveAsCommand);
        Assert.Contains("d.cfc", shown.Last());
        Assert.True(vm.CfCase.OwnsLock && File.Exists(P("c.lck")) && Can(vm.SaveCommand));
        Assert.Equal("CO2LINK -- " + P("c.cfc"), vm.Title);
    }

    [Fact]
    public void OpenedCaseEqualsTheSavedOneAndIsReadOnlyWithoutItsLock()
    {
        Run(vm.CreateNewCommand);
        var cfc = vm.CfCase;
        AddDataset("INJ1 INJ2");
        AddCase("u1", "INJ1 INJ2");
        // Index pairs between the two well lists; -1 marks a well left unpaired, and it must
        // survive the round trip.
        cfc.WellCouplings[0].pairLFName2GEMName[0] = 0;
        cfc.WellCouplings[0].pairLFName2GEMName[1] = -1;
        var s = cfc.Controller.Settings;
        (s.VariableTimeStepping, s.PerLayerZone, s.CenterTolerence, s.MaxTimeSteps) = (true, true, 2.5, 7);
        // Steps times Sizes gives the entry's Total, 3 × 60 = 180, which is checked after
        // reopening.
        s.lstTSEntry.Add(new TSEntry { ID = 1, Steps = 3, Sizes = 60, FastForward = true });
        cfc.SyvoliaAdapter.NumThreads = 4;
        cfc.LedaFlowAdapter.CaseStoreDir = dir;
        // The model summary and then the time-series list must be built before their entries are
        // set below.
        cfc.InitializeModelSummary();
        cfc.InitializeCtsList();
        cfc.Result.RunSummaryList[1].RunTime = TimeSpan.FromSeconds(1.5);
        // Two couplings with six series each give twelve entries, and index 9 falls in the second
        // coupling's six, which the reopened case must point back to as the same object.
        cfc.Result.CtsList[9].SyvoliaPerfValues.Add(new() { 150.5 });
        cfc.Result.SyvoliaTimesDay.Add(0.25);
        answer = P("a.cfc");
        Run(vm.SaveAsCommand);
        Run(vm.CloseCommand);

        Run(vm.OpenCommand);
        var o = vm.CfCase;
        // Writing the reopened case again and comparing the text checks that the round trip loses
        // or changes nothing.
        XmlFileHelper.WriteObjectToFile(o, P("b.cfc"), "");
        Assert.Equal(File.ReadAllText(answer), File.ReadAllText(P("b.cfc")));
        Assert.True(o.OwnsLock && o.SyvoliaModels[0].isValid());
        Assert.Equal(new[] { "INJ1", "INJ2" }, o.SyvoliaModels[0].WellNames);
        Assert.Equal(new[] { "CO2", "N2" }, o.LedaFlowModels[0].ComponentNames);
        Assert.Equal((true, "case u1", -1), (o.WellCouplings[0].AutoCoupled, o.WellCouplings[0].LedaFlowCaseName, o.WellCouplings[0].pairLFName2GEMName[1]));
        Assert.Equal((2.5, 180), (o.Controller.Settings.CenterTolerence, o.Controller.Settings.lstTSEntry[0].Total));
        Assert.Equal((4, dir), (o.SyvoliaAdapter.NumThreads, o.LedaFlowAdapter.CaseStoreDir));
        Assert.Equal((1.5, 150.5, 0.25), (o.Result.RunSummaryList[1].RunTime.TotalSeconds, o.Result.CtsList[9].SyvoliaPerfValues[0][0], o.Result.SyvoliaTimesDay[0]));
        Assert.Same(o.WellCouplings[1], o.Result.CtsList[9].WellCouple);
        Assert.Equal(2, o.WellCoupleCount);

        Run(vm.CloseCommand);
        // A directory under the lock's name cannot be taken as a lock, so the case opens
        // read-only.
        Directory.CreateDirectory(P("a.lck"));
        Run(vm.OpenCommand);
        Assert.Equal("CO2LINK -- " + answer + " [Read-Only]", vm.Title);
        // A read-only case can be neither saved in place nor started.
        Assert.False(Can(vm.SaveCommand) || Can(vm.StartCommand));
        answer = P("c.cfc");
        Run(vm.SaveAsCommand);    // saved under a new name, the case owns that lock
        Assert.True(Can(vm.SaveCommand) && Can(vm.StartCommand));
    }

    [Fact]
    public void OpeningACaseLockedByAnotherInstanceLeavesItsLockButNotOneLeftBehind()
    {
        Run(vm.CreateNewCommand);
        answer = P("a.cfc");
        Run(vm.SaveAsCommand);
        Run(vm.CloseCommand);
        // Opening through CForceCase directly takes the lock as a second running instance would.
        var other = CForceCase.CreateFromFile(answer);    // as another running instance opens it
        Run(vm.OpenCommand);
        Assert.True(other.OwnsLock && File.Exists(P("a.lck")));
        Assert.Equal("CO2LINK -- " + answer + " [Read-Only]", vm.Title);
        Assert.False(Can(vm.SaveCommand));
        other.ReleaseFileLock();
        File.WriteAllText(P("a.lck"), "");                // left behind by an ended session
        Run(vm.OpenCommand);
        // An empty lock file with no live owner is taken over instead of making the case
        // read-only.
        Assert.True(vm.CfCase.OwnsLock && Can(vm.SaveCommand));
    }

    [Fact]
    public void SaveWritesTheOpenCaseAndNewOpenAndCloseReleaseItsLock()
    {
        Run(vm.CreateNewCommand);
        answer = P("c.cfc");
        Run(vm.SaveAsCommand);
        // Starting a new case releases the previous case's lock, as the check of c.lck below
        // shows.
        Run(vm.CreateNewCommand);
        answer = P("a.cfc");
        Run(vm.SaveAsCommand);
        vm.CfCase.Controller.Settings.MaxTimeSteps = 42;
        Run(vm.SaveCommand);
        // The in-place save writes the changed setting into the XML.
        Assert.Contains("<MaxTimeSteps>42</MaxTimeSteps>", File.ReadAllText(answer));
        Assert.Equal((false, true), (File.Exists(P("c.lck")), File.Exists(P("a.lck"))));
        answer = P("c.cfc");
        // Opening another case releases the current lock and takes the opened case's lock.
        Run(vm.OpenCommand);
        Assert.Equal((true, false), (File.Exists(P("c.lck")), File.Exists(P("a.lck"))));
        Run(vm.CloseCommand);
        Assert.Null(vm.CfCase);
        Assert.Equal(("CO2LINK", false), (vm.Title, File.Exists(P("c.lck"))));
    }

    [Fact]
    public void ExitSavesTheCaseAndReleasesItsLockUnlessReadOnly()
    {
        Run(vm.CreateNewCommand);
        answer = P("a.cfc");
        Run(vm.SaveAsCommand);
        Run(vm.CloseCommand);
        // The child opens the case, raises MaxTimeSteps by one and exits; the saved value of 1 and
        // the absent lock file show that exit wrote the case and released the lock.
        Assert.Equal(0, ExitInChildProcess());
        Assert.Contains("<MaxTimeSteps>1</MaxTimeSteps>", File.ReadAllText(answer));
        Assert.False(File.Exists(P("a.lck")));
        Directory.CreateDirectory(P("a.lck"));
        // With a directory blocking the lock, the child opens the case read-only, so exit writes
        // nothing and the value stays 1 instead of 2.
        Assert.Equal(0, ExitInChildProcess());
        Assert.Contains("<MaxTimeSteps>1</MaxTimeSteps>", File.ReadAllText(answer));
    }

    // Exit ends the process, so a child process of this test assembly opens the case, changes it
    // and exits (StartupHook).
    private int ExitInChildProcess()
    {
        string me = typeof(CaseTests).Assembly.Location;
        // The test assembly is started with dotnet and is also named as the startup hook, so
        // StartupHook.Initialize runs in the child; the case path travels in an environment
        // variable.
        var psi = new ProcessStartInfo("dotnet", $"\"{me}\"") { UseShellExecute = false };
        psi.Environment["DOTNET_STARTUP_HOOKS"] = me;
        psi.Environment[global::StartupHook.CaseVariable] = answer;
        using var p = Process.Start(psi);
        // A child that hangs is killed with its process tree after 60 seconds; the second wait
        // makes ExitCode readable in either case.
        if (!p.WaitForExit(60000))
            p.Kill(true);
        p.WaitForExit();
        return p.ExitCode;
    }

    [Fact]
    public void CouplingByNamePairsEachWellOnceAndFollowsTheModels()
    {
        Run(vm.CreateNewCommand);
        var cfc = vm.CfCase;
        var sm = AddDataset("INJ1 INJ2 PROD1");
        var l1 = AddCase("u1", "INJ1 INJ2");
        AddCase("u2", "INJ1 X");
        // Calling it a second time must not add any coupling twice.
        cfc.AutoCoupleWellsByName();
        // Each dataset well is paired at most once: INJ1 and INJ2 go to case u1, u2's INJ1 finds
        // that dataset well already taken, and X has no match, so two couplings result.
        Assert.Equal(new[] { "INJ1/INJ1/case u1/u1", "INJ2/INJ2/case u1/u1" },
            cfc.WellCouplings.Where(w => w.AutoCoupled && w.SyvoliaDatPath == sm.SyvoliaDatPath)
                .Select(w => $"{w.SyvoliaWellName}/{w.LedaFlowWellName}/{w.LedaFlowCaseName}/{w.LedaFlowUuid}"));
        Assert.Equal(2, cfc.WellCoupleCount);

        cfc.InitializeModelSummary();
        // One run summary per model, the dataset first, identified by its path or by the case's
        // uuid.
        Assert.Equal(new[] { sm.SyvoliaDatPath + " GEM", "u1 LedaFlow", "u2 LedaFlow" },
            cfc.Result.RunSummaryList.Select(x => x.ModelId + " " + x.ModelType));
        cfc.InitializeCtsList();
        // Six series per coupling, one per name in strSyvoliaNames, so two couplings give twelve.
        Assert.Equal(12, cfc.Result.CtsList.Count);
        Assert.Equal(CoupledTimeSeries.strSyvoliaNames, cfc.Result.FindCtsListByWellCouple(cfc.WellCouplings[1]).Select(c => c.SyvoliaPropertyName));

        // the well dialog replaces the couplings by new objects
        var auto = cfc.WellCouplings[1];
        var manual = new WellCoupling { LedaFlowCaseName = "case u2", LedaFlowUuid = "u2", LedaFlowWellName = "X", SyvoliaDatPath = sm.SyvoliaDatPath, SyvoliaWellName = "PROD1" };
        cfc.WellCouplings.Clear();
        cfc.WellCouplings.Add(auto);
        cfc.WellCouplings.Add(manual);
        // Rebuilds the series for the replaced objects: the new manual coupling gets its six, and
        // the total stays twelve.
        cfc.WellPairsChanged();
        Assert.Equal(6, cfc.Result.FindCtsListByWellCouple(manual).Count);
        Assert.Equal(12, cfc.Result.CtsList.Count);

        // Removing a model removes the couplings that use it; the manual coupling is to case u2,
        // so it stays until its dataset is removed.
        cfc.RemoveCoupleByLdfModel(l1);
        Assert.Same(manual, cfc.WellCouplings.Single());
        cfc.RemoveCoupleBySyvoliaModel(sm);
        Assert.Equal(0, cfc.WellCoupleCount);
    }

    [Fact]
    public void ValidateReportsWhatWouldStopARunAndRefreshRaisesTheCounters()
    {
        Run(vm.CreateNewCommand);
        var cfc = vm.CfCase;
        AddDataset("INJ1");
        AddCase("u1", "INJ1");
        Run(vm.ValidateCommand);
        Assert.Equal("The case is valid.", shown.Last());

        cfc.SyvoliaModels.Add(SyvoliaAdapter.GetSyvoliaModel(Dataset("noob", "W1", "")));
        cfc.SyvoliaModels.Add(SyvoliaAdapter.GetSyvoliaModel(Dataset("noipr", "W2", "*OUTBOARD 'LedaFlow'\n*OB-IPR *LAYER")));
        // A coupling with no dataset path, so its well cannot be found.
        cfc.WellCouplings.Add(new WellCoupling { SyvoliaWellName = "GONE", LedaFlowWellName = "INJ1" });
        // a well of another dataset than the coupling's own, which the run would skip
        cfc.WellCouplings.Add(new WellCoupling { SyvoliaDatPath = P("noob.dat"), SyvoliaWellName = "INJ1", LedaFlowUuid = "u1", LedaFlowWellName = "INJ1" });
        // Variable stepping with an empty step table is reported too.
        cfc.Controller.Settings.VariableTimeStepping = true;
        Run(vm.ValidateCommand);
        // Messages are joined by newlines in this order: datasets without an outboard section,
        // datasets without IPR output, invalid pairs, then the time-step table.
        Assert.Equal($"Selected dataset \"{P("noob.dat")}\" doesn't contain *OUTBOARD setting with LedaFlow.\n" +
            $"Selected dataset \"{P("noipr.dat")}\" doesn't output well IPR tables in OUTBOARD data.\n" +
            "Invalid well-pair: GONE/INJ1\nInvalid well-pair: INJ1/INJ1\nThe variable time-step table is empty.", shown.Last());
        cfc.WellCouplings.Clear();
        Run(vm.ValidateCommand);
        Assert.Contains("No well is coupled.", shown.Last());

        answer = P("a.cfc");
        Run(vm.SaveAsCommand);
        var c = vm.Controller;
        // Refresh can execute only while the controller is running.
        Assert.False(Can(vm.RefreshCommand));
        c.Status = ControllerStatus.Running;
        // Refresh must raise each counter by exactly one.
        var counts = (c.MessageChangeCount + 1, c.ModelChangeCount + 1);
        var view = new VmController(vm);
        c.Messages.Add(new ControllerMessage(ControllerMessageOwner.CForce, ControllerMessageTypes.Information, "not yet shown"));
        Run(vm.RefreshCommand);
        Assert.Equal(counts, (c.MessageChangeCount, c.ModelChangeCount));
        // A message added while running reaches the controller page only on refresh.
        Assert.Equal("not yet shown", view.MessagesToShow.Single().Message);
        view.Dispose();
    }

    [Fact]
    public void ObservableAsPropertiesOfTheMainViewModelFollowTheCase()
    {
        Assert.Null(vm.Controller);
        // With no case the controller is null and the status reads Stopped.
        Assert.Equal(ControllerStatus.Stopped, vm.ControllerStatus);
        Run(vm.CreateNewCommand);
        Assert.Same(vm.CfCase.Controller, vm.Controller);
        vm.Controller.Status = ControllerStatus.Running;
        Assert.Equal(ControllerStatus.Running, vm.ControllerStatus);
        // Opening another case is refused while the controller is running.
        Assert.False(Can(vm.OpenCommand));
    }
}
