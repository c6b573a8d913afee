/*
 * Couples SyvoliaModel processes, which exchange data through outboard signals and files, with
 * LedaFlowModel cases, which are loaded and stepped through a gRPC client. Start hands the case to
 * run on a background task. run starts every model, then for each step waits for all outboard
 * data, stores reservoir pressures and temperatures, advances the LedaFlow cases with them and
 * with IPR tables, reads back rates, pressures and temperatures, and marches the Syvolia models
 * with those. wellControlDataList carries these values between the two sides, indexed by time
 * entry. StopFlag, raised by StopSignal or by a failure, ends the loop at a step boundary.
 */
using CForce2.Engine.Controller;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace CForce2.Engine
{
    /// <summary>
    /// Derives from ReactiveObject, so the properties marked Reactive raise change notifications
    /// that views can bind to.
    /// </summary>
    public class CForceController : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Set by Start. result, syvoliaAdapter and lfAdapter read through it, so they can only be
        /// used once Start has run.
        /// </summary>
        private CForceCase _cfc;
        /// <summary>
        /// Read by the step loop, the outboard wait loop and the idle slot. StopSignal sets it from
        /// the caller's thread, and the run task also sets it itself on any fatal error, timeout or
        /// failed model.
        /// </summary>
        private BoolLock StopFlag = new BoolLock();
        /// <summary>
        /// Milliseconds spent reading outboard data (dblGemIO) and fetching LedaFlow output
        /// (dblLFGrpcIO). Both are reset at the start of each run and reported by writeTimingInfo.
        /// </summary>
        private double dblGemIO = 0, dblLFGrpcIO = 0;
        /// <summary>
        /// One entry per WellCoupling, in the same order as _cfc.WellCouplings.
        /// checkAndSetLedaFlowModel relies on this order when it uses an entry's index here as an
        /// index into WellCouplings.
        /// </summary>
        private readonly List<WellControlData> wellControlDataList = new List<WellControlData>();
        /// <summary>
        /// Guards Messages together with MessageChangeCount, so the UI thread can copy the list
        /// while the run task appends to it.
        /// </summary>
        private readonly object myLock = new object();
        /// <summary>
        /// _cfc.Save is called on every step number divisible by this value, for example steps 50,
        /// 100 and 150.
        /// </summary>
        private const int intSaveInterval = 50;
        /// <summary>
        /// Pause in milliseconds between polls of the outboard signals and between the phases of
        /// StopRun.
        /// </summary>
        private const int intSleepInterval = 10;
        /// <summary>
        /// Default limit, in milliseconds, for one outboard wait. The wait loop counts it in 10 ms
        /// sleeps, so 600000 allows 60000 polls. Fast-forward steps get three times this limit.
        /// </summary>
        private const int intMaxWaitTime = 600000;

        private CForceResult result => _cfc.Result;
        private SyvoliaAdapter syvoliaAdapter => _cfc.SyvoliaAdapter;
        private LedaFlowAdapter lfAdapter => _cfc.LedaFlowAdapter;

        /// <summary>
        /// Once true, per-layer handling is replaced by per-well IPR tables in marchLedaFlow,
        /// storeSyvoliaOBDataForPlot and fetchLedaFlowOutput. validatePerLayerSetting can set or
        /// clear it before the loop. validateCouplings, which runs after it on step 1, can only set
        /// it.
        /// </summary>
        public bool bForceWellIPR { get; set; }
        public ControllerSettings Settings { get; set; }
        /// <summary>
        /// Must be assigned before Start, because clearMessages and publishMessage use it without a
        /// null check.
        /// </summary>
        public List<ControllerMessage> Messages { get; set; }
        [ReactiveUI.Fody.Helpers.Reactive]
        public ControllerStatus Status { get; set; }
        [ReactiveUI.Fody.Helpers.Reactive]
        public long MessageChangeCount { get; private set; }
        [ReactiveUI.Fody.Helpers.Reactive]
        public long ModelChangeCount { get; private set; }

        /// <summary>
        /// Returns at once; the whole coupled run happens in run on a new task that is not kept or
        /// awaited.
        /// </summary>
        public void Start(CForceCase cfc)
        {
            _cfc = cfc;
            // Clears any stop request left from an earlier run before the new task starts.
            StopFlag.StopFlag = false;
            Task task = new Task(run);
            task.Start();
        }

        /// <summary>
        /// Raises both change counters, so every view re-reads the messages and the run summaries.
        /// </summary>
        public void RaiseChangeCounters()
        {
            lock (myLock)
                MessageChangeCount++;
            ModelChangeCount++;
        }

        /// <summary>
        /// Only raises the flag. The run notices it in the outboard wait loop, in the idle slot at
        /// the end of a step, or at the next loop test, so the step in progress still finishes.
        /// </summary>
        public void StopSignal()
        {
            // Before any Start there is no case to stop, so the request is ignored and nothing is
            // published.
            if (_cfc == null)
                return;
            Monitor.Enter(StopFlag.Lock);
            StopFlag.StopFlag = true;
            Monitor.Exit(StopFlag.Lock);
            publishMessage("Stopping signal received. Will stop only when a whole time-loop is finished!",
                                ControllerMessageTypes.Information);
        }
        /// <summary>
        /// Shuts the models down in three phases with short pauses between them: Syvolia watches
        /// and signal data first, then the Syvolia tasks are released, then each LedaFlow case is
        /// stopped and the gRPC service is ended.
        /// </summary>
        private void StopRun()
        {
            // For each Syvolia model this stops its watch and marks its summary Stopped, without
            // adding the last running interval to RunTime.
            foreach (SyvoliaModel cm in _cfc?.SyvoliaModels)
            {
                syvoliaStopped(cm);
                cm.removeLedaFlowSgnlData();
                // The NotRunning signal file is written only when the run ended through StopFlag.
                // After a normal completion the flag is false and no file is written.
                if (StopFlag.StopFlag)
                    cm.CreateLFSignalFile((int)GemOBStatus.NotRunning);
            }
            System.Threading.Thread.Sleep(intSleepInterval);
            foreach (SyvoliaModel cm in _cfc?.SyvoliaModels)
            {
                cm.releaseTask();
            }
            System.Threading.Thread.Sleep(intSleepInterval);
            if (_cfc != null)
            {
                foreach (LedaFlowModel lqm in _cfc.LedaFlowModels)
                {
                    // A stop request goes through gRPC only when gRPC was enabled and this model
                    // got a client in checkAndSetLedaFlowModel.
                    if (_cfc.LedaFlowAdapter.isGRPCEnabled && lqm.gRPCClient != null)
                    {
                        lqm.gRPCClient.runLFCase_stop();
                    }
                    lfStopped(lqm);
                }
            }
            // Ends the gRPC service only after every model has been told to stop.
            _cfc?.LedaFlowAdapter.killMyLedaFlowgRPCService();
        }
        /// <summary>
        /// Saves a snapshot through the gRPC client and waits for it to finish, then requests a
        /// load of that snapshot.
        /// </summary>
        private void testLFgRPC(LedaFlowModel lm)
        {
            Task.Run(async () =>
            {
                await lm?.gRPCClient?.runLFCase_saveSnap();
            }).Wait();

            lm?.gRPCClient?.runLFCase_loadSnap();
        }

        /// <summary>
        /// Runs only when PerLayerZone is set. It decides from the simulator version whether layer
        /// IPR can be used and sets bForceWellIPR to match.
        /// </summary>
        private void validatePerLayerSetting()
        {
            if (Settings.PerLayerZone)
            {
                string gemPath = _cfc.SyvoliaAdapter.ExePathName;
                string gemVersionStr = "";
                string gemMonthStr = "";
                // When the versions cannot be read, bForceWellIPR keeps whatever value it had.
                if (SyvoliaAdapter.getSimulatorVersions(in gemPath, out gemVersionStr, out gemMonthStr))
                {
                    int.TryParse(gemVersionStr, out int gemVersion);
                    int.TryParse(gemMonthStr, out int gemMonth);
                    // Combines version and month into one comparable number. For example, version
                    // 2023 and month 10 give 202310. A string that does not parse counts as 0.
                    int verOrdered = gemVersion * 100 + gemMonth;
                    if (verOrdered < 202420)
                    {
                        publishMessage($"Layer IPR feature is not available for GEM {gemVersion}.{gemMonth}!\n" +
                                        "\nInternally, the Controller reverts to per-well IPR simulation.",
                                        ControllerMessageTypes.Warning);
                        // The per-well fallback is forced here for the whole run. The layer checks
                        // in validateCouplings only add to it.
                        bForceWellIPR = true;
                    }
                    else
                        bForceWellIPR = false;

                }
                // A model without layer IPR tables only gets an informational message;
                // bForceWellIPR is not changed for it.
                foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
                {
                    if (!cm.obLayerIPR())
                    {
                        publishMessage("Selected dataset \"" + cm.SyvoliaDatPath + "\" doesn't output layer IPR tables in OUTBOARD data.",
                                        ControllerMessageTypes.Information, ControllerMessageOwner.SYVOLIAModel);
                    }
                }
            }
        }
        /// <summary>
        /// Fills ws.pairLFName2GEMName so that, for each LedaFlow component index i, it holds the
        /// index of the Syvolia component with the same name, ignoring case, or -1 if there is
        /// none. fetchLedaFlowOutput uses this mapping to pass compositions on. Unmatched names are
        /// gathered into sWarning.
        /// </summary>
        private void internalComponentMatching(WellCoupling ws, int cm, int lm, out string sWarning)
        {
            sWarning = "";
            List<string> lfComps = new List<string>(_cfc.LedaFlowModels[lm].ComponentNames);
            List<string> syvoliaComps = new List<string>(_cfc.SyvoliaModels[cm].ComponentNames);

            for (int i = 0; i < lfComps.Count; i++)
            {
                string lf = lfComps[i].ToUpper();
                // A LedaFlow name "CO2", or any name containing both "CARBON" and "DIOXIDE", such
                // as "Carbon dioxide", is matched only to a Syvolia component named exactly "CO2",
                // ignoring case.
                bool isCO2 = lf == "CO2" || (lf.Contains("CARBON") && lf.Contains("DIOXIDE"));
                int match = -1;

                for (int j = 0; j < syvoliaComps.Count; j++)
                {
                    if (isCO2)
                    {
                        if (syvoliaComps[j].ToUpper() != "CO2")
                            continue;
                        match = j;
                        break;
                    }
                    if (lf == syvoliaComps[j].ToUpper())
                    {
                        match = j;
                        break;
                    }
                }
                // Stores the match under the LedaFlow index i, with -1 when nothing matched.
                ws.pairLFName2GEMName[i] = match;
                if (match < 0)
                {
                    // Builds a comma-separated list. For example, unmatched "H2S" and then "N2"
                    // give "H2S, N2".
                    if (sWarning.Length == 0)
                    {
                        sWarning += lfComps[i];
                    }
                    else
                    {
                        sWarning += ", " + lfComps[i];
                    }
                }
            }
            // The prefix is added only when at least one component is unmatched, so an empty
            // sWarning means every component was mapped.
            if (sWarning.Length > 0)
            {
                sWarning = "These LedaFlow components are not mapped: " + sWarning;
            }
        }

        /// <summary>
        /// Finds the coupling's GEM model holding its GEM well and its LedaFlow model holding its
        /// LedaFlow well. When a search finds nothing the index ends equal to
        /// Count, which the range checks below turn into false.
        /// </summary>
        private bool getLfSyvoliaModels4CoupledWell(WellCoupling ws, out int cm, out int lm)
        {
            // A linear search that stops at the first model with the same dat path that lists the
            // well.
            cm = 0;
            while (cm < _cfc.SyvoliaModels.Count)
            {
                if (_cfc.SyvoliaModels[cm].SyvoliaDatPath == ws.SyvoliaDatPath && _cfc.SyvoliaModels[cm].WellNames.Contains(ws.SyvoliaWellName))
                    break;
                cm++;
            }
            lm = 0;
            while (lm < _cfc.LedaFlowModels.Count)
            {
                if (_cfc.LedaFlowModels[lm].Uuid == ws.LedaFlowUuid && _cfc.LedaFlowModels[lm].WellNames.Contains(ws.LedaFlowWellName))
                    break;
                lm++;
            }
            if (cm < 0 || cm >= _cfc.SyvoliaModels.Count)
                return false;

            if (lm < 0 || lm >= _cfc.LedaFlowModels.Count)
                return false;

            return true;
        }

        /// <summary>
        /// Component matching runs only while the coupling has no mapping yet. After the first
        /// successful call the stored mapping is reused and sWarning stays empty.
        /// </summary>
        private bool matchingModels4CoupledWell(WellCoupling ws, out int cm, out int lm, out string sWarning)
        {
            sWarning = "";
            if (getLfSyvoliaModels4CoupledWell(ws, out cm, out lm))
            {
                // A coupling whose mapping was already filled, for example by an earlier run,
                // keeps that mapping unchanged.
                if (ws.pairLFName2GEMName == null || ws.pairLFName2GEMName.Count < 1)
                {
                    internalComponentMatching(ws, cm, lm, out sWarning);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs once, on step 1, after the first outboard data. An invalid pair is only warned
        /// about and skipped, and every layer mismatch is a warning. Only a LedaFlow model with
        /// more components than its Syvolia model returns false, which makes run stop.
        /// </summary>
        private bool validateCouplings(List<WellCoupling> coupledWells)
        {

            foreach (WellCoupling wc in coupledWells)
            {
                int cm = -1, lm = -1;
                string sWarn = "";
                // Failing here means that no model holds one of the two wells. The pair is
                // skipped, and later steps still try to march and fetch it.
                if (!matchingModels4CoupledWell(wc, out cm, out lm, out sWarn))
                {
                    publishMessage("Invalid well-pair: " + wc.SyvoliaWellName + "/" + wc.LedaFlowWellName,
                        ControllerMessageTypes.Warning);
                    continue;
                }
                // For example, 6 LedaFlow components against 5 Syvolia components stops the whole
                // run, even though earlier pairs passed.
                if (_cfc.LedaFlowModels[lm].ComponentNames.Count > _cfc.SyvoliaModels[cm].ComponentNames.Count)
                {
                    publishMessage("More LedaFlow-components than GEM-components: " +
                                _cfc.LedaFlowModels[lm].Uuid + "/" + _cfc.SyvoliaModels[cm].SyvoliaDatPath,
                        ControllerMessageTypes.Error);
                    return false;
                }
                if (sWarn.Length > 0)
                    publishMessage(_cfc.LedaFlowModels[lm].shortUuid + " " + sWarn,
                                    ControllerMessageTypes.Warning);

                string strWellName = wc.SyvoliaWellName;
                string lfWellName = wc.LedaFlowWellName;
                // Number of perforations on the Syvolia side, compared with the number of LedaFlow
                // zones from the well-zone data loaded in checkAndSetLedaFlowModel.
                int syvoliaLayers = _cfc.SyvoliaModels[cm].getSyvoliaPERFs(strWellName);
                int lfLayers = _cfc.LedaFlowModels[lm].gRPCClient.llstWellZones[lfWellName].Count;

                // The comparisons only run with PerLayerZone set. Each mismatch forces per-well
                // IPR for every coupling, not just this one.
                if (Settings.PerLayerZone)
                {
                    // For example, 1 zone against 3 perforations gives this message. 2 zones
                    // against 3 perforations falls into the general count mismatch below.
                    if (lfLayers == 1 && syvoliaLayers > 1)
                    {
                        publishMessage("1 Zone - multiple PERFs. Only per-well IPR possible.", ControllerMessageTypes.Information);
                        bForceWellIPR = true;
                    }
                    else if (lfLayers != syvoliaLayers)
                    {
                        // Any unequal count, for example 3 zones against 2 perforations, ends
                        // per-layer handling.
                        publishMessage("# of Zones != # of PERFs. Only per-well IPR possible.", ControllerMessageTypes.Information);
                        bForceWellIPR = true;
                    }
                }

                // The geometry checks run only while layer handling is still possible, so they are
                // skipped once an earlier pair has forced per-well IPR.
                if (Settings.PerLayerZone && !bForceWellIPR)
                {
                    // Unit of the perforation depths, used to convert the Syvolia spacing to
                    // metres before it is compared with the LedaFlow spacing.
                    string lenUnit = _cfc.SyvoliaModels[cm].LengthUnits_GEM[1];
                    /// LF Zones
                    SortedList<double, WpfLFgRPCClient.LFZone> zonesByBegin = new SortedList<double, WpfLFgRPCClient.LFZone>();
                    // Zones are keyed by their begin value (zoneBCT.Item1), so Values comes out in
                    // ascending begin order whatever order the client listed them in.
                    for (int jj = 0; jj < lfLayers; jj++)
                    {
                        var zone = _cfc.LedaFlowModels[lm].gRPCClient.llstWellZones[lfWellName][jj];
                        zonesByBegin[zone.zoneBCT.Item1] = zone;
                    }

                    // Checks each neighbouring pair in begin order, for jj from 0 to lfLayers - 2.
                    for (int jj = 0; jj < lfLayers - 1; jj++)
                    {
                        double zoneEnd = zonesByBegin.Values[jj].zoneBCT.Item3;
                        double nextZoneBegin = zonesByBegin.Values[jj + 1].zoneBCT.Item1;
                        // Neighbouring zones are flagged when the next zone's begin lies before
                        // this zone's end. The comparison is written as !(nextZoneBegin >= zoneEnd)
                        // so a NaN is flagged too.
                        if (!(nextZoneBegin >= zoneEnd))
                            publishMessage($"LedaFlow Zone {jj}/{jj + 1} overlapped. Check your LedaFlow model.",
                                            ControllerMessageTypes.Warning);
                    }
                    /// SYVOLIA MDs
                    double lfZoneLen, syvoliaZoneLen;
                    // Compares spacing between consecutive zone centres (zoneBCT.Item2) with
                    // spacing between perforation depths read from the end of the GEM list. For jj
                    // = 1 the GEM spacing is perfMDs[Count-2] - perfMDs[Count-1]. Absolute values
                    // are compared, so the two lists may run in opposite directions.
                    for (int jj = 1; jj < lfLayers; jj++)
                    {
                        // Spacing between the centres of neighbouring zones in begin order.
                        lfZoneLen = zonesByBegin.Values[jj].zoneBCT.Item2 - zonesByBegin.Values[jj - 1].zoneBCT.Item2;
                        var perfMDs = _cfc.SyvoliaModels[cm].llstWellPerfMDs[strWellName];
                        // Counted from the end of the perforation list. With 3 layers, jj = 1 uses
                        // the last two depths and jj = 2 the first two.
                        syvoliaZoneLen = perfMDs[perfMDs.Count - (jj + 1)] - perfMDs[perfMDs.Count - (jj)];
                        syvoliaZoneLen = CONSTS.lenToMFactor(in syvoliaZoneLen, in lenUnit);
                        // For example, a LedaFlow spacing of 20 and a converted Syvolia spacing of
                        // -19.5 differ by 0.5 in absolute value, and this is compared with
                        // CenterTolerence. Only a larger difference gives a warning.
                        if (Math.Abs(Math.Abs(syvoliaZoneLen) - Math.Abs(lfZoneLen)) > Settings.CenterTolerence)
                        {
                            // Names the Syvolia perforation as lfLayers - jj. With 3 layers, zone
                            // 1 is reported against perforation 2.
                            publishMessage($"LedaFlow Zone {jj} - GEM Perf {lfLayers - jj} is not matching by the center. Check your models.",
                                            ControllerMessageTypes.Warning);
                        }
                    }
                }
            }
            // Warnings never make this return false; only the component-count error above does.
            return true;
        }

        /// the real runner
        private void run()
        {

            // Order matters: summaries and messages are reset, well control data is built, Syvolia
            // processes are started, then the LedaFlow cases are loaded. Only after that is Status
            // set to Running.
            _cfc.InitializeModelSummary();
            result.RunSummaryList.ForEach(x => { x.RunStatus = ModelRunStatus.Waiting; });
            clearMessages();
            DateTime startTime = DateTime.Now;
            publishMessage("Controller started.", ControllerMessageTypes.Information);
            // Must come before startLedaFlowgRPC and before the step count below, because both
            // read wellControlDataList.
            initializeWellControlData();
            // If the Syvolia models cannot start, run returns at once, without StopRun, timing or
            // the final messages.
            if (!startSYVOLIASimulator())
                return;
            // A failure here raises StopFlag, so the loop below runs no step and the run goes
            // straight to the stop-signal branch and StopRun.
            startLedaFlowgRPC();
            _cfc.InitializeCtsList();
            Status = ControllerStatus.Running;
            ModelChangeCount++;
 
            /// coupled wells
            List<WellCoupling> coupledWells = new List<WellCoupling>();
            // Takes a copy of the couplings, so the list passed to the outboard wait does not
            // change during the run.
            foreach (WellCoupling wc in _cfc.WellCouplings)
                coupledWells.Add(wc);
            /// Simulation
            int minPINum = wellControlDataList[0].sortPITime.Keys.Count - 1;
            // One flag per time entry. Step i takes the flag of entry i - 1 to decide between
            // fast-forward and a normal march.
            var fastForwardFlags = new List<bool>(wellControlDataList[0].sortPITime.Values);
            if (minPINum > Settings.MaxTimeSteps)
                minPINum = Settings.MaxTimeSteps;
            int intStep = 0;
            // Runs before step 1 so bForceWellIPR is settled before validateCouplings and the
            // first LedaFlow march read it.
            validatePerLayerSetting();

            dblGemIO = 0; dblLFGrpcIO = 0; // two extra-profile
            bool fastForward = false;
            // Counts the idle slot at the end of each step in nominal seconds. It is reset after
            // each step.
            double slotTime = 0;
            // Step intStep moves from time entry intStep - 1 to entry intStep. The loop test also
            // sees a stop raised during setup.
            for (intStep = 1; intStep <= minPINum && !StopFlag.StopFlag; intStep++)
            {
                fastForward = fastForwardFlags[intStep - 1];
                // Fast-forward steps get 3 × 600000 = 1800000 ms before the outboard wait gives
                // up.
                int maxWaitTime = intMaxWaitTime;
                if (fastForward)
                    maxWaitTime = 3 * intMaxWaitTime; // for very-long-time steps
                // A failed or timed-out wait, or a GEM model that has ended or failed, ends the
                // loop as if stopped, so the final wait and plot store below are skipped.
                if (!waitAndGetOutboardData(coupledWells, maxWaitTime) || _cfc.SyvoliaModels.Any(x => x.bSimFailedOrEnded))
                {
                    StopFlag.StopFlag = true;
                    break;
                }

                // On the first step, each Syvolia model's total time is estimated as its
                // first-step run time multiplied by MaxTimeSteps. For example, 12 s and 100 steps
                // give 1200 s.
                if (intStep == 1)
                {
                    foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
                    {
                        var sum = result.FindSummary(cm.SyvoliaDatPath);
                        sum.EstimedMaxTimeS = sum.RunTime.TotalSeconds * Settings.MaxTimeSteps;
                    }
                    /// matching
                    if (!validateCouplings(coupledWells))
                    {
                        StopFlag.StopFlag = true;
                        break;
                    }
                }

                // Syvolia results belong to entry intStep - 1. LedaFlow then advances over the
                // step and its output is stored at entry intStep, which marchSyvolia hands back to
                // the Syvolia models.
                storeSyvoliaOutput(intStep - 1);
                storeSyvoliaOBDataForPlot(intStep - 1);
                if (fastForward)
                    fastForwardLedaFlow(intStep);
                else
                    marchLedaFlow(intStep);
                fetchLedaFlowOutput(intStep, fastForward);
                // The last-step flag is passed on for the final march only.
                marchSyvolia(intStep, (intStep == minPINum)); // for outboard-data-wait 

                if (intStep % intSaveInterval == 0)
                    _cfc.Save();

                // Waits about ten 1 ms sleeps and checks StopFlag each time. slotTime counts
                // nominal milliseconds, not measured time.
                while (slotTime < 0.01)
                {
                    if (StopFlag.StopFlag)
                        break;
                    Thread.Sleep(1);
                    slotTime += 0.001; // increase by 1 ms
                }
                if (StopFlag.StopFlag)
                    break;
                slotTime = 0;
            }
            // On normal completion the loop ends with intStep = minPINum + 1. With 10 steps, the
            // final wait collects the data of the last march, and the plot store writes entry 10.
            if (!StopFlag.StopFlag)
            {
                // The result is not checked here; a timeout only publishes its own warning and
                // writes the timeout signal files.
                waitAndGetOutboardData(coupledWells, intMaxWaitTime);
                storeSyvoliaOBDataForPlot(intStep - 1);
                publishMessage("Stopped (normal completion).",
                                    ControllerMessageTypes.Information);
            }
            else
            {
                publishMessage("Stopped (received stop signal).",
                    ControllerMessageTypes.Information);
            }
            // Summaries and Status are marked stopped before StopRun, which may take a while to
            // shut the processes down.
            result.RunSummaryList.ForEach(x => { x.RunStatus = ModelRunStatus.Stopped; });
            Status = ControllerStatus.Stopped;
            ModelChangeCount++;
            // Runs after both branches, so processes and the gRPC service are shut down whether
            // the run finished or was stopped.
            StopRun(); // stop all SYVOLIA/LF
            /// timing info
            writeTimingInfo(DateTime.Now - startTime);
            _cfc.Save();
            publishMessage("Stopped.",
                    ControllerMessageTypes.Information);
        }
        /// <summary>
        /// Formats one duration. For example, 90000 ms gives "90.00 seconds (1.500 minutes)".
        /// </summary>
        private string msgTiming(string title, double ms)
        {
            double s = ms / 1000;
            double m = ms / 60000;
            return $"{title} {s:0.00} seconds ({m:0.000} minutes).";
        }
        /// <summary>
        /// Reports wall time, the model run times from the result summaries, and the two
        /// communication times. The total is the sum of the last four.
        /// </summary>
        private void writeTimingInfo(TimeSpan ts)
        {
            List<string> msgs = new List<string>();
            msgs.Add("*** Run Time Summary ***");
            (double gemMS, double lfMS) = result.totalRunTime_MS();
            msgs.Add(msgTiming("CO2LINK Controller : ", ts.TotalMilliseconds));
            msgs.Add("Simulations");
            msgs.Add(msgTiming("\tGEM               : ", gemMS));
            msgs.Add(msgTiming("\tLedaFlow        : ", lfMS));
            msgs.Add("Communications");
            msgs.Add(msgTiming("\tCO2LINK-GEM        : ", dblGemIO));
            msgs.Add(msgTiming("\tCO2LINK-LedaFlow : ", dblLFGrpcIO));
            msgs.Add(msgTiming("Total (Simulations + Communications) :  ",
                                gemMS + lfMS + dblGemIO + dblLFGrpcIO));

            publishMessage(msgs, ControllerMessageOwner.CForce, ControllerMessageTypes.Information);
        }

        /// <summary>
        /// Publishes the warning as a LedaFlow warning, and nothing at all when it is empty.
        /// </summary>
        private void lfgRPCMsg(string warning, List<string> infolist)
        {
            if (warning.Length > 0)
            {
                publishMessage(warning, ControllerMessageTypes.Warning, ControllerMessageOwner.LedaFlow);
            }
        }
        /// <summary>
        /// With no configured executable, the last entry returned by getInstalledGEMs is used. If
        /// that lookup finds nothing, the run ends with an error and the case is saved.
        /// </summary>
        private bool startSYVOLIASimulator()
        {
            if (_cfc.SyvoliaAdapter.ExePathName == "")
            {
                string[] installedGems = SyvoliaAdapter.getInstalledGEMs();
                if (installedGems?.Length > 0)
                    _cfc.SyvoliaAdapter.ExePathName = installedGems[installedGems.Length - 1];
            }
            // Checked again because the lookup above may have left the path empty.
            if (_cfc.SyvoliaAdapter.ExePathName == "")
            {
                Status = ControllerStatus.Stopped;
                publishMessage("No SYVOLIA Simulator (GEM) configured.", ControllerMessageTypes.Error,
                                    ControllerMessageOwner.CForce);
                _cfc.Save();
                return false;
            }
            return startAllSyvoliaModels(_cfc.SyvoliaAdapter.ExePathName);
        }
        /// <summary>
        /// Prepares one LedaFlowModel in a fixed order: create client, load, purge, loggers, then
        /// well/zone/IPR data. It returns false at the first failing step, with a warning prefix
        /// and the client's messages. Afterwards it copies zone pay lengths and counts into the
        /// well control data of each coupling on this model.
        /// </summary>
        private bool checkAndSetLedaFlowModel(LedaFlowModel lm, out string strWarning, List<string> msgErrors)
        {
            strWarning = "";
            msgErrors.Clear();

            // Port 50051 is the same port startLedaFlowgRPC passes to tryToStart_gRPCServer.
            lm.creategRPCClient(_cfc.LedaFlowAdapter.gRPCServerIP, 50051);
            // Blocks the run task until the asynchronous load finishes, so RunError below reflects
            // the load.
            Task.Run(async () => { await lm.gRPCClient.loadCase(); }).Wait();
            if (lm.gRPCClient.RunError)
            {
                strWarning = lm.shortUuid + " Failed to load:\n\t";
                msgErrors.AddRange(lm.gRPCClient.RunMessages());
                return false;
            }
            // Each later step runs only if the previous one succeeded, because each returns early
            // on failure.
            if (!lm.gRPCClient.purgeLFCase())
            {
                strWarning = lm.shortUuid + " Failed to purge:\n\t";
                msgErrors.AddRange(lm.gRPCClient.RunMessages());
                return false;
            }
            if (!lm.gRPCClient.runLFCase_getLoggers())
            {
                strWarning = lm.shortUuid + " Failed to get Loggers:\n\t";
                msgErrors.AddRange(lm.gRPCClient.RunMessages());
                return false;
            }
            if (!lm.gRPCClient.runLFCase_getWellProInjIPRs())
            {
                strWarning = lm.shortUuid + " Failed to get well/zone/IPR data:\n\t";
                msgErrors.AddRange(lm.gRPCClient.RunMessages());
                return false;
            }
            // Only the control data of couplings on this model receive its zone data.
            List<WellControlData> lstWZD = wellControlDataList.Where(x => x.LedaFlowUuid == lm.Uuid).ToList();
            for (int j = 0, LFn = lstWZD.Count; j < LFn; j++)
            {
                WellControlData wz = lstWZD[j];
                string lfWell = wz.LedaFlowWellName;
                foreach(var zone in lm.gRPCClient.llstWellZones[lfWell])
                    wz.LedaFlowLRes.Add(zone.payLen);
                // In lstLFZonePhysical, position p holds the logical zone that sits at physical
                // position p + 1. For example, if logical zones 1, 2, 3 map to physical 3, 1, 2,
                // the list becomes [2, 3, 1].
                wz.LedaFlowNZones = lm.gRPCClient.llstWellZones[lfWell].Count();
                // each physical position's listed zone number, for the plots and the CSV export
                _cfc.WellCouplings[wellControlDataList.IndexOf(wz)].lstLFZonePhysical = Enumerable.Range(1, wz.LedaFlowNZones)
                    .OrderBy(z => lm.gRPCClient.zoneIDLogic2Physical(lfWell, ref z)).ToList();
            }
            return true;
        }
        /// <summary>
        /// A version without gRPC support logs an error and raises the stop flag: the loop reads
        /// every result through the gRPC client, so the run ends before its first step.
        /// </summary>
        private void startLedaFlowgRPC()
        {
            // The version check happens before the server is started, so an unsupported version
            // starts nothing.
            if (!_cfc.LedaFlowAdapter.gRPCEnabledVersion())
            {
                publishMessage(_cfc.LedaFlowAdapter.LedaFlowVersion + " does not support gRPC.",
                                    ControllerMessageTypes.Error, ControllerMessageOwner.LedaFlow);
                StopFlag.StopFlag = true;
                return;
            }
            _cfc.LedaFlowAdapter.isGRPCEnabled = true;
            // Uses the same port 50051 that each client connects to in checkAndSetLedaFlowModel.
            _cfc.LedaFlowAdapter.tryToStart_gRPCServer(50051);
            string warning = "";
            List<string> msgErrs = new List<string>();
            // Keeps loading the remaining models after a failure, so every failing model is
            // reported in a single run.
            foreach (LedaFlowModel lm in _cfc.LedaFlowModels)
            {
                // A model that fails to load is reported and ends the run before its first step.
                if (!checkAndSetLedaFlowModel(lm, out warning, msgErrs))
                {
                    // Publishes only the warning text; the error lines gathered in msgErrs are not
                    // published here.
                    lfgRPCMsg(warning, msgErrs);
                    StopFlag.StopFlag = true;
                }
            }
        }
        /// <summary>
        /// Rebuilt from scratch on every run, one entry per coupling, in coupling order.
        /// </summary>
        private void initializeWellControlData()
        {
            wellControlDataList.Clear();
            foreach (WellCoupling wc in _cfc.WellCouplings)
            {
                // Variable stepping uses a copy of the configured step entries. Fixed stepping
                // builds MaxTimeSteps steps of FixedTimeStepSize.
                if (Settings.VariableTimeStepping)
                {
                    WellControlData wz = new WellControlData(wc, Settings.lstTSEntry.ToList());
                    wellControlDataList.Add(wz);
                }
                else
                {
                    WellControlData wz = new WellControlData(wc, Settings.MaxTimeSteps, Settings.FixedTimeStepSize);
                    wellControlDataList.Add(wz);
                }
            }
        }
        /// <summary>
        /// Switches a summary between Running and Stopped and bumps ModelChangeCount, so the views
        /// refresh.
        /// </summary>
        private void runningSummary(ModelRunSummary sum, bool bRunning = true)
        {
            if (bRunning)
                sum.RunStatus = ModelRunStatus.Running;
            else
                sum.RunStatus = ModelRunStatus.Stopped;
            ModelChangeCount++;
        }
        /// <summary>
        /// Adds the elapsed interval to the accumulated RunTime, then marks the summary as waiting.
        /// </summary>
        private void waitingSummary(ModelRunSummary sum, TimeSpan elapsed)
        {
            // RunTime grows by each running interval. For example, intervals of 3 s and 4 s give 7
            // s after two steps.
            sum.RunTime = sum.RunTime.Add(elapsed);
            sum.RunStatus = ModelRunStatus.Waiting;
            ModelChangeCount++;
        }
        /// <summary>
        /// Starts a Syvolia model's timed interval. The IsRunning guard makes a repeated call do
        /// nothing, so the interval is not restarted.
        /// </summary>
        private void syvoliaRunning(SyvoliaModel cm)
        {
            if (cm.watch.IsRunning)
                return;
            cm.watch.Restart();
            ModelRunSummary sum = result.FindSummary(cm.SyvoliaDatPath);
            runningSummary(sum);
        }
        /// <summary>
        /// Stops the watch without adding the current interval to RunTime; only syvoliaWaiting adds
        /// time.
        /// </summary>
        private void syvoliaStopped(SyvoliaModel cm)
        {
            if (!cm.watch.IsRunning)
                return;
            cm.watch.Stop();
            ModelRunSummary sum = result.FindSummary(cm.SyvoliaDatPath);
            runningSummary(sum, false);
        }
        /// <summary>
        /// Ends an interval when outboard data arrives: the elapsed time goes into RunTime and the
        /// watch is reset for the next march.
        /// </summary>
        private void syvoliaWaiting(SyvoliaModel cm)
        {
            if (!cm.watch.IsRunning)
                return;
            cm.watch.Stop();
            ModelRunSummary sum = result.FindSummary(cm.SyvoliaDatPath);
            waitingSummary(sum, cm.watch.Elapsed);
            cm.watch.Reset();
        }
        /// <summary>
        /// LedaFlow counterpart of syvoliaRunning, keyed by the model's Uuid instead of the dat
        /// path.
        /// </summary>
        private void lfRunning(LedaFlowModel lfm)
        {
            if (lfm.watch.IsRunning)
                return;
            lfm.watch.Restart();
            ModelRunSummary sum = result.FindSummary(lfm.Uuid);
            runningSummary(sum);
        }
        /// <summary>
        /// Called after each march or fast-forward, so each LedaFlow step's duration is added to
        /// its RunTime.
        /// </summary>
        private void lfWaiting(LedaFlowModel lfm)
        {
            if (!lfm.watch.IsRunning)
                return;
            lfm.watch.Stop();
            ModelRunSummary sum = result.FindSummary(lfm.Uuid);
            waitingSummary(sum, lfm.watch.Elapsed);
            lfm.watch.Reset();
        }
        /// <summary>
        /// Like syvoliaStopped, this stops the watch and marks the summary stopped without adding
        /// the last interval.
        /// </summary>
        private void lfStopped(LedaFlowModel lfm)
        {
            if (!lfm.watch.IsRunning)
                return;
            lfm.watch.Stop();
            ModelRunSummary sum = result.FindSummary(lfm.Uuid);
            runningSummary(sum, false);
        }
        /// <summary>
        /// Prepares and starts each GEM model in turn. The first model that cannot be prepared
        /// aborts the start, and models already started are stopped.
        /// </summary>
        private bool startAllSyvoliaModels(string strGEMFullPath)
        {
            // Each model is prepared and its thread started before the next model is prepared.
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                if (!cm.GetReadyForCforceRun(_cfc.CfcDirectory))
                {
                    publishMessage("Failed to prepare " + cm.ModelName,
                                        ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                    // Models before the failing one in list order are the ones already started.
                    // Each gets its watch stopped, a NotRunning signal file and its task released.
                    foreach (SyvoliaModel started in _cfc.SyvoliaModels.TakeWhile(x => x != cm))
                    {
                        syvoliaStopped(started);
                        started.CreateLFSignalFile((int)GemOBStatus.NotRunning);
                        started.releaseTask();
                    }
                    return false;
                }
                // Timing starts before the thread is launched, so initialisation counts towards
                // the first-step run time and the estimate based on it.
                syvoliaRunning(cm);
                // The arguments point the executable at the prepared dat file.
                string strArgs = syvoliaAdapter.CreateGEMExeArgs(cm.CforceDatFullPath);
                cm.StartGEMThread(strGEMFullPath, strArgs);
                publishMessage("Initializing SYVOLIA Model: " + cm.ModelName,
                                    ControllerMessageTypes.Information, ControllerMessageOwner.SYVOLIAModel);
            }
            return true;
        }

        private void runGEMSilentFor_xSeconds(double timeToRun)
        {
        }
        /// <summary>
        /// Polls every Syvolia model until each has posted a new outboard signal and its data has
        /// been read, or until the wait limit or a stop is reached. It returns true only when every
        /// model is done. A missing process, a stopped process or an exception returns false at
        /// once.
        /// </summary>
        private bool waitAndGetOutboardData(List<WellCoupling> coupledWells, int userIntMaxWaitTime = intMaxWaitTime)
        {
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                // An invalid task handle for any model fails the wait before any polling is done.
                if (!SyvoliaModel.validHandler(cm.myTaskHandle))
                {
                    publishMessage($"SYVOLIA Model {cm.ModelName} with handler {cm.myTaskHandle.Status}.",
                                        ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                    return false;
                }
            }
            // 
            int doneCount = 0, modelCount = _cfc.SyvoliaModels.Count, waitedMs = 0;
            // waitedMs counts only the sleeps, not the time spent reading, so the real wait can be
            // longer than the limit.
            do
            {
                // loop-burst should not exist, so just check once for each, except limited by max waiting time
                foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
                {
                    // A model already done in this call is not polled again, so its data is read
                    // once per step.
                    if (!cm.doneOutboardData)
                    {
                        int OBSigInt1 = 0, OBSigInt2 = 0;
                        try
                        {
                            // The two integers come from the model's signal. The first is a
                            // sequence number, the second a status code.
                            GemOBStatus status = cm.isOutboardSgnlReady(out OBSigInt1, out OBSigInt2);
                            if (status == GemOBStatus.OKWithSig)
                            {
                                // A signal counts as new only if its sequence number is exactly
                                // one more than the last accepted one. For example, with 5 stored,
                                // 6 is read, while 5 means the previous signal is still there and
                                // polling goes on.
                                if (OBSigInt1 == cm.CforceOBSignalInt1 + 1)
                                {
                                    // Stops the model's watch here, so its RunTime ends when the
                                    // signal is seen, not after the data has been read.
                                    syvoliaWaiting(cm);
                                    // The status code -100 marks a finished simulation; its data
                                    // is still read below.
                                    bool bSimEnded = Math.Abs(OBSigInt2 + 100) < 0.1;
                                    Stopwatch sw = Stopwatch.StartNew();
                                    cm.CforceOBSignalInt2 = OBSigInt2; // Must be set before read OutBoard
                                    if (OBSigInt2 == 1 | bSimEnded)
                                    {
                                        // The sequence number is stored, and the model counted as
                                        // done, only when both reads succeed. Otherwise the same
                                        // signal is read again on the next poll until the limit is
                                        // reached.
                                        if (cm.readUnitCompMW() && cm.readOutboardData(coupledWells))
                                        {
                                            cm.CforceOBSignalInt1 = OBSigInt1;
                                            cm.doneOutboardData = true;
                                            ++doneCount;
                                        }
                                        if (bSimEnded)
                                        {
                                            // The step loop checks bSimFailedOrEnded after the
                                            // wait and ends the run.
                                            cm.bSimFailedOrEnded = true;
                                            publishMessage("SYVOLIA Model finished normally: " + cm.ModelName,
                                                                ControllerMessageTypes.Information, ControllerMessageOwner.SYVOLIAModel);
                                        }
                                    }
                                    else
                                    {
                                        // Any status other than 1 or -100 marks the model failed
                                        // or ended. It counts as done without reading data, and
                                        // the step loop then stops.
                                        cm.bSimFailedOrEnded = true;
                                        if (Math.Abs(OBSigInt2 + 300) < 0.1)
                                            publishMessage("SYVOLIA Model maximum outboard waiting time reached: " + cm.ModelName,
                                                        ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                                        // Counted as done so the wait does not run on to the limit
                                        // for a model that will send no data.
                                        cm.doneOutboardData = true;
                                        ++doneCount;
                                    }
                                    sw.Stop();
                                    // Adds the time spent handling this signal, reads included, to
                                    // the communication time.
                                    dblGemIO += sw.ElapsedMilliseconds;
                                }
                            }
                            else if (status == GemOBStatus.NullProcess)
                            {
                                publishMessage("No associated GEM process: " + cm.ModelName, ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                                return false;
                            }
                            else if (status == GemOBStatus.NotRunning)
                            {
                                publishMessage("Associated GEM process not-running: " + cm.ModelName, ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                                return false;
                            }
                        }
                        catch
                        {
                            publishMessage("Exception when waiting for GEM outboard data/signal: " + cm.ModelName, ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                            return false;
                        }
                    }
                }
                // A stop request leaves the loop early, and the doneCount check below then returns
                // false.
                if (doneCount >= modelCount || StopFlag.StopFlag)
                    break;
                Thread.Sleep(intSleepInterval);
                // Each pass adds 10 ms. With the default limit the loop gives up after 60000
                // passes.
                waitedMs += intSleepInterval;
            } while (waitedMs < userIntMaxWaitTime);
            /// reach max waiting time
            if (waitedMs >= userIntMaxWaitTime)
            {
                // Every model gets a WaitingTimeOut signal file and StopFlag is raised, so the run
                // loop ends after this call.
                publishMessage("Maximum controller waiting time reached.", ControllerMessageTypes.Warning, ControllerMessageOwner.SYVOLIAModel);
                foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
                {
                    cm.CreateLFSignalFile((int)GemOBStatus.WaitingTimeOut);
                    StopFlag.StopFlag = true; /// force to stop GEM
                }
                return false;
            }

            // A stop before every model answered leaves the step's data incomplete.
            if (doneCount < modelCount)
                return false;
            /// all done is ready
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                // Reset only after all models are done, so the next call waits for fresh signals.
                cm.doneOutboardData = false;
            }
            return true;
        }
        /// <summary>
        /// For each well control entry, finds its coupling by well name (ignoring case) and dat
        /// path. It copies the latest Syvolia well and layer values into the entry at index
        /// iTimeStep, converting pressures to bar and temperatures to kelvin.
        /// </summary>
        private void storeSyvoliaOutput(int iTimeStep)
        {
            foreach (WellControlData wellData in this.wellControlDataList)
            {
                foreach (WellCoupling ws in _cfc.WellCouplings)
                {
                    // The name comparison ignores case, but the dat path must match exactly.
                    if (String.Compare(ws.SyvoliaWellName, wellData.SyvoliaWellName, true) == 0 && ws.SyvoliaDatPath == wellData.SyvoliaDatPath)
                    {
                        if (ws.syvoliaWellData != null)
                        {
                            string syvoliaWellName = ws.SyvoliaWellName;
                            // The well value is divided by the total LedaFlow pay length of all
                            // zones. For example, 0.5 over lengths 20 and 30 gives 0.01, which is
                            // then converted to kg/m/s/pa.
                            double volumeFlowRate_Voidage = ws.syvoliaWellData.dbl_II / wellData.LedaFlowLRes.Sum(); // ReservoirVolume/Second, gas
                            // Index 2 is read as reservoir pressure and index 13 as reservoir
                            // temperature for the well row; layer rows below use indices 2 and 3.
                            double pResPres = ws.syvoliaWellData.lstWProps[2];
                            double reservoirTemperature = ws.syvoliaWellData.lstWProps[13];
                            volumeFlowRate_Voidage = CONSTS.multiUnitConversion(volumeFlowRate_Voidage, ws.syvoliaWellData.strIIUnit, "kg/m/s/pa"); // according to SyvoliaWellData

                            // Published before conversion, so the message shows Syvolia's own
                            // units.
                            publishMessage($"TimeStep: {iTimeStep} {syvoliaWellName} " +
                                            $"ResP: {pResPres:0.000} ({ws.syvoliaWellData.strPUnit}) ResT: {reservoirTemperature:0.00} ({ws.syvoliaWellData.strTUnit})",
                                            ControllerMessageTypes.Information, ControllerMessageOwner.SYVOLIAModel);

                            // Converted after the message. Everything stored below is in bar and
                            // kelvin, which marchLedaFlow later scales by 100000 for pressure.
                            pResPres = CONSTS.singlePressureConversion(pResPres, ws.syvoliaWellData.strPUnit, "bar");
                            reservoirTemperature = CONSTS.singleTemperatureConversion(reservoirTemperature, ws.syvoliaWellData.strTUnit, "k");

                            // Entry 0 of lstPIResPTs holds the whole-well series, and entries 1
                            // and up hold one series per layer.
                            wellData.PIJ_minus[iTimeStep] = volumeFlowRate_Voidage;
                            wellData.PIResPres[iTimeStep] = pResPres;
                            wellData.lstPIResPTs[0].Item1[iTimeStep] = pResPres;
                            wellData.PIResTemp[iTimeStep] = reservoirTemperature;
                            wellData.lstPIResPTs[0].Item2[iTimeStep] = reservoirTemperature;
                            /// all layers
                            if (wellData.lstPIResPTs.Count < ws.syvoliaWellData.llstWProps.Count)
                            {
                                // New layer series get the same length as the well series. For
                                // example, one series and four rows of layer data add three pairs
                                // of arrays.
                                int L = wellData.lstPIResPTs[0].Item1.Length;
                                while (wellData.lstPIResPTs.Count < ws.syvoliaWellData.llstWProps.Count)
                                {
                                    wellData.lstPIResPTs.Add((new double[L], new double[L]));
                                }
                            }

                            // Starts at 1 because row 0 of llstWProps is the well row, already
                            // stored above.
                            for (int j = 1; j < ws.syvoliaWellData.llstWProps.Count; j++)
                            {
                                pResPres = ws.syvoliaWellData.llstWProps[j][2];
                                reservoirTemperature = ws.syvoliaWellData.llstWProps[j][3];

                                pResPres = CONSTS.singlePressureConversion(pResPres, ws.syvoliaWellData.strPUnit, "bar");
                                reservoirTemperature = CONSTS.singleTemperatureConversion(reservoirTemperature, ws.syvoliaWellData.strTUnit, "k");

                                wellData.lstPIResPTs[j].Item1[iTimeStep] = pResPres;
                                wellData.lstPIResPTs[j].Item2[iTimeStep] = reservoirTemperature;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts the first coupling's time key from seconds to days. For example, 172800 s gives
        /// 2.0 days.
        /// </summary>
        private double timeDaySinceCoupling(int iTimeStep)
        {
            return wellControlDataList[0].sortPITime.Keys[iTimeStep] / 24.0 / 3600.0;
        }
        /// <summary>
        /// Appends one perforation's values to the per-layer plot series; idLayer starts at 1 while
        /// SyvoliaPerfValues starts at 0.
        /// </summary>
        private void storeSyvoliaWellLayerResults(List<CoupledTimeSeries> ctsList, SyvoliaWellData cwd, int idLayer)
        {

            for (int j = 0; j < ctsList.Count; j++)
            {
                CoupledTimeSeries ct = ctsList[j];
                // Rate has no per-layer series, so its layer lists are left untouched.
                if (ct.idxPlotProperty() == PLOT_PROP_.WELL_FLUID_RATE)
                    continue;
                if (ct.idxPlotProperty() == PLOT_PROP_.WELL_SANDF_PRESSURE)
                {
                    // Layer series use column 1 for sand-face pressure, 3 for temperature and 2
                    // for reservoir pressure, matching the well-level columns except temperature.
                    ct.SyvoliaPerfValues[idLayer - 1].Add(cwd.llstWProps[idLayer][1]);
                }
                else if (ct.idxPlotProperty() == PLOT_PROP_.WELL_SANDF_RTEMP)
                {
                    ct.SyvoliaPerfValues[idLayer - 1].Add(cwd.llstWProps[idLayer][3]);
                }
                else if (ct.idxPlotProperty() == PLOT_PROP_.PERF_RES_PRESS)
                {
                    ct.SyvoliaPerfValues[idLayer - 1].Add(cwd.llstWProps[idLayer][2]);
                }
            }
        }
        private void storeSyvoliaWellResults(List<CoupledTimeSeries> ctsList, SyvoliaModel cmd, SyvoliaWellData cwd)
        {
            // Built from the model's unit strings. For example, a mass unit "kg" and a volume unit
            // "m3" give "kg/m3".
            string densityUnit = cmd.MassUnits_GEM[1] + "/" + cmd.Well_Gas_VolumeUnits_GEM[1];
            for (int j = 0; j < ctsList.Count; j++)
            {
                CoupledTimeSeries ws = ctsList[j];
                // Each series' time unit and value unit are reassigned every step from the model's
                // current unit strings.
                ws.SyvoliaTimeUnit = cmd.TimeUnits_GEM[1];
                if (ws.idxPlotProperty() == PLOT_PROP_.WELL_FLUID_RATE)
                {
                    // Well-level values come from row 0, the whole-well row.
                    ws.SyvoliaValues.Add(cwd.llstWProps[0][6]);
                    ws.SyvoliaValueUnit = cmd.Well_Gas_VolumeUnits_GEM[1] + "/" + cmd.TimeUnits_GEM[1];
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.WELL_SANDF_PRESSURE)
                {
                    ws.SyvoliaValues.Add(cwd.llstWProps[0][1]);
                    ws.SyvoliaValueUnit = cmd.PressureUnits_GEM[1];
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.WELL_SANDF_RTEMP)
                {
                    ws.SyvoliaValues.Add(cwd.llstWProps[0][0]);
                    ws.SyvoliaValueUnit = cmd.TemperatureUnits_GEM[1];
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.PERF_RES_PRESS) //// first layer
                {
                    ws.SyvoliaValues.Add(cwd.llstWProps[0][2]);
                    ws.SyvoliaValueUnit = cmd.PressureUnits_GEM[1];
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.WELL_PHASE_DENSITY)
                {
                    // Standard-condition density is returned in kg/m3 and converted to the model's
                    // density unit. Apparent density below is stored as returned.
                    double x = cwd.getSCDensity();
                    x = CONSTS.multiUnitConversion(x, "kg/m3", densityUnit);
                    ws.SyvoliaValues.Add(x);
                    ws.SyvoliaValueUnit = densityUnit;
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.WELL_FLUID_DENSITY)
                {
                    ws.SyvoliaValues.Add(cwd.getApparentDensity());
                    ws.SyvoliaValueUnit = densityUnit;
                }
            }
        }
        /// syvolia_out_to_lf_in: flux rate/deltap/density|temperature/wellbore temp; tho | com -- to/for each lf well
        private void storeSyvoliaOBDataForPlot(int iTimeStep)
        {
            // Appends the time of entry iTimeStep once per call. Then, for each coupling with
            // Syvolia data, it finds the coupling's model, creates the per-perforation lists on
            // first use, and appends well values and, when layers are used, perforation values.
            result.SyvoliaTimesDay.Add(timeDaySinceCoupling(iTimeStep));
            foreach (WellCoupling ws in _cfc.WellCouplings)
            {
                SyvoliaWellData cwd = ws.syvoliaWellData;
                if (cwd != null)
                {
                    // Finds the first model with the coupling's dat path. When none matches, this
                    // coupling is skipped, although the time has already been appended.
                    int idxSyvolia = 0;
                    for (; idxSyvolia < _cfc.SyvoliaModels.Count; idxSyvolia++)
                    {
                        if (_cfc.SyvoliaModels[idxSyvolia].SyvoliaDatPath == ws.SyvoliaDatPath)
                            break;
                    }
                    if (idxSyvolia >= 0 && idxSyvolia < _cfc.SyvoliaModels.Count)
                    {
                        List<CoupledTimeSeries> ctsList = _cfc.Result.FindCtsListByWellCouple(ws);
                        /// layers
                        int k = _cfc.SyvoliaModels[idxSyvolia].getSyvoliaPerfIPRTableNum(cwd.wellName);
                        if (ctsList != null)
                        {
                            for (int v = 0; v < ctsList.Count; v++)
                            {
                                CoupledTimeSeries ct = ctsList[v];
                                // Perforation lists are created only the first time, with one list
                                // per IPR table of the well.
                                if (ct.SyvoliaPerfValues.Count == 0)
                                {
                                    for (int j = 1; j <= k; j++)
                                    {
                                        ct.SyvoliaPerfValues.Add(new List<double>());
                                    }
                                }
                            }
                        }
                        SyvoliaModel cm = _cfc.SyvoliaModels[idxSyvolia];
                        storeSyvoliaWellResults(ctsList, cm, cwd);
                        // perf/layers
                        if (Settings.PerLayerZone && !bForceWellIPR)
                        {
                            // Layers are numbered from 1, matching storeSyvoliaWellLayerResults,
                            // which reads row l and writes list l - 1.
                            for (int l = 1; l <= k; l++)
                            {
                                storeSyvoliaWellLayerResults(ctsList, cwd, l);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects one (rates, pressures) pair per perforation whose table can be read, for the
        /// first model that holds the well. It returns true once such a model is found, even if no
        /// table was read.
        /// </summary>
        private bool getPERFsIPRTable(string syvoliaDatSet, string syvoliaWell,
                                        ref List<(List<double>, List<double>)> lstPerfIPR,
                                        bool bMass = true)
        {
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                if (cm.SyvoliaDatPath == syvoliaDatSet && cm.hasSyvoliaWell(syvoliaWell))
                {
                    List<double> mfRates = new List<double>(), bhPs_kPa = new List<double>();
                    int numPerfs = cm.getSyvoliaPERFs(syvoliaWell);
                    for (int j = 0; j < numPerfs; j++)
                    {
                        // Perforation tables are numbered from 1. Number 0 is the whole-well table
                        // used by getIPRTable.
                        if (cm.getSyvoliaPerfIPRTable(syvoliaWell, ref bhPs_kPa, ref mfRates, j + 1, bMass))
                        {
                            // Copies are stored because the same two lists are refilled through
                            // ref for every perforation.
                            lstPerfIPR.Add((new List<double>(mfRates), new List<double>(bhPs_kPa)));
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads the IPR table of the perforation mapped to the LedaFlow zone at physical position iZone (0-based).
        /// </summary>
        private bool getPerfIPRTable(string syvoliaDatSet, string syvoliaWell,
                                        ref List<double> lstRates, ref List<double> lstBHPs,
                                        int iZone, bool bMass = true)
        {
            // Stops at the first model whose table read succeeds. If the perforation read fails,
            // later models holding the same well are tried.
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                if (cm.SyvoliaDatPath == syvoliaDatSet && cm.hasSyvoliaWell(syvoliaWell))
                {
                    // Converts the zone position to the model's perforation number, the index the
                    // table read expects.
                    int iPerf = cm.zoneIndexToPerfID(iZone, syvoliaWell);
                    if (cm.getSyvoliaIPRTable(syvoliaWell, ref lstRates, ref lstBHPs, iPerf, bMass))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads table 0, the whole-well table, from the first model that holds the well and
        /// returns it.
        /// </summary>
        private bool getIPRTable(string syvoliaDatSet, string syvoliaWell,
                                    ref List<double> lstRates, ref List<double> lstBHPs,
                                    bool bMass = true)
        {
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                if (cm.SyvoliaDatPath == syvoliaDatSet && cm.hasSyvoliaWell(syvoliaWell) &&
                    cm.getSyvoliaIPRTable(syvoliaWell, ref lstRates, ref lstBHPs, 0, bMass))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sends one IPR table to the client. Pressure-type tables are shifted so the first
        /// pressure becomes 0: [200, 190, 180] becomes [0, -10, -20]. The caller's list is never
        /// changed, because a new list is sent.
        /// </summary>
        private bool setLdfIPRTable(WpfLFgRPCClient.LFgRPCClient client, string iprName,
                                        bool prbhp, List<double> bhp, List<double> mfrs)
        {
            // prbhp true for pressure-ipr, false for bhp-ipr
            // mfr is shared
            List<double> bhpLdf = new List<double>(bhp);
            if (prbhp)
            {
                // ipr gauge pressure
                double p0 = bhp[0];
                bhpLdf = bhp.Select(x => x - p0).ToList();
            }
            return client.runLFCase_setIPRTable(iprName, mfrs, bhpLdf);
        }
        /// <summary>
        /// Mirrors each pressure about the first one with 2·p0 − p. For example, [200, 190, 180]
        /// becomes [200, 210, 220]; the rates are left as they are.
        /// </summary>
        private List<double> iprBHPInjToPrd(List<double> bhps, List<double> mfrs)
        {
            // ldf-ipr_inj ==> ldf-pro-ipr
            List<double> bhpPro = new List<double>();
            double p0 = bhps[0];
            foreach (var p in bhps)
                bhpPro.Add(2 * p0 - p);
            return bhpPro;
        }
        /// <summary>
        /// Returns the first coupling for the LedaFlow model and well, or two empty strings when
        /// there is none.
        /// </summary>
        private (string syvoliaModel, string syvoliaWell) matchingSYVOLIAWell(string uuid, string lfWell)
        {
            foreach (WellCoupling wc in _cfc.WellCouplings)
            {
                if (wc.LedaFlowUuid == uuid && wc.LedaFlowWellName == lfWell)
                    return (wc.SyvoliaDatPath, wc.SyvoliaWellName);
            }
            return ("", "");
        }
        /// <summary>
        /// Returns null when the well has no coupling or no model with that dat path lists the
        /// Syvolia well.
        /// </summary>
        private SyvoliaModel matchingGemModel(string uuid, string lfWell)
        {
            (string datFN, string gemWell) = matchingSYVOLIAWell(uuid, lfWell);
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                if (cm.SyvoliaDatPath == datFN && cm.WellNames.Contains(gemWell))
                    return cm;
            }
            return null;
        }
        /// <summary>
        /// Reverse of matchingSYVOLIAWell: the first coupling for the dat set and Syvolia well, or
        /// two empty strings.
        /// </summary>
        private (string lfUUID, string lfWell) matchingLFWell(string datset, string syvoliaWell)
        {
            foreach (WellCoupling wc in _cfc.WellCouplings)
            {
                if (wc.SyvoliaDatPath == datset && wc.SyvoliaWellName == syvoliaWell)
                    return (wc.LedaFlowUuid, wc.LedaFlowWellName);
            }
            return ("", "");
        }
        /// <summary>
        /// Sets the injection table and, if defined, the production table of one zone, identified
        /// by its 0-based index iZ. Negative rates are clamped to 0 in the caller's own list.
        /// setIPRTables passes the same list for every zone, which is harmless because clamping
        /// twice gives the same result.
        /// </summary>
        private void setWellZoneIPRTables(LedaFlowModel lm, string lfWell, int iZ, List<double> lstBHPs, List<double> lstRates)
        {
            // checking negative rates
            for (int i = 0; i < lstRates.Count; i++)
            {
                if (lstRates[i] < 0)
                    lstRates[i] = 0;
            }
            /// ZI
            WpfLFgRPCClient.LFZone iZone = lm.gRPCClient.getWellZone(lfWell, iZ);
            // A missing injection table gives a warning. A missing production table below is
            // skipped without a message.
            if (iZone.injIprName.Length == 0 || iZone.injIprName == "NONE")
            {
                publishMessage($"{lm.shortUuid} No injection IPR table defined for Well/Zone: " +
                                $"{lfWell} / {iZ + 1}", ControllerMessageTypes.Warning, ControllerMessageOwner.LedaFlow);
            }
            else
            {
                // Type 0 is sent as a shifted pressure table; any other type is sent as given.
                bool bPR = iZone.injIprPType == 0;
                if (!setLdfIPRTable(lm.gRPCClient, iZone.injIprName, bPR, lstBHPs, lstRates))
                {
                    lfgRPCMsg(lm.shortUuid + " Failed to set injection IPR Table " + iZone.injIprName,
                                lm.gRPCClient.RunMessages());
                }
            }
            if (iZone.proIprName.Length != 0 && iZone.proIprName != "NONE")
            {
                bool bPR = iZone.proIprPType == 0;
                // Only this method's own reference is replaced with the mirrored list, so the
                // caller's pressures stay as they were for the next zone.
                if (!bPR)
                    lstBHPs = iprBHPInjToPrd(lstBHPs, lstRates);
                if (!setLdfIPRTable(lm.gRPCClient, iZone.proIprName, bPR, lstBHPs, lstRates))
                {
                    lfgRPCMsg(lm.shortUuid + " Failed to set production IPR Table " + iZone.proIprName,
                                lm.gRPCClient.RunMessages());
                }
            }
        }

        /// zone based ipr for all zones of a LF-well 
        private void setPerfIPRTables(LedaFlowModel lm, string lfWell, string gemDatSet, string syvoliaWell, double lfLenRes, int iZone, bool bMass = true)
        {
            // Sets the IPR tables of LedaFlow zone iZone (0-based, logical) from the Syvolia
            // perforation at that zone's physical position. Rates are divided by the zone's pay
            // length and pressures scaled by 100000.
            List<double> lstBHPs = new List<double>();
            List<double> lstRates = new List<double>();
            int zoneId = iZone + 1;
            // the table of the perforation whose pressure the zone gets, by its physical position
            if (getPerfIPRTable(gemDatSet, syvoliaWell, ref lstRates, ref lstBHPs, lm.gRPCClient.zoneIDLogic2Physical(lfWell, ref zoneId) - 1, bMass))
            {
                // A table that was found but is empty only gives a warning; the zone keeps its
                // previous tables.
                if (lstRates.Count > 0)
                {
                    for (int i = 0; i < lstRates.Count; i++)
                    {
                        // For example, rates [10, 20] over a pay length of 5 become [2, 4] per
                        // unit length.
                        lstRates[i] /= lfLenRes;
                        lstBHPs[i] *= 100000;
                    }
                    setWellZoneIPRTables(lm, lfWell, iZone, lstBHPs, lstRates);
                }
                else
                {
                    publishMessage($"{lm.shortUuid} Empty IPR table found from SYVOLIA for " +
                                    $"{gemDatSet}:{syvoliaWell}:PERF corresponding to the LedaFlow Zone {iZone}",
                                   ControllerMessageTypes.Warning, ControllerMessageOwner.SYVOLIAModel);
                }
            }
            else
            {
                publishMessage($"{lm.shortUuid} No IPR table found from SYVOLIA for {gemDatSet}:{syvoliaWell}",
                                ControllerMessageTypes.Warning, ControllerMessageOwner.SYVOLIAModel);
            }
        }
        /// <summary>
        /// Per-well alternative: one whole-well table, with rates divided by the total pay length,
        /// is given to every zone of the LedaFlow well.
        /// </summary>
        private void setIPRTables(LedaFlowModel lm, string lfWell, string gemDatSet, string syvoliaWell, double lfLenRes, bool bMass = true)
        {
            List<double> lstBHPs = new List<double>();
            List<double> lstRates = new List<double>();
            // Every zone gets the same converted lists, so zones with different pay lengths still
            // share one rate per unit length.
            if (getIPRTable(gemDatSet, syvoliaWell, ref lstRates, ref lstBHPs, bMass))
            {
                for (int i = 0; i < lstRates.Count; i++)
                {
                    lstRates[i] /= lfLenRes;
                    lstBHPs[i] *= 100000;
                }
                // Zones are passed by 0-based index into the client's zone list.
                for (int j = 0; j < lm.gRPCClient.llstWellZones[lfWell].Count; j++)
                    setWellZoneIPRTables(lm, lfWell, j, lstBHPs, lstRates);
            }
            else
            {
                publishMessage($"{lm.shortUuid} No IPR table found from SYVOLIA for {gemDatSet}:{syvoliaWell}",
                                ControllerMessageTypes.Warning, ControllerMessageOwner.SYVOLIAModel);
            }
        }

        /// <summary>
        /// Per-well variant of a march. For each LedaFlow well with exactly one control entry it
        /// sends one reservoir pressure and temperature, the whole-well IPR table, and then
        /// advances the case. The case is therefore advanced once per coupled well, not once per
        /// model.
        /// </summary>
        private void marchLFModels(int iTimeStep) // LF
        {
            foreach (LedaFlowModel lm in _cfc.LedaFlowModels)
            {
                lfRunning(lm);
                foreach (string lfW in lm.WellNames)
                {
                    (string gemDatSet, string syvoliaWell) = matchingSYVOLIAWell(lm.Uuid, lfW);

                    // Only entries that match all four names are used, and a well is skipped
                    // unless exactly one entry matches.
                    List<WellControlData> lstWZD = wellControlDataList.Where(x =>
                                                        x.LedaFlowUuid == lm.Uuid && x.LedaFlowWellName == lfW &&
                                                        x.SyvoliaDatPath == gemDatSet && x.SyvoliaWellName == syvoliaWell).ToList();
                    if (lstWZD.Count == 1)
                    {
                        WellControlData wz = lstWZD[0];
                        // resP from SYVOLIA
                        double pResPa = wz.PIResPres[iTimeStep - 1] * 100000;
                        // Pressure is turned from bar into the value sent by multiplying by
                        // 100000; temperature is already in kelvin.
                        double tResK = wz.PIResTemp[iTimeStep - 1];
                        List<double> pResPa_lst = new List<double> { pResPa }, resTemp_lst = new List<double> { tResK };
                        if (!lm.gRPCClient.runLFCase_setResPT(lfW, pResPa_lst, resTemp_lst))
                        {
                            lfgRPCMsg(lm.shortUuid + " Failed to set ResPres/ResTemp for " + lfW, lm.gRPCClient.RunMessages());
                        }
                        //// IPR
                        bool bMass = true;
                        setIPRTables(lm, lfW, gemDatSet, syvoliaWell, wz.LedaFlowLRes.Sum(), bMass);
                        // Step length in seconds. For example, keys 86400 and 172800 give 86400 s.
                        double timeToAdvance = wz.sortPITime.Keys[iTimeStep] - wz.sortPITime.Keys[iTimeStep - 1];
                        Task.Run(async () => { await lm.gRPCClient.runLFCase_xSeconds(timeToAdvance); }).Wait();
                        // A failed advance stops the run after this step and marks the controller
                        // stopped.
                        if (lm.gRPCClient.RunError)
                        {
                            lfgRPCMsg("LedaFlow " + lm.shortUuid + " run failed!", lm.gRPCClient.RunMessages());
                            StopFlag.StopFlag = true;
                            Status = ControllerStatus.Stopped;
                        }
                        if (iTimeStep == 1)
                        {
                            var sum = result.FindSummary(lm.Uuid);
                            sum.EstimedMaxTimeS = sum.RunTime.TotalSeconds * Settings.MaxTimeSteps;
                        }
                    }
                }
                lfWaiting(lm);
            }
        }

        /// <summary>
        /// Appends, for each LedaFlow model, a success flag and its three sampling intervals, or
        /// (0, 0, 0) when the query fails. Both lists stay parallel to LedaFlowModels. Nothing is
        /// appended when gRPC is off.
        /// </summary>
        private void getCurrentSTP(List<bool> bResults, List<(double, double, double)> sSamples)
        {
            if (!lfAdapter.isGRPCEnabled)
                return;
            /// first pass
            foreach (LedaFlowModel lqm in _cfc.LedaFlowModels)
            {
                List<double> intervals = null;
                if (lqm.gRPCClient.runLFCase_getGlobalSamplesTrendProfile_Intervals(out intervals))
                {
                    bResults.Add(true);
                    sSamples.Add((intervals[0], intervals[1], intervals[2]));
                }
                else
                {
                    bResults.Add(false);
                    sSamples.Add((0, 0, 0));
                }
            }
        }
        /// <summary>
        /// lstSTP needs at least three entries, in the order sample, trend and profile interval.
        /// The message is published only when the client accepts them.
        /// </summary>
        private void setLedaFlowModelSamplingTimes(LedaFlowModel lqm, List<double> lstSTP)
        {
            if (lqm.gRPCClient.runLFCase_setGlobalSamplesTrendProfile_Intervals(lstSTP))
            {
                List<string> msgs = new List<string> { $"{lqm.shortUuid} LedaFlow: (1) Set Global Samples Interval to: {lstSTP[0]}",
                                                         $"\t\t (2) Set Trend Interval to: {lstSTP[1]}",
                                                         $"\t\t (3) Set Profile Interval to: {lstSTP[2]}"};
                publishMessage(msgs, ControllerMessageOwner.LedaFlow, ControllerMessageTypes.Information);
            }
        }
        /// <summary>
        /// Applies the same three intervals to every LedaFlow model, and does nothing without gRPC.
        /// </summary>
        private void setAllLedaFlowModelSamplingTimes(List<double> lstSTP)
        {
            if (!lfAdapter.isGRPCEnabled)
                return;
            foreach (LedaFlowModel lqm in _cfc.LedaFlowModels)
            {
                setLedaFlowModelSamplingTimes(lqm, lstSTP);
            }
        }
        /// <summary>
        /// Moves every LedaFlow model over the step without sending new reservoir data or IPR
        /// tables. The step length comes from the first coupling's schedule, and the client's own
        /// messages are published.
        /// </summary>
        private void fastForwardLedaFlow(int iTimeStep)
        {
            double timeToFF = wellControlDataList[0].sortPITime.Keys[iTimeStep] - wellControlDataList[0].sortPITime.Keys[iTimeStep - 1];
            foreach (LedaFlowModel lm in _cfc.LedaFlowModels)
            {
                publishMessage($"TimeStep: {iTimeStep} {lm.shortUuid} Fast-Forwarding {timeToFF} seconds.",
                                ControllerMessageTypes.Information, ControllerMessageOwner.LedaFlow);
                lfRunning(lm);
                // Without gRPC the watch is still started and stopped, but the case is not
                // advanced.
                if (lfAdapter.isGRPCEnabled)
                {
                    // Blocks until the fast-forward call completes, so RunError below belongs to
                    // this step.
                    Task.Run(async () => { await lm.gRPCClient.runLFCase_fastForward(timeToFF); }).Wait();
                    foreach (string msg in lm.gRPCClient.RunMessages())
                        publishMessage(msg,
                                    ControllerMessageTypes.Information, ControllerMessageOwner.LedaFlow);
                    if (lm.gRPCClient.RunError)
                    {
                        publishMessage(lm.shortUuid + " Fast-Forwarding failed.",
                                        ControllerMessageTypes.Error, ControllerMessageOwner.LedaFlow);
                        StopFlag.StopFlag = true;
                        Status = ControllerStatus.Stopped;
                    }
                }
                lfWaiting(lm);
            }
        }
        /// <summary>
        /// For each LedaFlow model, sends every coupled well's reservoir pressures and temperatures
        /// per zone, then its IPR tables, and advances the case once over the step. Without gRPC
        /// the adapter marches instead. The first step also sets the run-time estimate.
        /// </summary>
        private void marchLedaFlow(int iTimeStep)
        {
            foreach (LedaFlowModel lm in _cfc.LedaFlowModels)
            {
                lfRunning(lm);
                if (lfAdapter.isGRPCEnabled)
                {
                    double timeToAdvance = 0;
                    List<WellControlData> lstWZD = wellControlDataList.Where(x => x.LedaFlowUuid == lm.Uuid).ToList();
                    for (int i = 0, N = lstWZD.Count; i < N; i++)
                    {
                        WellControlData wz = lstWZD[i];
                        string gemDatSet = wz.SyvoliaDatPath;
                        string syvoliaWell = wz.SyvoliaWellName;
                        string lfWell = wz.LedaFlowWellName;
                        // Each zone gets one pressure and one temperature per composition time
                        // entry, all equal to the step's value.
                        int compTimeCount = lm.gRPCClient.runLFCase_getWellCompositionTimeStep(lfWell).Count;
                        int nZones = wz.LedaFlowNZones;
                        // level 2 list
                        List<List<double>> llPres = new List<List<double>>();
                        List<List<double>> llTemp = new List<List<double>>();
                        for (int j = 0; j < nZones; j++)
                        {
                            int zoneId = j + 1;
                            var physicalZone = lm.gRPCClient.zoneIDLogic2Physical(lfWell, ref zoneId) - 1;
                            // Maps the physical zone to a GEM layer counted from the far end: with
                            // 3 zones, physical zone 0 uses layer 3 and zone 2 uses layer 1. A
                            // single zone, or per-well IPR, uses layer 0, the whole well.
                            int l = nZones <= 1 || !Settings.PerLayerZone || bForceWellIPR ? 0 : nZones - physicalZone;
                            List<double> lPres = new List<double>();
                            List<double> lTemp = new List<double>();
                            for (int k = 0; k < compTimeCount; k++)
                            {
                                // Values stored by storeSyvoliaOutput for the previous entry, in
                                // bar and kelvin; pressure is scaled by 100000.
                                lPres.Add(wz.lstPIResPTs[l].Item1[iTimeStep - 1] * 100000);
                                lTemp.Add(wz.lstPIResPTs[l].Item2[iTimeStep - 1]);
                            }
                            llPres.Add(lPres);
                            llTemp.Add(lTemp);
                        }
                        if (!lm.gRPCClient.runLFCase_setResPT(lfWell, llPres, llTemp))
                        {
                            lfgRPCMsg(lm.shortUuid + " Failed to set ResPres/ResTemp for " + lfWell, lm.gRPCClient.RunMessages());
                        }

                        //// IPR vol / pressure
                        bool bMass = true; // infact for setting IPR, LedaFlow user the same as GEM, can be Mass or Standard volume
                        // Layer mode gives each zone its own perforation table and pay length;
                        // otherwise the whole-well table is spread over the total pay length.
                        if(Settings.PerLayerZone && !bForceWellIPR) // layer ipr
                        {
                            for(int j = 0; j < nZones; j++)
                            {
                                setPerfIPRTables(lm, lfWell, gemDatSet, syvoliaWell, wz.LedaFlowLRes[j], j, bMass);
                            }
                        }
                        else  // well ipr
                            setIPRTables(lm, lfWell, gemDatSet, syvoliaWell, wz.LedaFlowLRes.Sum(), bMass);
                        
                        // Each well overwrites this value, so the case advances by the step length
                        // of the model's last coupled well, or by 0 if it has none.
                        timeToAdvance = wz.sortPITime.Keys[iTimeStep] - wz.sortPITime.Keys[iTimeStep - 1];
                    }

                    // One advance per model, after every well's inputs have been set.
                    Task.Run(async () => { await lm.gRPCClient.runLFCase_xSeconds(timeToAdvance); }).Wait();
                    if (lm.gRPCClient.RunError)
                    {
                        lfgRPCMsg("LedaFlow " + lm.shortUuid + " run failed!", lm.gRPCClient.RunMessages());
                        StopFlag.StopFlag = true;
                        Status = ControllerStatus.Stopped;
                    }
                }
                else
                {
                    // Hands the whole control data list to the adapter, which selects this model
                    // by its Uuid.
                    lfAdapter.March(lm.Uuid, wellControlDataList, iTimeStep);
                }
                lfWaiting(lm);
                if (iTimeStep == 1)
                {
                    var sum = result.FindSummary(lm.Uuid);
                    sum.EstimedMaxTimeS = sum.RunTime.TotalSeconds * Settings.MaxTimeSteps;
                }
            }
        }
        /// <summary>
        /// Reads inflow mass rate, pressure and temperature of zone 1 for the well at the case's
        /// current time. It returns the case time, a rate no higher than 0, and pressure and
        /// temperature in the controller's units. All four values stay 0 when the query fails.
        /// </summary>
        private (double lfTime, double massRate, double bhp, double bht) getLFWellProperties(LedaFlowModel lm, string wellName, in double tS) // used before getting index based time entry
        {
            List<(WpfLFgRPCClient.LFgRPCClient.TrendPropType, int)> lst = new List<(WpfLFgRPCClient.LFgRPCClient.TrendPropType, int)>();
            double fR = 0, lfTime = 0, pPa = 0, tK = 0;
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.WELL_INFLOW_MassRate, 1));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_PRESSURE, 1));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_TEMPERATURE, 1));

            List<(double, double)> valueList = null;
            if (lm.gRPCClient.runLFCase_getTrendProperty(wellName, lst, out valueList))
            {
                lfTime = valueList[0].Item1;
                fR = valueList[0].Item2;
                // Warns when the case time differs from the expected step time by more than 0.01
                // s, but still returns the values read.
                if (Math.Abs(lfTime - tS) > 0.01)
                    publishMessage($"{lm.shortUuid} LedaFlow at {lfTime:0.00} seconds.", ControllerMessageTypes.Warning, ControllerMessageOwner.LedaFlow);
                if (fR > 0)
                    publishMessage($"{lm.shortUuid} Mass rate {fR} is forced to 0.", ControllerMessageTypes.Warning, ControllerMessageOwner.SYVOLIAModel);
                // Positive rates are forced to 0, so only negative values pass. For example, 2.5
                // gives 0 with a warning, while -3 stays -3.
                fR = Math.Min(0, fR);
                pPa = valueList[1].Item2;
                pPa = CONSTS.singlePressureConversion(pPa, "pa", 
                                                        CONSTS.cfPUnit);
                tK = valueList[2].Item2;
                tK = CONSTS.singleTemperatureConversion(tK, "k",
                                                            CONSTS.cfTUnit);
            }
            return (lfTime, fR, pPa, tK);
        }
        /// <summary>
        /// Requests rate, pressure and temperature for zones 1 to nZones in one call. For example,
        /// 2 zones give 6 values: rate1, p1, t1, rate2, p2, t2. Empty lists are returned when the
        /// query fails.
        /// </summary>
        private (List<double> massRates, List<double> bhps, List<double> bhts) getLFWellAllZoneProperties(LedaFlowModel lm, string wellName, in int nZones) // used before getting index based time entry
        {
            List<(WpfLFgRPCClient.LFgRPCClient.TrendPropType, int)> lst = new List<(WpfLFgRPCClient.LFgRPCClient.TrendPropType, int)>();
            List<double> fRs = new List<double>(), bhps = new List<double>();
            List<double> bhts = new List<double>();
            for (int i = 1; i <= nZones; i++)
            {
                lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_WELL_INFLOW_MassRate, i));
				lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_PRESSURE, i));
				lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_TEMPERATURE, i));
			}
            List<(double, double)> valueList = null;
            if (lm.gRPCClient.runLFCase_getTrendProperty(wellName, lst, out valueList))
            {
                // n moves three places per zone, which only works because the values come back in
                // request order.
                int n = 0;

                double fR = 0, bhp = 0, bht = 0;
                for (int i = 1; i <= nZones; i++)
                {
                    fR = valueList[n++].Item2;
                    fR = Math.Min(0, fR);

                    bhp = valueList[n++].Item2;
                    bhp = CONSTS.singlePressureConversion(bhp, "pa", CONSTS.cfPUnit);
					bht = valueList[n++].Item2;
                    bht = CONSTS.singleTemperatureConversion(bht, "k", CONSTS.cfTUnit);
					fRs.Add(fR);
                    bhps.Add(bhp);
                    bhts.Add(bht);
				}
            }
            return (fRs, bhps, bhts);
        }
        private List<string> getLFCaseComponents(LedaFlowModel lm)
        {
            return lm.gRPCClient.runLFCase_getComponents();
        }

        /// <summary>
        /// Finds the last composition time entry at or before tS, scanning from the end. For
        /// example, times [0, 100, 200] and tS = 150 give 1. A tS before every entry gives 0.
        /// </summary>
        private int getLFWellMatchingTimeEntry(LedaFlowModel lm, string wellName, in double tS) // used before getting other properties
        {
            var times = lm.gRPCClient.runLFCase_getWellCompositionTimeStep(wellName);
            int entry = 0;
            for (int i = times.Count - 1; i >= 0; i--)
            {
                if (tS >= times[i])
                {
                    entry = i;
                    break;
                }
            }
            return entry;
        }
        private List<List<double>> getLFWellZoneCompositions(LedaFlowModel lm, string wellName, in double tS)
        {
            int iTs = getLFWellMatchingTimeEntry(lm, wellName, tS);
            return lm.gRPCClient.runLFCase_getWellCompositions(wellName, iTs);
        }
        /// <summary>
        /// Passes the per-zone compositions to the client unchanged.
        /// </summary>
        private void setLFWellZoneCompositions(LedaFlowModel lm, string wellName,
                                                in double tS, List<List<double>> llstComps)
        {
            lm.gRPCClient.runLFCase_setWellCompositions(wellName, llstComps);
        }

        /// <summary>
        /// Requests seven values for one zone (1-based) but uses only rate (index 0), pressure
        /// (index 2) and temperature (index 3). The indices depend on the order of the request
        /// list. The failure and clamping rules are the same as in getLFWellProperties.
        /// </summary>
        private (double massRate, double bhp, double bht) getLFWellZoneProperties(LedaFlowModel lm, string wellName, int idZone, in double tS) // used before getting index based time entry
        {
            List<(WpfLFgRPCClient.LFgRPCClient.TrendPropType, int)> lst = new List<(WpfLFgRPCClient.LFgRPCClient.TrendPropType, int)>();
            double fR = 0, lfTime = 0, pPa = 0, tK = 0;
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_WELL_INFLOW_MassRate, idZone));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_DENSITY, idZone));
			lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_PRESSURE, idZone));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_TEMPERATURE, idZone));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_VELOCITY_GAS, idZone));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_VELOCITY_OIL, idZone));
            lst.Add((WpfLFgRPCClient.LFgRPCClient.TrendPropType.ZONE_VELOCITY_WAT, idZone));

			List<(double, double)> valueList = null;
            // The velocity and density values are read but not returned.
            if (lm.gRPCClient.runLFCase_getTrendProperty(wellName, lst, out valueList))
            {
                lfTime = valueList[0].Item1;
                fR = valueList[0].Item2;
                if (Math.Abs(lfTime - tS) > 0.01)
                    publishMessage($"{lm.shortUuid} LedaFlow at {lfTime:0.00} seconds.", ControllerMessageTypes.Warning, ControllerMessageOwner.LedaFlow);
                if (fR > 0)
                    publishMessage($"{lm.shortUuid} Mass rate {fR} is forced to 0.", ControllerMessageTypes.Warning, ControllerMessageOwner.SYVOLIAModel);
                fR = Math.Min(0, fR);
                // density 
                // zone pressure
                pPa = valueList[2].Item2;
                pPa = CONSTS.singlePressureConversion(pPa, "pa", CONSTS.cfPUnit); 
                // zone temperature
                tK = valueList[3].Item2;
                tK = CONSTS.singleTemperatureConversion(tK, "k", CONSTS.cfTUnit); 
                // velo_gas , velo_oil , velo_wat are of no use
            }
			return (fR, pPa, tK);
        }
        /// <summary>
        /// Appends one value to each matching series: the well list when bWell is set, otherwise
        /// the zone list at idxZone. The zone lists must already exist, as fetchLedaFlowOutput
        /// creates them first.
        /// </summary>
        private void storeLedaFlowResults(List<CoupledTimeSeries> ctsList,
                                            in double vfr, in double bhp, in double bht, in double pResPa, in bool bWell = true, in int idxZone = 0)
        {
            for (int j = 0; j < ctsList.Count; j++)
            {
                CoupledTimeSeries ws = ctsList[j];
                if (ws.idxPlotProperty() == PLOT_PROP_.WELL_FLUID_RATE)
                {
                    // The rate series gets the standard volume rate computed by the caller, not
                    // the mass rate.
                    if (bWell)
                        ws.LedaFlowValues.Add(vfr);
                    else ws.LedaFlowZoneValues[idxZone].Add(vfr);
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.WELL_SANDF_PRESSURE)
                {
                    if (bWell)
                        ws.LedaFlowValues.Add(bhp);
                    else ws.LedaFlowZoneValues[idxZone].Add(bhp);
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.WELL_SANDF_RTEMP)
                {
                    if (bWell)
                        ws.LedaFlowValues.Add(bht);
                    else ws.LedaFlowZoneValues[idxZone].Add(bht);
                }
                else if (ws.idxPlotProperty() == PLOT_PROP_.PERF_RES_PRESS) //// first layer
                {
                    if (bWell)
                        ws.LedaFlowValues.Add(pResPa);
                    else ws.LedaFlowZoneValues[idxZone].Add(pResPa);
                }
            }
        }
        /// <summary>
        /// Reads the LedaFlow results of step iTimeStep for each coupled well, stores them for
        /// plots and for marchSyvolia, then passes zone compositions to the matching Syvolia model.
        /// The whole call, not only the gRPC traffic, is timed into dblLFGrpcIO.
        /// </summary>
        private void fetchLedaFlowOutput(int iTimeStep, bool doFF)
        {
            Stopwatch sw = Stopwatch.StartNew();
            double timeDay = timeDaySinceCoupling(iTimeStep);
            double tS = timeDay * 24 * 3600;
            /// model
            result.LedaFlowTimesDay.Add(timeDay);
            // The flag is false for fast-forward steps, so plots can tell those values apart from
            // normal march results.
            result.LedaFlowValueFlags.Add(!doFF);

            BindingList<WellCoupling> pairs = _cfc.WellCouplings;
            /// Time*Comp
            foreach (LedaFlowModel lm in _cfc.LedaFlowModels)
            { // models
                // Only wells that have a coupling for this model are read.
                foreach (string wellName in lm.WellNames.Where(x => pairs.Any(y => y.LedaFlowUuid == lm.Uuid && y.LedaFlowWellName == x)))
                { // wells
                  /// first find the well/zone
                    int timeEntry = getLFWellMatchingTimeEntry(lm, wellName, in tS);
                    // The first coupling for the well supplies the fluid gravity and component
                    // mapping used below.
                    WellCoupling coupledWellBore = null;
                    foreach (WellCoupling wc in pairs)
                    {
                        if (wc.LedaFlowUuid == lm.Uuid && wc.LedaFlowWellName == wellName)
                        {
                            coupledWellBore = wc;
                            break;
                        }
                    }
                    // Takes the first control entry for the well; marchSyvolia reads the values
                    // stored into it.
                    WellControlData wellTimeSeries = wellControlDataList.Find(x => x.LedaFlowUuid == lm.Uuid && x.LedaFlowWellName == wellName);
                    int nLFZone = lm.gRPCClient.llstWellZones[wellName].Count;
                    /// well
                    List<CoupledTimeSeries> ctsList = _cfc.Result.FindCtsListForLFModel(lm.Uuid, wellName);
                    /// Inlize array
                    if (ctsList != null)
                    {
                        for (int v = 0; v < ctsList.Count; v++)
                        {
                            CoupledTimeSeries ct = ctsList[v];
                            // Zone lists are created on first use, one per LedaFlow zone.
                            if (ct.LedaFlowZoneValues.Count == 0)
                            {
                                for (int j = 1; j <= nLFZone; j++)
                                {
                                    ct.LedaFlowZoneValues.Add(new List<double>());
                                }
                            }
                        }
                    }
                    // Reads the well's rate, pressure and temperature from zone 1.
                    var wellProps = getLFWellProperties(lm, wellName, in tS);

                    double massRate = wellProps.massRate;
                    double BH_P = wellProps.bhp;
                    double BH_T = wellProps.bht;
                    double pRes = 0;
                    List<double> lstResPres = null, lstResTemp = null;
                    // timeEntry is passed by ref and may be changed by the call; the same variable
                    // is used for the composition read below.
                    if (lm.gRPCClient.runLFCase_getResPT(wellName, ref timeEntry, ref lstResPres, ref lstResTemp))
                    {
                        pRes = lstResPres[0];
                        pRes = CONSTS.singlePressureConversion(pRes, "pa",
                                                                    CONSTS.cfPUnit);
                    }
                    else
                    {
                        lfgRPCMsg(lm.shortUuid + " Failed to get ResPres for " + wellName, lm.gRPCClient.RunMessages());
                    }
                    // Default density, replaced below when the coupled well reports a positive
                    // gravity.
                    double fDensityKgM3 = 1.869;
                    if (coupledWellBore.syvoliaWellData.fluidGravity[2] > 0)
                        fDensityKgM3 = coupledWellBore.syvoliaWellData.fluidGravity[2] * 1.2232; // 1.869 kg/m3 corresponding to 0.0011688 API
                    // Turns kg/s into kg/day and then into a volume, and flips the sign so an
                    // injection rate becomes positive. For example, -0.5 kg/s gives 43200 / 1.869
                    // ≈ 23114.
                    double volumeFlowRate_Std = -1.0 * massRate * 24 * 3600 / fDensityKgM3;
                    // well

                    bool bWell = true;
                    int idxZone = 0;
                    storeLedaFlowResults(ctsList, in volumeFlowRate_Std, in BH_P, in BH_T, in pRes, in bWell, in idxZone);
                    // Stored at iTimeStep, the entry marchSyvolia reads in the same step.
                    wellTimeSeries.VolumeFlowRate[iTimeStep] = volumeFlowRate_Std;
                    wellTimeSeries.BHT[iTimeStep] = BH_T;
                    wellTimeSeries.BHP[iTimeStep] = BH_P / 100; // bar
                    publishMessage($"TimeStep: {iTimeStep} Well {wellName} STG: {volumeFlowRate_Std:0.0} (m3/day)  BHT: {BH_T:0.00} ({CONSTS.cfTUnit}) MFR: {massRate * 24 * 3600:0.0} (kg/day)",
                                        ControllerMessageTypes.Information,
                                        ControllerMessageOwner.LedaFlow);
                    // zones
                    if (Settings.PerLayerZone && !bForceWellIPR)
                    {
                        //// all
                        getLFWellAllZoneProperties(lm, wellName, in nLFZone);
                        // Zones are 1-based for the query and 0-based (idxZZ) for storage.
                        for (int j = 1; j <= nLFZone; j++)
                        {
                            int idxZZ = j - 1;
                            // Each zone is read with its own request, not taken from the combined
                            // call above.
                            var zoneProps = getLFWellZoneProperties(lm, wellName, j, in tS);

                            massRate = zoneProps.massRate;
                            BH_P = zoneProps.bhp;
                            BH_T = zoneProps.bht;
                            pRes = 0;
                            // Uses the reservoir pressure read above, which is only filled when
                            // the getResPT query succeeded; otherwise 0, as for the well.
                            if (lstResPres != null)
                            {
                                // Reservoir pressure of zone idxZZ from the list read above,
                                // converted from Pa.
                                pRes = lstResPres[idxZZ];
                                pRes = CONSTS.singlePressureConversion(pRes, "pa", CONSTS.cfPUnit);
                            }
                            // Same conversion as the well rate, with the well's density.
                            volumeFlowRate_Std = -1.0 * massRate * 24 * 3600 / fDensityKgM3;
                            bWell = false;
                            idxZone = idxZZ;
                            storeLedaFlowResults(ctsList, in volumeFlowRate_Std, in BH_P, in BH_T, in pRes, in bWell, in idxZone);
                            publishMessage($"TimeStep: {iTimeStep} Well/Zone{wellName}/{j} STG: {volumeFlowRate_Std:0.0} (m3/day)  BHT: {BH_T:0.00} ({CONSTS.cfTUnit}) MFR: {massRate * 24 * 3600:0.0} (kg/day)",
                                            ControllerMessageTypes.Information,
                                            ControllerMessageOwner.LedaFlow);
                        }
                    }
                   /// set component composition to gem
                   List<List<double>> lllstZoneResComps = lm.gRPCClient.runLFCase_getWellCompositions(wellName, timeEntry); // list-zone*(time*comp)
                    // Compositions go only to the model that holds this well's coupled Syvolia
                    // well, and only the first zone's list is used.
                    var gemModel = matchingGemModel(lm.Uuid, wellName);
                    if (gemModel != null && lllstZoneResComps != null)
                    {
                        // only first zone for the well
                        gemModel.setInjectionCompositions(coupledWellBore.pairLFName2GEMName, lllstZoneResComps[0]);
                    }
                }
            }
            // Stopped after all models, so the measured time covers every read and store in this
            // call.
            sw.Stop();
            dblLFGrpcIO += sw.ElapsedMilliseconds;
        }
        /// <summary>
        /// Sends each GEM model the latest LedaFlow rate, temperature and pressure of its coupled
        /// wells and marches it to the step time, counted from the model's own time zero.
        /// </summary>
        private void marchSyvolia(int iTimeStep, bool bLastStep = false)
        {
            // Uses the step's time in days since coupling start; the model's own offset is added
            // per model below.
            double timeDay = timeDaySinceCoupling(iTimeStep);
            BindingList<WellCoupling> pairs = _cfc.WellCouplings;
            foreach (SyvoliaModel cm in _cfc.SyvoliaModels)
            {
                SyvoliaWellOperateData cwod = new SyvoliaWellOperateData();
                // Only wells that appear in a coupling with this model's dat path are sent.
                foreach (string wellName in cm.WellNames.Where(x => pairs.Any(y => y.SyvoliaDatPath == cm.SyvoliaDatPath && y.SyvoliaWellName == x)))
                {
                    // Takes the first control entry for the well; its values for iTimeStep were
                    // stored by fetchLedaFlowOutput earlier in the same step.
                    WellControlData wz = wellControlDataList.Find(x => x.SyvoliaDatPath == cm.SyvoliaDatPath && x.SyvoliaWellName == wellName);

                    // Rate, temperature and pressure are keyed by well name in three parallel
                    // dictionaries.
                    cwod.RateDict.Add(wellName, wz.VolumeFlowRate[iTimeStep]);
                    cwod.TempDict.Add(wellName, wz.BHT[iTimeStep]);
                    cwod.BHPDict.Add(wellName, wz.BHP[iTimeStep]);
                }
                try
                {
                    // The target time is counted from the model's zero date. For example, a
                    // coupling start 10 days after DateTimeZero and a step time of 2 days give 12.
                    syvoliaAdapter.OBMarch(cm, cwod, timeDay + (cm.CouplingStartDateTime - cm.DateTimeZero).TotalDays, bLastStep);
                }
                catch (Exception e)
                {
                    // an exchange file that cannot be written ends the run after this step
                    publishMessage("Cannot write the outboard data of " + cm.ModelName + ": " + e.Message,
                                        ControllerMessageTypes.Error, ControllerMessageOwner.SYVOLIAModel);
                    // The other models are still marched in this step; the loop ends at its next
                    // StopFlag check.
                    StopFlag.StopFlag = true;
                }
                // Restarts the model's watch after the march, so its next interval runs until the
                // next outboard signal is seen.
                syvoliaRunning(cm);
            }
        }
        /// <summary>
        /// Returns the first LedaFlow model with the coupling's Uuid, or null when there is none.
        /// </summary>
        public LedaFlowModel getAssociatedLFModel(WellCoupling wc)
        {
            foreach (LedaFlowModel lm in _cfc.LedaFlowModels)
            {
                if (lm.Uuid == wc.LedaFlowUuid)
                    return lm;
            }
            return null;
        }

        /// <summary>
        /// Copies the messages while holding myLock, so the caller gets a snapshot that later
        /// appends from the run task do not change.
        /// </summary>
        public List<ControllerMessage> GetMessagesToShow()
        {
            lock (myLock)
            {
                List<ControllerMessage> msgList = new List<ControllerMessage>();
                // The span views the list's own storage, which is why the copy stays inside the
                // lock.
                Span<ControllerMessage> span = CollectionsMarshal.AsSpan(Messages);
                foreach (ControllerMessage msg in span)
                {
                    msgList.Add(msg);
                }
                return msgList;
            }
        }

        /// private
        private void clearMessages()
        {
            // Resets MessageChangeCount to 0 together with the list, so a view's stored count no
            // longer matches and it reloads.
            lock (myLock)
            {
                Messages.Clear();
                MessageChangeCount = 0;
            }
        }

        /// <summary>
        /// Appends one message and increments MessageChangeCount under myLock. Note the parameter
        /// order here, type before owner.
        /// </summary>
        private void publishMessage(string message,
                                        ControllerMessageTypes type = ControllerMessageTypes.Information,
                                        ControllerMessageOwner owner = ControllerMessageOwner.CForce)
        {
            lock (myLock)
            {
                Messages.Add(new ControllerMessage(owner, type, message));
                MessageChangeCount++;
            }
        }

        /// <summary>
        /// Appends the messages as one batch under a single lock. The counter grows by one per
        /// message, and an empty list changes nothing. This overload takes owner before type.
        /// </summary>
        private void publishMessage(List<string> messages, ControllerMessageOwner owner = ControllerMessageOwner.LedaFlow, ControllerMessageTypes type = ControllerMessageTypes.Information)
        {
            if (messages.Count > 0)
            {
                lock (myLock)
                {
                    foreach (string message in messages)
                    {
                        Messages.Add(new ControllerMessage(owner, type, message));
                        MessageChangeCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Formats the current local time as year-month-day hours:minutes:seconds with
        /// milliseconds.
        /// </summary>
        private string HDDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
