using ReactiveUI.Fody.Helpers;
using SYVOLIA.CmostPlus.Basics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CForce2.Engine
{
    /// <summary>
    /// A coupling case: the reservoir and wellbore models, their well couplings, the controller
    /// with its settings, both adapters and the run results. It is saved as XML (.cfc). While this
    /// process holds the lock file beside it (.lck), the case may be saved and run; otherwise it is
    /// read-only.
    /// </summary>
    public class CForceCase : CForceRoot
    {
        [XmlIgnore][Reactive] public string CfcPath { get; private set; }
        [XmlIgnore][Reactive] public bool OwnsLock { get; private set; }
        [XmlIgnore][Reactive] public int WellCoupleCount { get; private set; }

        public string CfcDirectory => Path.GetDirectoryName(CfcPath);

        [XmlIgnore]
        public CForceController Controller { get; } = new CForceController
        {
            Settings = new ControllerSettings { lstTSEntry = new ObservableCollection<TSEntry>() },
            Messages = new List<ControllerMessage>(),
            Status = ControllerStatus.Stopped
        };

        /// <summary>
        /// The controller settings, saved with the case.
        /// </summary>
        public ControllerSettings Settings
        {
            get => Controller.Settings;
            set => Controller.Settings = value;
        }

        public SyvoliaAdapter SyvoliaAdapter { get; set; } = new SyvoliaAdapter();
        public LedaFlowAdapter LedaFlowAdapter { get; set; } = new LedaFlowAdapter();
        public BindingList<SyvoliaModel> SyvoliaModels { get; } = new BindingList<SyvoliaModel>();
        public BindingList<LedaFlowModel> LedaFlowModels { get; } = new BindingList<LedaFlowModel>();
        public BindingList<WellCoupling> WellCouplings { get; } = new BindingList<WellCoupling>();
        public CForceResult Result { get; set; } = new CForceResult();

        public CForceCase()
        {
            WellCouplings.ListChanged += (s, e) => WellCoupleCount = WellCouplings.Count;
        }

        /// <summary>
        /// Loads a case and takes its lock; the case is read-only when the lock cannot be had.
        /// </summary>
        public static CForceCase CreateFromFile(string path)
        {
            CForceCase cfc = XmlFileHelper.ReadObjectFromFile<CForceCase>(path);
            if (cfc == null)
                return null;
            // what the datasets say is read again, as when they were added
            foreach (SyvoliaModel m in cfc.SyvoliaModels)
            {
                if (File.Exists(m.SyvoliaDatPath))
                    m.getModelDataFromDataset();
                m.setPureCO2Injection();
            }
            // the series are saved with a copy of their coupling
            foreach (CoupledTimeSeries cts in cfc.Result.CtsList)
                cts.WellCouple = cfc.WellCouplings.FirstOrDefault(wc => sameWells(wc, cts.WellCouple)) ?? cts.WellCouple;
            cfc.CfcPath = path;
            cfc.takeFileLock();
            return cfc;
        }

        private static bool sameWells(WellCouplingBase a, WellCouplingBase b)
        {
            return a.LedaFlowCaseName == b.LedaFlowCaseName && a.LedaFlowUuid == b.LedaFlowUuid && a.LedaFlowWellName == b.LedaFlowWellName
                && a.SyvoliaDatPath == b.SyvoliaDatPath && a.SyvoliaWellName == b.SyvoliaWellName;
        }

        public void Save()
        {
            Save(CfcPath);
        }

        /// <summary>
        /// Writes the case to path; saved to a new path, the case moves its lock there. A failed write changes nothing.
        /// </summary>
        public void Save(string path)
        {
            if (!XmlFileHelper.WriteObjectToFile(this, path, "Cannot save the case."))
                return;
            if (path != CfcPath || !OwnsLock)
            {
                ReleaseFileLock();
                CfcPath = path;
                takeFileLock();
            }
        }

        private FileStream lockStream;

        private void takeFileLock()
        {
            try
            {
                // held open while owned, so another instance can tell a live lock from one left behind
                lockStream = new FileStream(Path.ChangeExtension(CfcPath, ".lck"), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                OwnsLock = true;
            }
            catch (Exception)
            {
                OwnsLock = false;
            }
        }

        /// <summary>
        /// Deletes the lock file this case holds.
        /// </summary>
        public void ReleaseFileLock()
        {
            if (!OwnsLock)
                return;
            lockStream.Dispose();
            File.Delete(Path.ChangeExtension(CfcPath, ".lck"));
            OwnsLock = false;
        }

        /// <summary>
        /// One summary per model: reservoir models by dataset path, wellbore cases by uuid.
        /// </summary>
        public void InitializeModelSummary()
        {
            Result.RunSummaryList = SyvoliaModels.Select(m => new ModelRunSummary { ModelId = m.SyvoliaDatPath, ModelName = m.ModelName, ModelType = "GEM" })
                .Concat(LedaFlowModels.Select(m => new ModelRunSummary { ModelId = m.Uuid, ModelName = m.CaseName, ModelType = "LedaFlow" }))
                .ToList();
        }

        /// <summary>
        /// New, empty series for every plotted property of every coupling, and empty step times.
        /// </summary>
        public void InitializeCtsList()
        {
            Result.CtsList = WellCouplings.SelectMany(wc => CoupledTimeSeries.strSyvoliaNames.Select(n => new CoupledTimeSeries(wc, n))).ToList();
            Result.SyvoliaTimesDay.Clear();
            Result.LedaFlowTimesDay.Clear();
            Result.LedaFlowValueFlags.Clear();
        }

        /// <summary>
        /// Couples every reservoir well with the wellbore well of the same name, where neither is
        /// coupled yet.
        /// </summary>
        public void AutoCoupleWellsByName()
        {
            foreach (SyvoliaModel sm in SyvoliaModels)
                foreach (string well in sm.WellNames)
                    foreach (LedaFlowModel lm in LedaFlowModels.Where(m => m.WellNames.Contains(well)))
                    {
                        if (WellCouplings.Any(wc => (wc.SyvoliaDatPath == sm.SyvoliaDatPath && wc.SyvoliaWellName == well)
                                                  || (wc.LedaFlowUuid == lm.Uuid && wc.LedaFlowWellName == well)))
                            continue;
                        WellCouplings.Add(new WellCoupling
                        {
                            LedaFlowCaseName = lm.CaseName,
                            LedaFlowUuid = lm.Uuid,
                            LedaFlowWellName = well,
                            SyvoliaDatPath = sm.SyvoliaDatPath,
                            SyvoliaWellName = well,
                            AutoCoupled = true
                        });
                    }
        }

        public void RemoveCoupleBySyvoliaModel(SyvoliaModel m)
        {
            foreach (WellCoupling wc in WellCouplings.Where(wc => wc.SyvoliaDatPath == m.SyvoliaDatPath).ToList())
                WellCouplings.Remove(wc);
        }

        public void RemoveCoupleByLdfModel(LedaFlowModel m)
        {
            foreach (WellCoupling wc in WellCouplings.Where(wc => wc.LedaFlowUuid == m.Uuid).ToList())
                WellCouplings.Remove(wc);
        }

        /// <summary>
        /// The couplings were replaced: the plotted series follow them.
        /// </summary>
        public void WellPairsChanged()
        {
            InitializeCtsList();
        }

        /// <summary>
        /// Opens the reservoir results of the last run in the results viewer installed under
        /// SYVOLIA_HOME.
        /// </summary>
        public bool startSYVOLIAResultGraph(out string errMsg)
        {
            errMsg = "";
            string[] exes = SyvoliaAdapter.getInstalledSYVOLIAExes("results*.exe");
            // each model runs in <case folder>/<model name>.run (SyvoliaModel.GetReadyForCforceRun)
            List<string> files = CfcPath == null ? new List<string>() : SyvoliaModels
                .Select(m => Path.Combine(CfcDirectory, m.ModelName + ".run", m.ModelName + ".sr3")).Where(File.Exists).ToList();
            if (exes == null || exes.Length == 0)
                errMsg = "No SYVOLIA results viewer found under " + SyvoliaAdapter.ENVVAR_SYVOLIA_HOME + ".";
            else if (files.Count == 0)
                errMsg = "No SYVOLIA results yet: run the case first.";
            else
                startProcess(exes[^1], string.Join(" ", files.Select(f => f.CmostAddDoubleQuotationMarks())), false);
            return errMsg.Length == 0;
        }

        /// <summary>
        /// Starts the wellbore simulator's GUI, installed beside its server program, on the case store.
        /// </summary>
        public bool tryRunLedaFlowGUI()
        {
            string gui = Path.Combine(Path.GetDirectoryName(LedaFlowAdapter.ServerExePath) ?? "", LedaFlowAdapter.GuiProgramName);
            if (!File.Exists(gui))
                return false;
            startProcess(gui, LedaFlowAdapter.CaseStoreDir.CmostAddDoubleQuotationMarks(), false);
            return true;
        }

        /// <summary>
        /// Starts a program; with waitForExit, returns once it has ended.
        /// </summary>
        public static Process startProcess(string exePath, string args, bool waitForExit)
        {
            Process p = Process.Start(new ProcessStartInfo(exePath, args) { UseShellExecute = false });
            if (waitForExit)
                p?.WaitForExit();
            return p;
        }
    }
}
