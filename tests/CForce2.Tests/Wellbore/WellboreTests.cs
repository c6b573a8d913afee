/*
 * Runs the wellbore adapter, its gRPC client and the controller against the server and GUI
 * programs found by walking up from the test output folder. Each test gets a fresh case store,
 * written by the constructor and deleted by Dispose. The store holds a cases.json index naming one
 * case by Uuid, plus a folder of that name with case.json, which defines two injectors. Tests that
 * start the server use the fixed ports 50051 and 50063. The shared collection name keeps these
 * tests from running in parallel with each other.
 */
using CForce2.Engine;
using CForce2.Tests.Reservoir;
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;
using TP = WpfLFgRPCClient.LFgRPCClient.TrendPropType;

namespace CForce2.Tests.Wellbore;

/// <summary>
/// The wellbore side as the GUI and the controller join it: a case store written here, the
/// server and GUI stand-ins built into stubs/out/wellbore/. Every test ends the processes it starts.
/// </summary>
[Collection("wellbore-server")]
public class WellboreTests : IDisposable
{
    /// <summary>
    /// The same id names the index entry and the folder that holds case.json.
    /// </summary>
    const string Uuid = "3f2a9c1e-0b7d-4e55-9a61-2c8e4d7f1a00";
    static readonly string Exe = OperatingSystem.IsWindows() ? ".exe" : "";
    /// <summary>
    /// Resolved once for the class. If the build output is absent, FindInstall throws and every
    /// test in the class fails.
    /// </summary>
    static readonly string Install = FindInstall();
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own store folder.
    /// </summary>
    readonly string _store = Directory.CreateTempSubdirectory("wbstore").FullName;

