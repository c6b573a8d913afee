/*
 * Drives full coupled runs through the main window's commands. The constructor creates a new case,
 * points it at the reservoir simulator home, a wellbore case store and the server program, and
 * sets three one-day steps. Helpers add datasets and store cases, couple wells by name, save,
 * start and poll the controller's messages. Every status the view model reports is collected in
 * statuses, and assertions then read results, messages, run folders and logs. Dispose releases the
 * simulator tasks, the server and the file locks, and restores the scheduler and home variable a
 * test may change.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using CForce2.Engine;
using CForce2.Tests.Engine;
using CForce2.Tests.Reservoir;
using CForce2.ViewModels;
using ReactiveUI;
using Splat;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Run;

/// <summary>
/// The coupled run as the main window starts it (VmMain.StartCommand, CForceController.Start, run):
/// the reservoir simulator stand-in found through SYVOLIA_HOME, the wellbore server stand-in through
/// the case's LedaFlowAdapter settings, both running as their own processes.
/// </summary>
[Collection("VmMain")]
public sealed class RunTests : IDisposable
{
    /// <summary>
    /// Equals getSCDensity, where 44.01 is the dataset's CO2 molar weight, so rate × RhoSc turns
    /// m3/day into kg/day for the IPR checks.
    /// </summary>
    const double RhoSc = 44.01 / 28.97 * 1.2232;  // kg/m3 of the injected CO2 as the controller takes it
    readonly string dir = Directory.CreateTempSubdirectory("run").FullName;
    readonly CompositeDisposable handlers = new();
    readonly List<ControllerStatus> statuses = new();
    /// <summary>
    /// Every store case added so far; cases.json is rewritten from this list.
    /// </summary>
    readonly List<(string uuid, string name)> cases = new();
    readonly VmMain vm;
    readonly CForceCase cfc;
    readonly ControllerSettings s;
    /// <summary>
    /// The answer the interaction handlers give, read through the lambda each time it is asked for.
    /// </summary>
    string answer;

    public RunTests()
    {
        Environment.SetEnvironmentVariable(SyvoliaAdapter.ENVVAR_SYVOLIA_HOME, ReservoirRun.Home);
        CaseTests.Handlers(handlers, new List<string>(), () => answer);
        vm = new VmMain();
        // The first value is the current status, which is why the run test expects Stopped before
        // Running.
        handlers.Add(vm.WhenAnyValue(x => x.ControllerStatus).Subscribe(statuses.Add));
        // cfc stays this case; after Close and Open, vm.CfCase is another object, which Dispose
        // also unlocks.
        vm.CreateNewCommand.Execute().Wait();
        cfc = vm.CfCase;
        s = cfc.Settings;
        cfc.LedaFlowAdapter.CaseStoreDir = P("store");
        cfc.LedaFlowAdapter.ServerExePath = Path.Combine(ReservoirRun.Home, "..", "wellbore", "WellboreSimulator" + (OperatingSystem.IsWindows() ? ".exe" : ""));
        (s.FixedTimeStepSize, s.MaxTimeSteps) = (86400, 3);
    }

    public void Dispose()
    {
        foreach (SyvoliaModel m in cfc.SyvoliaModels)
            m.releaseTask();
        // The server is killed so its port is closed for later tests.
        cfc.LedaFlowAdapter.killMyLedaFlowgRPCService();
        cfc.ReleaseFileLock();
        vm.CfCase?.ReleaseFileLock();
        handlers.Dispose();
        // Undoes the event-loop scheduler the stop test registers, so later view models observe
        // inline.
        Locator.CurrentMutable.RegisterConstant<IScheduler>(ImmediateScheduler.Instance);
        Environment.SetEnvironmentVariable(SyvoliaAdapter.ENVVAR_SYVOLIA_HOME, ReservoirRun.Home);
        Directory.Delete(dir, true);
    }

    string P(params string[] names) => Path.Combine([dir, .. names]);
    static bool Can(ICommand c) => c.CanExecute(null);
    List<ControllerMessage> Msgs => cfc.Controller.GetMessagesToShow();
    List<CoupledTimeSeries> Series(int coupling) => cfc.Result.FindCtsListByWellCouple(cfc.WellCouplings[coupling]);

    static bool PortOpen(int port)
    {
        // Connecting succeeds only while something listens; a refused connection throws
        // SocketException.
        try { using var tcp = new TcpClient(); tcp.Connect("127.0.0.1", port); return true; }
        catch (SocketException) { return false; }
    }

    /// <summary>
    /// A dataset added as the models view adds it: every well has the same perforations (MD 1510 with
    /// J 50 kg/day/kPa, MD 1530 with J 40); the wells are then coupled by name.
    /// </summary>
    SyvoliaModel AddDataset(string name, string wells, int perfs = 2, string pinit = "15000", string start = "2030 02 01", string end = "")
    {
        // Take keeps the first perfs lines, so perfs: 1 leaves only MD 1510 with J 50.
        string perf = string.Concat(new[] { "  1510 1500 50 2e6\n", "  1530 1520 40 2e6\n" }.Take(perfs));
        // The outboard block asks for IPR tables of 11 rows up to 10000 and a wait of 20; end is
        // inserted just before STOP.
        File.WriteAllText(P(name + ".dat"), $"*INUNIT *SI *OUTUNIT *SI\n*COMPNAME 'CO2' 'C1' *MW 44.01 16.043\n*DATE 2030 01 01\n" +
            $"*STANDIN-RES *PINIT {pinit} *TINIT 60 *CT 1e-6 *ZRES 0.6\n" + string.Concat(wells.Split(' ').Select(w => $"*WELL '{w}'\n*PERF '{w}'\n{perf}")) +
            $"*DATE {start}\n*OUTBOARD 'LedaFlow'\n*OB-IPR *WELL *LAYER\n*OB-IPR-TABLE 11 10000\n*OB-WAIT 20\n*END-OUTBOARD\n{end}*STOP\n");
        SyvoliaModel m = SyvoliaAdapter.GetSyvoliaModel(P(name + ".dat"));
        cfc.SyvoliaModels.Add(m);
        // Called after each add, so wells that now share a name with the other side are coupled.
        cfc.AutoCoupleWellsByName();
        return m;
    }

    /// <summary>
    /// A wellbore case of the store, added as the models view adds it when the server is not asked
    /// (names from the store). Each well's zones are given by the start of their 20 m span (from the
    /// toe) and their depth; each zone has its own gauge injection IPR table.
    /// </summary>
    void AddCase(string uuid, string wells, params (double bct, double tvd)[] zones)
    {
        Directory.CreateDirectory(P("store", uuid));
        // Rewriting the whole list keeps earlier cases in the store.
        cases.Add((uuid, "case " + uuid));
        File.WriteAllText(P("store", "cases.json"), "[" + string.Join(",", cases.Select(c => $$"""{"uuid":"{{c.uuid}}","name":"{{c.name}}","version":"2.0"}""")) + "]");
        // Each zone spans bct, bct + 10 and bct + 20 m, has a pay length of 20 m, and has its own
        // IPR named after the well and zone index.
        string Zones(string w) => string.Join(",", zones.Select((z, i) => $$"""{"bct_m":[{{z.bct}},{{z.bct + 10}},{{z.bct + 20}}],"tvd_m":{{z.tvd}},"payLen_m":20,"injIpr":{"name":"{{w}}-{{i}}","ptype":0},"resP_Pa":1.1e7,"resT_K":330}"""));
        File.WriteAllText(P("store", uuid, "case.json"), $$"""{"components":[{"name":"CO2","mw":44.01},{"name":"C1","mw":16.043}],"z":0.85,"trendLoggers":["WELLS"],"wells":[""" +
            string.Join(",", wells.Split(' ').Select(w => $$"""{"name":"{{w}}","tubingId_m":0.1,"fanning_f":0.004,"wellhead":{"p_Pa":1.5e7,"T_K":293},"geotherm":{"tsurf_K":288,"grad_K_per_m":0.03},"zones":[{{Zones(w)}}],"composition":{"times_s":[0],"fractions":[[1,0]]} }""")) + "]}");
        var m = new LedaFlowModel { Uuid = uuid, CaseName = "case " + uuid };
        // Well and component names are read from the store files, not from a running server.
        m.WellNames.AddRange(cfc.LedaFlowAdapter.GetWellNames(uuid));
        m.ComponentNames.AddRange(cfc.LedaFlowAdapter.GetComponentNames(uuid));
        cfc.LedaFlowModels.Add(m);
        cfc.AutoCoupleWellsByName();
    }

    /// <summary>Saves the case, starts it from the main window and waits for a message starting so.</summary>
    void Run(string until = "Stopped.")
    {
        // The path the save dialog is answered with.
        answer = P("case.cfc");
        vm.SaveCommand.Execute().Wait();
        Assert.True(Can(vm.StartCommand));
        // Only messages stamped after this start count, so a second Run in one test does not stop
        // on the first run's final message.
        DateTime before = DateTime.Now;
        vm.StartCommand.Execute().Wait();
        WaitFor(() => Msgs.Any(m => m.Time >= before && m.Message.StartsWith(until)));
    }

    static void WaitFor(Func<bool> done)
    {
        // Polls every 50 ms and fails after 120 s.
        for (var sw = Stopwatch.StartNew(); !done(); Thread.Sleep(50))
            Assert.True(sw.Elapsed.TotalSeconds < 120, "the run did not get there");
    }

    /// <summary>Both simulators have ended, the reservoir one without waiting out its outboard wait.</summary>
    void AssertEnded(string log = "")
    {
        // Every model's task must end within 30 s. The log must not report the outboard wait
        // running out, and must contain log; the empty default always matches.
        Assert.All(cfc.SyvoliaModels, m => Assert.True(m.myTaskHandle.Wait(30000)));
        Assert.DoesNotContain("outboard wait expired", File.ReadAllText(P("res.run", "res.log")));
        Assert.Contains(log, File.ReadAllText(P("res.run", "res.log")));
        // Nothing listens on the server's port any more.
        Assert.False(PortOpen(50051));
    }

    [Fact]
    public void SavedCaseRunsFixedStepsWithPerWellIprAndReopensWithItsResults()
    {
        AddDataset("res", "INJ1");
        AddCase("u1", "INJ1", (0, 1500));
        Run();
        var msgs = Msgs;
        // Exactly three statuses, so nothing else was reported.
        Assert.Equal([ControllerStatus.Stopped, ControllerStatus.Running, ControllerStatus.Stopped], statuses);
        Assert.All(msgs, m => Assert.Equal(ControllerMessageTypes.Information, m.Type));
        Assert.Contains(msgs, m => m.Message == "Stopped (normal completion).");
        Assert.Equal("Stopped.", msgs[^1].Message);
        // Each of the three steps logs one reservoir pressure message owned by the reservoir
        // model, numbered 0 to 2.
        for (int k = 1; k <= 3; k++)
            Assert.Single(msgs, m => m.Message.StartsWith($"TimeStep: {k - 1} INJ1 ResP: ") && m.Owner == ControllerMessageOwner.SYVOLIAModel);
        Assert.Equal(3, msgs.Count(m => Regex.IsMatch(m.Message, @"^TimeStep: \d Well INJ1 STG: \d")));
        Assert.Contains(msgs, m => m.Message.StartsWith("CO2LINK Controller :  "));
        Assert.All(cfc.Result.RunSummaryList, x => Assert.True(x.RunStatus == ModelRunStatus.Stopped && x.RunTime > TimeSpan.Zero));
        Assert.Equal(["GEM", "LedaFlow"], cfc.Result.RunSummaryList.Select(x => x.ModelType));
        // Reservoir times include day 0, while wellbore times begin after the first step.
        Assert.Equal([0.0, 1, 2, 3], cfc.Result.SyvoliaTimesDay);
        Assert.Equal([1.0, 2, 3], cfc.Result.LedaFlowTimesDay);
        // Each series has 4 reservoir values; only properties ordered before WELL_PHASE_DENSITY
        // carry 3 wellbore values.
        Assert.All(cfc.Result.CtsList, c => Assert.Equal((4, c.idxPlotProperty() < PLOT_PROP_.WELL_PHASE_DENSITY ? 3 : 0), (c.SyvoliaValues.Count, c.LedaFlowValues.Count)));
        // Every value after the reservoir's initial one is positive, and the !(v > 0) form also
        // rejects NaN.
        Assert.DoesNotContain(cfc.Result.CtsList.SelectMany(c => c.SyvoliaValues.Skip(1).Concat(c.LedaFlowValues)), v => !(v > 0));

        var (rate, bhp, pres) = (Series(0)[PLOT_PROP_.WELL_FLUID_RATE], Series(0)[PLOT_PROP_.WELL_SANDF_PRESSURE], Series(0)[PLOT_PROP_.PERF_RES_PRESS]);
        Assert.Equal(15000, pres.SyvoliaValues[0]);
        for (int k = 0; k < 3; k++)
        {
            Assert.True(pres.SyvoliaValues[k + 1] > pres.SyvoliaValues[k]);                      // injection raises the reservoir pressure
            Assert.Equal(pres.SyvoliaValues[k], pres.LedaFlowValues[k], 1e-6);                  // which the wellbore side was given
            // J 50 + 40 = 90 kg/day/kPa, so the wellbore's rate in kg/day is 90 × (BHP − reservoir
            // pressure).
            Assert.Equal(90 * (bhp.LedaFlowValues[k] - pres.LedaFlowValues[k]), rate.LedaFlowValues[k] * RhoSc, 1e-3);  // on the well's IPR (kg/day)
            // BHP is 3000 to 9000 kPa above the 15000 initial pressure.
            Assert.InRange(bhp.LedaFlowValues[k], 15000 + 3000, 15000 + 9000);                  // below 1500 m of CO2 from the wellhead
            // The reservoir's value k + 1 is the rate the wellbore gave at step k.
            Assert.Equal(rate.LedaFlowValues[k], rate.SyvoliaValues[k + 1], 1e-3);              // the rate the reservoir took
        }

        vm.CloseCommand.Execute().Wait();
        vm.OpenCommand.Execute().Wait();
        Assert.True(Can(vm.SaveCommand) && Can(vm.StartCommand));
        // The reopened case must serialize exactly as the finished one, results included.
        XmlFileHelper.WriteObjectToFile(cfc, P("ran.xml"), "");
        XmlFileHelper.WriteObjectToFile(vm.CfCase, P("opened.xml"), "");
        Assert.Equal(File.ReadAllText(P("ran.xml")), File.ReadAllText(P("opened.xml")));
        Assert.Equal(pres.SyvoliaValues, vm.CfCase.Result.CtsList[PLOT_PROP_.PERF_RES_PRESS].SyvoliaValues);
    }

    [Fact]
    public void VariableStepsFastForwardAndPerLayerIprOnZonesMatchedToPerforations()
    {
        AddDataset("res", "INJ1");
        AddCase("u1", "INJ1", (20, 1500), (0, 1520));  // zones listed from the top; centres 20 m apart, as the perforations
        (s.VariableTimeStepping, s.PerLayerZone, s.CenterTolerence) = (true, true, 1);
        // Steps of 3600 and 3600 s, then 86400 fast-forwarded, then 3600: four steps ending at
        // 3600, 7200, 93600 and 97200 s.
        s.lstTSEntry.Add(new TSEntry { ID = 1, Steps = 2, Sizes = 3600 });
        s.lstTSEntry.Add(new TSEntry { ID = 2, Steps = 1, Sizes = 86400, FastForward = true });
        s.lstTSEntry.Add(new TSEntry { ID = 3, Steps = 1, Sizes = 3600 });
        // The step cap becomes the table's count, 4.
        s.MaxTimeSteps = s.TimeStepCount();
        Run();
        var msgs = Msgs;
        Assert.All(msgs, m => Assert.Equal(ControllerMessageTypes.Information, m.Type));
        Assert.Contains(msgs, m => m.Message == "TimeStep: 3 u1 Fast-Forwarding 86400 seconds.");
        Assert.Contains(msgs, m => m.Message.StartsWith("Fast-forwarded 86400 s"));
        Assert.Equal(new[] { 3600.0, 7200, 93600, 97200 }.Select(x => x / 24.0 / 3600.0), cfc.Result.LedaFlowTimesDay);
        // The fast-forwarded step carries no wellbore values.
        Assert.Equal([true, true, false, true], cfc.Result.LedaFlowValueFlags);

        var (rate, bhp, pres) = (Series(0)[PLOT_PROP_.WELL_FLUID_RATE], Series(0)[PLOT_PROP_.WELL_SANDF_PRESSURE], Series(0)[PLOT_PROP_.PERF_RES_PRESS]);
        // 5 values: the start plus four steps.
        Assert.All(pres.SyvoliaPerfValues, p => Assert.Equal(5, p.Count));
        Assert.True(pres.SyvoliaPerfValues.All(p => p[4] > p[0]));
        for (int k = 0; k < 4; k++)
        {
            // The well's rate is the sum of its two zones' rates.
            Assert.Equal(rate.LedaFlowValues[k], rate.LedaFlowZoneValues[0][k] + rate.LedaFlowZoneValues[1][k], 1e-3);
            // zone 1 (top) takes in on the upper perforation's IPR (J 50), zone 2 (toe) on the deeper one's (J 40)
            for (int z = 0; z < 2; z++)
                Assert.Equal((z == 0 ? 50 : 40) * (bhp.LedaFlowZoneValues[z][k] - pres.LedaFlowZoneValues[z][k]), rate.LedaFlowZoneValues[z][k] * RhoSc, 1e-3);
            Assert.True(rate.LedaFlowZoneValues[0][k] > 0 && rate.LedaFlowZoneValues[1][k] > 0);
        }
        // each perforation is paired with its zone as the plots pair them: perforation p with physical zone 3 - p
        for (int p = 1; p <= 2; p++)
            Assert.Equal(pres.SyvoliaPerfValues[p - 1][1], pres.LedaFlowZoneValues[cfc.WellCouplings[0].lstLFZonePhysical[2 - p] - 1][1], 1e-6);

        // a dataset with one perforation against the two zones: per-well IPR for the whole run
        vm.CfCase.RemoveCoupleBySyvoliaModel(cfc.SyvoliaModels[0]);
        cfc.SyvoliaModels.Clear();
        AddDataset("one", "INJ1", perfs: 1);
        Run();
        msgs = Msgs;
        Assert.Contains(msgs, m => m.Message == "# of Zones != # of PERFs. Only per-well IPR possible.");
        Assert.Contains(msgs, m => m.Message == "Stopped (normal completion).");
        Assert.DoesNotContain(msgs, m => m.Type == ControllerMessageTypes.Error);
        rate = Series(0)[PLOT_PROP_.WELL_FLUID_RATE];
        // All four steps have a rate, and the zone series stay empty because per-layer IPR was
        // refused.
        Assert.True(rate.LedaFlowValues.Count == 4 && rate.LedaFlowValues.All(v => v > 0) && rate.LedaFlowZoneValues.All(z => z.Count == 0));
    }

    [Fact]
    public void TwoDatasetsAndTwoWellboreCasesCoupledOnSeveralWells()
    {
        AddDataset("resA", "INJ1 INJ2 INJ3");
        // resB has two wells of one perforation each, a 12000 kPa initial pressure and a coupling
        // start of 2030-01-21.
        AddDataset("resB", "INJ1 INJ2", perfs: 1, pinit: "12000", start: "2030 01 21");
        AddCase("u1", "INJ1 INJ2 INJ3", (0, 1520), (20, 1500));
        AddCase("u2", "INJ1 INJ3", (0, 1500));
        (s.PerLayerZone, s.CenterTolerence) = (true, 1);
        // resA's three wells couple with u1 and resB's INJ1 with u2; resB/INJ2 is not coupled.
        Assert.Equal(["resA/INJ1-u1", "resA/INJ2-u1", "resA/INJ3-u1", "resB/INJ1-u2"],
            cfc.WellCouplings.Select(w => $"{Path.GetFileNameWithoutExtension(w.SyvoliaDatPath)}/{w.SyvoliaWellName}-{w.LedaFlowUuid}"));
        Run();
        var msgs = Msgs;
        Assert.All(msgs, m => Assert.Equal(ControllerMessageTypes.Information, m.Type));
        Assert.Contains(msgs, m => m.Message == "Stopped (normal completion).");
        for (int c = 0; c < 4; c++)
        {
            var (rate, pres) = (Series(c)[PLOT_PROP_.WELL_FLUID_RATE], Series(c)[PLOT_PROP_.PERF_RES_PRESS]);
            int n = pres.LedaFlowZoneValues.Count;
            // The first three couplings have two zones and 15000 kPa; the fourth has one zone and
            // 12000, since c / 3 is 1 only for c = 3.
            Assert.Equal((c < 3 ? 2 : 1, 15000 - (c / 3) * 3000), (n, pres.SyvoliaValues[0]));
            for (int k = 0; k < 3; k++)
            {
                for (int z = 0; z < n; z++)   // each zone was given its own reservoir well's perforation
                    Assert.Equal(pres.SyvoliaPerfValues[n - 1 - z][k], pres.LedaFlowZoneValues[z][k], 1e-6);
                Assert.True(pres.SyvoliaValues[k + 1] > pres.SyvoliaValues[k] && rate.LedaFlowValues[k] > 0);
                Assert.Equal(rate.LedaFlowValues[k], rate.SyvoliaValues[k + 1], 1e-3);
            }
        }
        // both reservoirs are three days past their own coupling start
        foreach (var (m, day) in new[] { ("resA", 31 + 3), ("resB", 20 + 3) })
            Assert.Equal(day.ToString(), Regex.Match(File.ReadAllText(P(m + ".run", m + ".gem2lf")), @"\*TIME (\S+)").Groups[1].Value);
    }

    [Fact]
    public void StopDuringARunEndsBothSimulatorsKeepsTheLockAndSavesTheCase()
    {
        AddDataset("res", "INJ1");
        AddCase("u1", "INJ1", (0, 1500));
        (s.FixedTimeStepSize, s.MaxTimeSteps) = (3600, 100000);
        // Waits until step 2's STG message.
        Run("TimeStep: 2 Well INJ1 STG: ");
        // the controller page observes on its own thread, as on the GUI's dispatcher: inline on the run's
        // thread it would read the messages while the run's change notification is held (a lock order the
        // GUI never meets)
        using var ui = new EventLoopScheduler();
        Locator.CurrentMutable.RegisterConstant<IScheduler>(ui);
        var view = new VmController(vm);
        Assert.Equal(ControllerStatus.Running, vm.ControllerStatus);
        // While running, saving, opening, closing and starting are all disabled, including the
        // controller page's start.
        Assert.False(Can(vm.SaveCommand) || Can(vm.SaveAsCommand) || Can(vm.OpenCommand) || Can(vm.CloseCommand) || Can(vm.StartCommand) || Can(view.StartCommand));
        vm.StopCommand.Execute().Wait();
        WaitFor(() => Msgs.Any(m => m.Message == "Stopped."));
        var msgs = Msgs;
        // The stop takes effect only after the current time loop ends.
        Assert.Contains(msgs, m => m.Message == "Stopping signal received. Will stop only when a whole time-loop is finished!");
        Assert.Contains(msgs, m => m.Message == "Stopped (received stop signal).");
        Assert.DoesNotContain(msgs, m => m.Type == ControllerMessageTypes.Error);
        AssertEnded();
        // The case keeps its lock file after a stop.
        Assert.True(cfc.OwnsLock && File.Exists(P("case.lck")));
        Assert.True(Can(vm.SaveCommand) && Can(vm.StartCommand) && Can(view.StartCommand));
        var pres = Series(0)[PLOT_PROP_.PERF_RES_PRESS].SyvoliaValues;
        Assert.Equal(cfc.Result.SyvoliaTimesDay.Count, cfc.Result.LedaFlowTimesDay.Count);
        // Reservoir pressure rises at every kept step.
        Assert.True(pres.Zip(pres.Skip(1)).All(p => p.Second > p.First));    // no step of stale reservoir data
        var saved = XmlFileHelper.ReadObjectFromFile<CForceCase>(P("case.cfc"));
        // The case saved at the stop holds the same wellbore times.
        Assert.True(saved.Result.LedaFlowTimesDay.Count >= 2);
        Assert.Equal(cfc.Result.LedaFlowTimesDay, saved.Result.LedaFlowTimesDay);
        view.Dispose();
    }

    [Fact]
    public void NoReservoirSimulatorConfiguredNeitherRunsNorLocksTheCase()
    {
        AddDataset("res", "INJ1");
        AddCase("u1", "INJ1", (0, 1500));
        // Without the home variable, no reservoir simulator is found.
        Environment.SetEnvironmentVariable(SyvoliaAdapter.ENVVAR_SYVOLIA_HOME, null);
        Run("No SYVOLIA Simulator (GEM) configured.");
        Assert.Equal(ControllerMessageTypes.Error, Msgs[^1].Type);
        // The controller never reached Running, and no server port was left open.
        Assert.DoesNotContain(ControllerStatus.Running, statuses);
        Assert.False(PortOpen(50051));
        Assert.True(Can(vm.SaveCommand) && Can(vm.StartCommand));
    }

    [Fact]
    public void AWellboreCaseThatFailsToLoadEndsTheRunBeforeItsFirstStep()
    {
        AddDataset("res", "INJ1");
        AddCase("u1", "INJ1", (0, 1500));
        Directory.Delete(P("store", "u1"), true);   // the case left the store after it was added
        Run();
        var msgs = Msgs;
        // The failed load is a warning, and the run is stopped before any step.
        Assert.Contains(msgs, m => m.Type == ControllerMessageTypes.Warning && m.Message.StartsWith("u1 Failed to load"));
        Assert.Contains(msgs, m => m.Message == "Stopped (received stop signal).");
        Assert.DoesNotContain(msgs, m => m.Message.StartsWith("TimeStep:"));
        Assert.Equal(ControllerStatus.Stopped, vm.ControllerStatus);
        // The reservoir log records being stopped by the controller with code -200.
        AssertEnded("stopped by the controller (-200)");
    }

    [Fact]
    public async Task ASecondDatasetThatFailsToPrepareStopsTheFirst()
    {
        AddDataset("res", "INJ1");
        AddDataset("resB", "INJ2");
        AddCase("u1", "INJ1 INJ2", (0, 1500));
        File.Delete(P("resB.dat"));   // the dataset left its folder after it was added
        Run("Failed to prepare resB");
        // WaitAsync throws TimeoutException if the first model's task has not ended within 30 s.
        await cfc.SyvoliaModels[0].myTaskHandle.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Contains("stopped by the controller (-200)", File.ReadAllText(P("res.run", "res.log")));
        Assert.True(Can(vm.StartCommand));
    }

    [Fact]
    public void AVariableTableShorterThanTheStepCapRunsToItsEnd()
    {
        AddDataset("res", "INJ1");
        AddCase("u1", "INJ1", (0, 1500));
        s.VariableTimeStepping = true;
        // The table's 2 steps end the run before the cap of 3.
        s.lstTSEntry.Add(new TSEntry { ID = 1, Steps = 2, Sizes = 86400 });   // MaxTimeSteps stays 3
        Run();
        Assert.Contains(Msgs, m => m.Message == "Stopped (normal completion).");
        Assert.Equal([1.0, 2.0], cfc.Result.LedaFlowTimesDay);
        AssertEnded();
    }

    [Fact]
    public void AReservoirSimulatorEndingEarlyEndsTheRunAtItsEnd()
    {
        AddDataset("res", "INJ1", end: "*DATE 2030 02 03\n");   // two days after the coupling start
        AddCase("u1", "INJ1", (0, 1500));
        s.MaxTimeSteps = 5;
        Run();
        var msgs = Msgs;
        Assert.Contains(msgs, m => m.Message == "SYVOLIA Model finished normally: res");
        Assert.DoesNotContain(msgs, m => m.Type == ControllerMessageTypes.Error);
        // Only two wellbore times, even with a cap of 5.
        Assert.Equal([1.0, 2.0], cfc.Result.LedaFlowTimesDay);
        AssertEnded();
    }
}