    static string FindInstall()
    {
        // Walks from the test binary folder up through each parent to the root and returns the
        // first stubs/out/wellbore it finds.
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "stubs", "out", "wellbore")))
                return Path.Combine(d.FullName, "stubs", "out", "wellbore");
        throw new DirectoryNotFoundException("stubs/out/wellbore: build stubs/WellboreSimulator");
    }

    // INJ1: logical zone 1 is the upper one (bct 40-50), zone 2 the toe (0-20); gauge and BHP tables.
    const string CaseJson = """
    {"components":[{"name":"CO2","mw":44.01},{"name":"N2","mw":28.013}],"z":0.85,"trendLoggers":["WELLS"],
     "wells":[
      {"name":"INJ1","tubingId_m":0.1,"fanning_f":0.004,"wellhead":{"p_Pa":1.5e7,"T_K":293},"geotherm":{"tsurf_K":288,"grad_K_per_m":0.03},
       "zones":[{"bct_m":[40,45,50],"tvd_m":1450,"payLen_m":10,"injIpr":{"name":"IPR-A","ptype":0},"resP_Pa":1.1e7,"resT_K":330},
                {"bct_m":[0,10,20],"tvd_m":1480,"payLen_m":20,"injIpr":{"name":"IPR-B","ptype":1},"resP_Pa":1.1e7,"resT_K":331}],
       "composition":{"times_s":[0,86400],"fractions":[[0.95,0.05],[0.9,0.1]]}},
      {"name":"INJ2","tubingId_m":0.1,"fanning_f":0.004,"wellhead":{"p_Pa":1.5e7,"T_K":293},"geotherm":{"tsurf_K":288,"grad_K_per_m":0.03},
       "zones":[{"bct_m":[0,5,10],"tvd_m":1400,"payLen_m":10,"injIpr":{"name":"IPR-C","ptype":0},"resP_Pa":1.1e7,"resT_K":330}],
       "composition":{"times_s":[0],"fractions":[[1,0]]}}]}
    """;

    public WellboreTests()
    {
        // The doubled dollar sign keeps the single JSON braces literal, so only {{Uuid}} is filled
        // in.
        File.WriteAllText(Path.Combine(_store, "cases.json"), $$"""[{"uuid":"{{Uuid}}","name":"Pilot injector","version":"2.0"}]""");
        Directory.CreateDirectory(Path.Combine(_store, Uuid));
        File.WriteAllText(Path.Combine(_store, Uuid, "case.json"), CaseJson);
    }

    public void Dispose() => Directory.Delete(_store, true);

    /// <summary>
    /// The server path is built from whatever install folder is given, whether or not the program
    /// exists there.
    /// </summary>
    CForceCase NewCase(string install) =>
        new CForceCase { LedaFlowAdapter = { CaseStoreDir = _store, ServerExePath = Path.Combine(install, "WellboreSimulator" + Exe) } };

    /// <summary>
    /// True only when a TCP connect to the port on the loopback address succeeds. The tests use it
    /// to show that a server has exited.
    /// </summary>
    static bool PortOpen(int port)
    {
        try { using var tcp = new TcpClient(); tcp.Connect("127.0.0.1", port); return true; }
        catch (SocketException) { return false; }
    }

    /// <summary>
    /// ButtonAddLedaFlow_Click and getWellComponentListsViagRPC of UcModels, without the dialogs.
    /// </summary>
    static LedaFlowModel AddAsUcModels(CForceCase cfc, LedaFlowCase selectedCase)
    {
        LedaFlowAdapter lfAdapter = cfc.LedaFlowAdapter;
        List<string> wellNames = null, components = null;
        var newLM = new LedaFlowModel { Uuid = selectedCase.uuid, CaseName = selectedCase.name };
        // The client is only created inside this branch, so a non-null gRPCClient afterwards means
        // the version check passed.
        if (lfAdapter.gRPCEnabledVersion())
        {
            lfAdapter.isGRPCEnabled = true;
            lfAdapter.tryToStart_gRPCServer(50051);
            newLM.creategRPCClient(lfAdapter.gRPCServerIP, 50051);
            wellNames = newLM.gRPCClient?.runLFCase_getWellnames();
            components = newLM.gRPCClient?.runLFCase_getComponents();
            // The server is ended right after the two queries, before the lists are used.
            lfAdapter.killMyLedaFlowgRPCService();
        }
        // A null or empty list, as when the server did not start, falls back to reading the case
        // store directly.
        if (wellNames == null || wellNames.Count <= 0)
            wellNames = lfAdapter.GetWellNames(selectedCase.uuid).ToList();
        if (components == null || components.Count <= 0)
            components = lfAdapter.GetComponentNames(selectedCase.uuid).ToList();
        wellNames.ForEach(x => newLM.WellNames.Add(x));
        components.ForEach(x => newLM.ComponentNames.Add(x));
        cfc.LedaFlowModels.Add(newLM);
        // Wells are coupled by name only after the new model has been added to the case.
        cfc.AutoCoupleWellsByName();
        return newLM;
    }

    [Fact]
    public void AddCase_ListsOverGrpcThenFromCaseStore()
    {
        var cfc = NewCase(Install);
        // The index holds one case, so exactly one is visible.
        LedaFlowCase found = Assert.Single(cfc.LedaFlowAdapter.GetVisibleCases());
        Assert.Equal(("Pilot injector", Uuid), (found.name, found.uuid));

        LedaFlowModel lm = AddAsUcModels(cfc, found);
        Assert.False(lm.gRPCClient.RunError);
        Assert.Equal(["INJ1", "INJ2"], lm.WellNames);
        Assert.Equal(["CO2", "N2"], lm.ComponentNames);
        // The kill call inside AddAsUcModels leaves nothing accepting connections on 50051.
        Assert.False(PortOpen(50051));   // the started server was ended

        // an installation whose server program is missing: the lists come from the case store
        string noServer = Directory.CreateTempSubdirectory("wbinstall").FullName;
        // Version 2.0 passes the version check, so a server start is tried and fails. The client
        // records exactly one message, and the names come from the case store.
        File.WriteAllText(Path.Combine(noServer, "version.txt"), "2.0");
        var cfc2 = NewCase(noServer);
        LedaFlowModel lm2 = AddAsUcModels(cfc2, found);
        Directory.Delete(noServer, true);
        Assert.True(lm2.gRPCClient.RunError);
        Assert.Single(lm2.gRPCClient.RunMessages());
        Assert.Equal(["INJ1", "INJ2"], lm2.WellNames);
        Assert.Equal(["CO2", "N2"], lm2.ComponentNames);
    }

    [Fact]
    public async Task CaseDrivenAsTheController()
    {
        // A port apart from 50051, so this server does not collide with the one AddAsUcModels
        // starts.
        const int port = 50063;
        LedaFlowAdapter ad = NewCase(Install).LedaFlowAdapter;
        var lm = new LedaFlowModel { Uuid = Uuid, CaseName = "Pilot injector" };
        try
        {
            Assert.True(ad.tryToStart_gRPCServer(port));
            lm.creategRPCClient(ad.gRPCServerIP, port);
            var c = lm.gRPCClient;
            await c.loadCase();
            Assert.False(c.RunError);
            // All three calls must succeed before zone data is read.
            Assert.True(c.purgeLFCase() && c.runLFCase_getLoggers() && c.runLFCase_getWellProInjIPRs());
            // zones[0] is the upper zone (bct 40 to 50, pay length 10), and the second is the toe,
            // with pay length 20.
            var zones = c.llstWellZones["INJ1"];
            Assert.Equal((40.0, 45.0, 50.0), zones[0].zoneBCT);
            Assert.Equal([10.0, 20.0], zones.Select(z => z.payLen));
            // Zone index 1 here is the second listed zone, the toe, on IPR-B with ptype 1.
            Assert.Equal(("IPR-B", 1), (c.getWellZone("INJ1", 1).injIprName, c.getWellZone("INJ1", 1).injIprPType));
            int z1 = 1, z2 = 2;
            // Logical and physical numbering are reversed for INJ1: logical 1 is physical 2, and
            // logical 2 is physical 1.
            Assert.Equal((2, 1), (c.zoneIDLogic2Physical("INJ1", ref z1), c.zoneIDLogic2Physical("INJ1", ref z2)));

            Assert.Equal([0.0, 86400.0], c.runLFCase_getWellCompositionTimeStep("INJ1"));
            // There is one list per zone: zone 1 gets 1.75e7 Pa and 330 K, and zone 2 gets 1.76e7
            // Pa and 331 K.
            Assert.True(c.runLFCase_setResPT("INJ1", [[1.75e7, 1.75e7], [1.76e7, 1.76e7]], [[330, 330], [331, 331]]));
            // IPR-A reaches 2 kg/s/m at 4e6 Pa above reservoir pressure, a slope of 5e-7 kg/s/m
            // per Pa.
            Assert.True(c.runLFCase_setIPRTable("IPR-A", [0, 2], [0, 4e6]));          // gauge: kg/s/m over P - Pres
            // IPR-B's rate is 0 at 1.75e7 and 1 at 2.15e7 Pa absolute, so its zero point is 1.75e7
            // even though zone 2's reservoir pressure was set to 1.76e7.
            Assert.True(c.runLFCase_setIPRTable("IPR-B", [0, 1], [1.75e7, 2.15e7]));  // BHP
            // Runs one hour, so every trend value below is stamped 3600 s.
            await c.runLFCase_xSeconds(3600);
            Assert.False(c.RunError);

            Assert.True(c.runLFCase_getTrendProperty("INJ1", [(TP.WELL_INFLOW_MassRate, 1), (TP.ZONE_WELL_INFLOW_MassRate, 1),
                (TP.ZONE_PRESSURE, 1), (TP.ZONE_TEMPERATURE, 1), (TP.ZONE_WELL_INFLOW_MassRate, 2), (TP.ZONE_PRESSURE, 2)], out var v));
            Assert.All(v, x => Assert.Equal(3600, x.Item1));
            double well = v[0].Item2, q1 = v[1].Item2, p1 = v[2].Item2, t1 = v[3].Item2, q2 = v[4].Item2, p2 = v[5].Item2;
            Assert.True(well < 0 && q1 < 0 && q2 < 0);                      // injection
            Assert.Equal(well, q1 + q2, 1e-6 * Math.Abs(well));             // the zones take what flows down
            // Rates are negative for injection and scale with pay length. For example, p1 = 1.95e7
            // gives q1 = -10 * 2 * 2e6 / 4e6 = -10 kg/s.
            Assert.Equal(-10 * 2 * (p1 - 1.75e7) / 4e6, q1, 1e-9);         // on the gauge IPR at the column's pressure
            // Same form, with pay length 20 and the table slope 1 / 4e6; p2 = 1.95e7 also gives
            // -10 kg/s.
            Assert.Equal(-20 * 1 * (p2 - 1.75e7) / 4e6, q2, 1e-9);         // on the BHP IPR
            Assert.InRange(p1, 1.75e7, 2.15e7);                             // Pa, above the wellhead's 1.5e7
            // The temperature must lie between the wellhead's 293 K and the geotherm at the toe
            // depth, 288 + 0.03 * 1480 = 332.4 K.
            Assert.InRange(t1, 293, 288 + 0.03 * 1480);                     // K

            int idx = 1;
            List<double> pRes = null, tRes = null;
            // Reads back one pressure and temperature per zone, matching the values set above.
            Assert.True(c.runLFCase_getResPT("INJ1", ref idx, ref pRes, ref tRes));
            Assert.Equal([1.75e7, 1.76e7], pRes);
            Assert.Equal([330.0, 331.0], tRes);
            // Index 1 selects the composition row at 86400 s: 0.9 CO2 and 0.1 N2.
            Assert.Equal([[0.9, 0.1], [0.9, 0.1]], c.runLFCase_getWellCompositions("INJ1", 1));

            // Fast-forwarding 86400 s from 3600 s leaves the case at 90000 s.
            await c.runLFCase_fastForward(86400);
            Assert.Contains(c.RunMessages(), m => m.Contains("Fast-forwarded"));
            Assert.True(c.runLFCase_getTrendProperty("INJ1", [(TP.WELL_INFLOW_MassRate, 1)], out v));
            Assert.Equal(90000, v[0].Item1);

            // An unknown IPR name returns false and leaves a message naming it, as an unknown well
            // does below.
            Assert.False(c.runLFCase_setIPRTable("IPR-X", [0, 1], [0, 1e6]));
            Assert.True(c.RunError);
            Assert.Contains(c.RunMessages(), m => m.Contains("IPR-X"));
            Assert.False(c.runLFCase_getTrendProperty("NOWELL", [(TP.ZONE_PRESSURE, 1)], out v));
            Assert.Contains(c.RunMessages(), m => m.Contains("NOWELL"));
            Assert.False(c.runLFCase_setResPT("INJ1", [[1.75e7]], [[330]]));   // one zone, one entry: too few
            Assert.True(c.RunError);
        }
        finally
        {
            // Runs even when an assertion fails, so no server is left on the port.
            ad.killMyLedaFlowgRPCService();
        }
    }

    [Fact]
    public void TryRunLedaFlowGUI_StartsTheGuiOnTheCaseStore()
    {
        var cfc = NewCase(Install);
        // Set one second before now, so a process start time that is rounded down still counts as
        // after t0.
        DateTime t0 = DateTime.Now.AddSeconds(-1);
        Assert.True(cfc.tryRunLedaFlowGUI());
        Process gui = null;
        // Polls up to 50 times at 100 ms, about five seconds, for a WellboreGui started after t0.
        // On Linux its command line must also name this test's store, so a GUI started elsewhere
        // is not taken.
        for (int i = 0; i < 50 && gui == null; i++, Thread.Sleep(100))
            gui = Process.GetProcessesByName("WellboreGui").FirstOrDefault(p => p.StartTime >= t0 &&
                  (!OperatingSystem.IsLinux() || File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(_store)));
        Assert.NotNull(gui);
        // Killing and waiting leaves no GUI running after the test.
        gui.Kill();
        gui.WaitForExit();
    }

    /// <summary>
    /// A controller run of three daily steps coupling INJ1 of a reservoir stand-in dataset with
    /// INJ1 of the case, added as the models view adds them; returns when the run has stopped.
    /// </summary>
    CForceCase RunCoupled(ReservoirRun r, string install)
    {
        var cfc = NewCase(install);
        // Uses the last gm*.exe found under the reservoir home.
        cfc.SyvoliaAdapter.ExePathName = Directory.GetFiles(ReservoirRun.Home, "gm*.exe", SearchOption.AllDirectories)[^1];
        cfc.SyvoliaModels.Add(SyvoliaAdapter.GetSyvoliaModel(r.Dataset("coupled")));
        AddAsUcModels(cfc, cfc.LedaFlowAdapter.GetVisibleCases().Single());
        // Steps are 86400 s, at most three of them, with zones per layer.
        cfc.Settings.FixedTimeStepSize = 86400;
        cfc.Settings.MaxTimeSteps = 3;
        cfc.Settings.PerLayerZone = true;
        // The case is saved to the run folder before the controller starts.
        cfc.Save(Path.Combine(r.Dir, "coupled.cfc"));
        cfc.Controller.Start(cfc);
        // Polls every 200 ms until the Stopped. message appears or 120 s pass. A timeout alone is
        // not an error here; the checks that follow catch a run that did not stop.
        for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < 120 && !cfc.Controller.GetMessagesToShow().Any(m => m.Message == "Stopped.");)
            Thread.Sleep(200);
        Assert.True(cfc.SyvoliaModels[0].myTaskHandle.Wait(30000));  // the reservoir simulator ended
        cfc.ReleaseFileLock();
        return cfc;
    }

    [Fact]
    public void ControllerRun_VersionWithoutGrpcReportsAndEnds()
    {
        using var r = new ReservoirRun();
        // The install folder holds only version.txt with 1.0, a version the adapter treats as
        // without gRPC, so the controller reports the error and stops.
        string old = Directory.CreateDirectory(Path.Combine(r.Dir, "install")).FullName;
        File.WriteAllText(Path.Combine(old, "version.txt"), "1.0");
        CForceCase cfc = RunCoupled(r, old);
        var msgs = cfc.Controller.GetMessagesToShow();
        Assert.Contains(msgs, m => m.Type == ControllerMessageTypes.Error && m.Message == "LedaFlow 1.0 does not support gRPC.");
        Assert.Equal("Stopped.", msgs[^1].Message);
        Assert.Equal(ControllerStatus.Stopped, cfc.Controller.Status);
        Assert.Empty(cfc.Result.LedaFlowTimesDay);
        // The names come from the case store because the version check failed and no server was
        // started.
        Assert.Equal(["INJ1", "INJ2"], cfc.LedaFlowModels[0].WellNames);   // from the case store
    }
}
