using CForce2.Engine.Controller;
using cmostx.connections.shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace CForce2.Engine
{
    /// <summary>
    /// One reservoir dataset of the case and its simulator run. A run works in the folder
    /// "&lt;case folder&gt;/&lt;ModelName&gt;.run/": the working dataset, the controller-to-simulator file
    /// (CforceLFData) and its signal file, and the simulator's outboard file and its signal file.
    /// </summary>
    public class SyvoliaModel : CForceRoot
    {
        private List<double> componentMWs = new();
        private SyvoliaDataset dataset;
        private string workDir;
        private Process gemProcess;
        private ManualResetEventSlim released;
        private readonly Dictionary<string, SyvoliaWellData> wellData = new();

        public string SyvoliaDatPath { get; set; }
        public Simulator Simulator { get; set; }
        public DateTime DateTimeZero { get; set; }
        public DateTime CouplingStartDateTime { get; set; }
        public string ModelName => Path.GetFileNameWithoutExtension(SyvoliaDatPath);
        public List<string> WellNames { get; set; } = new();
        public List<string> ComponentNames { get; set; } = new();

        /// <summary>Unit strings: [0] input units, [1] output units (those of the outboard data).</summary>
        public string[] TimeUnits_GEM { get; set; } = { "day", "day" };
        public string[] TemperatureUnits_GEM { get; set; } = { "C", "C" };
        public string[] PressureUnits_GEM { get; set; } = { "kPa", "kPa" };
        public string[] LengthUnits_GEM { get; set; } = { "m", "m" };
        public string[] MassUnits_GEM { get; set; } = { "kg", "kg" };
        public string[] Well_Gas_VolumeUnits_GEM { get; set; } = { "m3", "m3" };
        public string[] Well_Rate_TimeUnits_GEM { get; set; } = { "day", "day" };

        /// <summary>Perforation measured depths per well, surface-downward, in LengthUnits_GEM[1].</summary>
        [XmlIgnore] public Dictionary<string, List<double>> llstWellPerfMDs { get; set; } = new();

        [XmlIgnore] public string InjGasCompositionsDisplay { get; private set; } = "";
        [XmlIgnore] public string CforceDatFullPath { get; private set; }
        [XmlIgnore] public string CforceLFData { get; private set; }
        [XmlIgnore] public int CforceOBSignalInt1 { get; set; }
        [XmlIgnore] public int CforceOBSignalInt2 { get; set; }
        [XmlIgnore] public bool doneOutboardData { get; set; }
        [XmlIgnore] public bool bSimFailedOrEnded { get; set; }
        public Stopwatch watch { get; } = new();
        [XmlIgnore] public Task myTaskHandle { get; private set; }

        /// <summary>The dataset as last read; read on first use after the case is opened.</summary>
        private SyvoliaDataset ds => dataset ??= File.Exists(SyvoliaDatPath) ? SyvoliaDataset.Read(SyvoliaDatPath) : new SyvoliaDataset();
        private string obFile => Path.Combine(workDir, ModelName + ".gem2lf");
        private string obSignal => obFile + ".signal";
        private string lfSignal => CforceLFData + ".signal";

        /// <summary>
        /// Reads wells, components with their molecular weights, the unit system, perforations,
        /// the dates (the first is time zero, the last before *OUTBOARD the coupling start) and the
        /// OUTBOARD settings.
        /// </summary>
        public void getModelDataFromDataset()
        {
            var d = dataset = SyvoliaDataset.Read(SyvoliaDatPath);
            WellNames = d.Wells;
            ComponentNames = d.Components;
            componentMWs = d.MWs;
            string[] i = SyvoliaDataset.UnitsOf(d.InUnit), o = SyvoliaDataset.UnitsOf(d.OutUnit);
            TimeUnits_GEM = new[] { i[0], o[0] };
            TemperatureUnits_GEM = new[] { i[1], o[1] };
            PressureUnits_GEM = new[] { i[2], o[2] };
            LengthUnits_GEM = new[] { i[3], o[3] };
            MassUnits_GEM = new[] { i[4], o[4] };
            Well_Gas_VolumeUnits_GEM = new[] { i[5], o[5] };
            Well_Rate_TimeUnits_GEM = new[] { i[6], o[6] };
            llstWellPerfMDs = d.Perfs.ToDictionary(x => x.Key, x => x.Value.Select(r => r[0]).ToList());
            if (d.Zero != default)
            {
                DateTimeZero = d.Zero;
                CouplingStartDateTime = d.CouplingStart;
            }
        }

        /// <summary>Injects CO2 only: 1 for the CO2 component, 0 for the others.</summary>
        public void setPureCO2Injection()
        {
            setComps(ComponentNames.Select(x => x.ToUpper() == "CO2" ? 1.0 : 0.0).ToList());
        }

        /// <summary>
        /// Maps the LedaFlow composition through the LedaFlow-to-GEM index map (a negative or
        /// absent entry is unmapped) into GEM component order, normalised to a sum of 1.
        /// </summary>
        public void setInjectionCompositions(SortedList<int, int> lf2gem, List<double> lfComps)
        {
            var y = new double[ComponentNames.Count];
            foreach (var p in lf2gem)
                if (p.Value >= 0)
                    y[p.Value] += lfComps[p.Key];
            double sum = y.Sum();
            if (sum > 0)
                setComps(y.Select(x => x / sum).ToList());
        }

        private void setComps(List<double> y)
        {
            InjGasCompositionsDisplay = string.Join("  ", y.Select(x => x.ToString("G8", CultureInfo.InvariantCulture)));
        }

        /// <summary>The dataset has an OUTBOARD block with LedaFlow and the same input and output units.</summary>
        public bool isValid() => ds.HasOutboard && ds.Partner.Equals("LedaFlow", StringComparison.OrdinalIgnoreCase) && ds.InUnit == ds.OutUnit;

        public bool obWellIPR() => ds.WellIPR;

        public bool obLayerIPR() => ds.LayerIPR;

        public bool hasSyvoliaWell(string well) => WellNames.Contains(well);

        public int getSyvoliaPERFs(string well) => llstWellPerfMDs.TryGetValue(well, out var mds) ? mds.Count : 0;

        /// <summary>Number of per-perforation IPR tables in the latest outboard data.</summary>
        public int getSyvoliaPerfIPRTableNum(string well) =>
            wellData.TryGetValue(well, out var wd) ? wd.iprTables.Keys.Count(x => x > 0) : 0;

        /// <summary>
        /// The perforation of a LedaFlow zone index, counted from the far end as the controller maps
        /// zones to layers: with 3 perforations zone 0 is perforation 3. A single perforation is the
        /// whole well (0).
        /// </summary>
        public int zoneIndexToPerfID(int iZone, string well)
        {
            int n = getSyvoliaPERFs(well);
            return n <= 1 ? 0 : n - iZone;
        }

        /// <summary>
        /// The IPR table of the well (perfId 0) or of perforation perfId from the latest outboard
        /// data: BHP in bar and rates in kg/s (bMass) or standard m3/s, from zero rate at reservoir
        /// pressure upward.
        /// </summary>
        public bool getSyvoliaIPRTable(string well, ref List<double> rates, ref List<double> bhps, int perfId, bool bMass)
        {
            if (!wellData.TryGetValue(well, out var wd) || !wd.iprTables.TryGetValue(perfId, out var table))
                return false;
            string pUnit = PressureUnits_GEM[1], tUnit = Well_Rate_TimeUnits_GEM[1];
            bhps = table.Select(r => CONSTS.singlePressureConversion(r[0], pUnit, "bar")).ToList();
            rates = table.Select(r => bMass
                ? CONSTS.multiUnitConversion(r[2], MassUnits_GEM[1] + "/" + tUnit, "kg/s")
                : CONSTS.vRateConversion(r[1], Well_Gas_VolumeUnits_GEM[1], tUnit, "m3", "s")).ToList();
            return true;
        }

        /// <summary>The table of perforation perfId with its BHPs in kPa.</summary>
        public bool getSyvoliaPerfIPRTable(string well, ref List<double> bhps, ref List<double> rates, int perfId, bool bMass)
        {
            if (!getSyvoliaIPRTable(well, ref rates, ref bhps, perfId, bMass))
                return false;
            bhps = bhps.Select(x => x * 100).ToList();
            return true;
        }

        /// <summary>
        /// Creates the working folder with the working dataset (its OB-FILES naming the exchange
        /// files there), removes the exchange files of an earlier run and resets the counters.
        /// </summary>
        public bool GetReadyForCforceRun(string cfcDirectory)
        {
            try
            {
                getModelDataFromDataset();
                workDir = Path.Combine(cfcDirectory, ModelName + ".run");
                Directory.CreateDirectory(workDir);
                CforceDatFullPath = Path.Combine(workDir, ModelName + ".dat");
                CforceLFData = Path.Combine(workDir, ModelName + ".lf2gem");
                var lines = ds.Lines.ToList();
                string files = $"   *OB-FILES '{Path.GetFileName(obFile)}' '{Path.GetFileName(CforceLFData)}'";
                if (ds.OBFilesLine >= 0)
                    lines[ds.OBFilesLine] = files;
                else
                    lines.Insert(ds.OutboardLine + 1, files);
                File.WriteAllLines(CforceDatFullPath, lines);
                foreach (string f in new[] { obFile, obSignal, CforceLFData, lfSignal })
                    File.Delete(f);
                wellData.Clear();
                setPureCO2Injection();
                CforceOBSignalInt1 = CforceOBSignalInt2 = 0;
                doneOutboardData = bSimFailedOrEnded = false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the simulator on a task that lasts until releaseTask, so the final outboard data
        /// can still be waited for after the process has ended.
        /// </summary>
        public void StartGEMThread(string exePath, string args)
        {
            gemProcess = null;
            released = new ManualResetEventSlim();
            var psi = new ProcessStartInfo(exePath, args) { UseShellExecute = false, WorkingDirectory = workDir };
            var rel = released;
            myTaskHandle = Task.Run(() =>
            {
                gemProcess = Process.Start(psi);
                gemProcess.WaitForExit();
                rel.Wait();
            });
        }

        public static bool validHandler(Task t) => t != null && !t.IsCompleted;

        /// <summary>
        /// Reads the simulator's signal first: a signal newer than the last accepted one is
        /// OKWithSig. Otherwise NotRunning when the process has ended, NullProcess when there is
        /// none, else NoSignal.
        /// </summary>
        public GemOBStatus isOutboardSgnlReady(out int sig1, out int sig2)
        {
            if (workDir != null && SyvoliaDataset.ReadSignal(obSignal, out sig1, out sig2) && sig1 > CforceOBSignalInt1)
                return GemOBStatus.OKWithSig;
            sig1 = sig2 = 0;
            if (myTaskHandle == null || (gemProcess == null && myTaskHandle.IsFaulted))
                return GemOBStatus.NullProcess;
            if (gemProcess != null && gemProcess.HasExited)
                return GemOBStatus.NotRunning;
            return GemOBStatus.NoSignal;
        }

        private List<List<string>> readOBFile()
        {
            try
            {
                return File.ReadAllLines(obFile).Select(SyvoliaDataset.Tokens).Where(x => x.Count > 0).ToList();
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>Reads the output units and the components of the outboard data.</summary>
        public bool readUnitCompMW()
        {
            var lines = readOBFile();
            if (lines == null || !lines.Any(x => x[0] == "END-OBDATA"))
                return false;
            var units = new Dictionary<string, string[]>();
            int compsLine = lines.FindIndex(x => x[0] == "COMPONENTS");
            foreach (var t in lines.Where(x => x.Count == 3))
                units[t[0]] = new[] { t[1], t[2] };
            try
            {
                TimeUnits_GEM = units["TIME"];
                TemperatureUnits_GEM = units["TEMPERATURE"];
                PressureUnits_GEM = units["PRESSURE"];
                LengthUnits_GEM = units["LENGTH"];
                MassUnits_GEM = units["MASS"];
                Well_Gas_VolumeUnits_GEM = units["WELL-GAS-VOLUME"];
                Well_Rate_TimeUnits_GEM = units["WELL-RATE-TIME"];
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            if (compsLine < 0)
                return false;
            var compLines = lines.Skip(compsLine + 1).Take((int)SyvoliaDataset.Num(lines[compsLine][1])).ToList();
            if (ComponentNames.Count > 0 && !compLines.Select(x => x[0]).SequenceEqual(ComponentNames))
                return false;
            ComponentNames = compLines.Select(x => x[0]).ToList();
            componentMWs = compLines.Select(x => SyvoliaDataset.Num(x[1])).ToList();
            return true;
        }

        /// <summary>
        /// Reads each well's records, gravities, injectivity and IPR tables, and hands the data of
        /// each coupled well of this model to its coupling. False if one is missing.
        /// </summary>
        public bool readOutboardData(List<WellCoupling> coupledWells)
        {
            var lines = readOBFile();
            if (lines == null)
                return false;
            var read = new Dictionary<string, SyvoliaWellData>();
            SyvoliaWellData wd = null;
            for (int i = 0; i < lines.Count; i++)
            {
                var t = lines[i];
                switch (t[0])
                {
                    case "WELL":
                        wd = read[t[1]] = new SyvoliaWellData
                        { wellName = t[1], strPUnit = PressureUnits_GEM[1], strTUnit = TemperatureUnits_GEM[1] };
                        break;
                    case "II":
                        wd.dbl_II = SyvoliaDataset.Num(t[1]);
                        wd.strIIUnit = t[2];
                        break;
                    case "GRAVITY":
                        wd.fluidGravity = t.Skip(1).Select(SyvoliaDataset.Num).ToArray();
                        break;
                    case "PROPS":
                        wd.llstWProps.Add(t.Skip(2).Select(SyvoliaDataset.Num).ToList());
                        break;
                    case "IPR":
                        int rows = (int)SyvoliaDataset.Num(t[2]);
                        wd.iprTables[(int)SyvoliaDataset.Num(t[1])] = lines.Skip(i + 1).Take(rows).Select(r => r.Select(SyvoliaDataset.Num).ToArray()).ToList();
                        i += rows;
                        break;
                }
            }
            var mine = coupledWells.Where(x => x.SyvoliaDatPath == SyvoliaDatPath && hasSyvoliaWell(x.SyvoliaWellName)).ToList();
            if (mine.Any(x => !read.ContainsKey(x.SyvoliaWellName)))
                return false;
            foreach (var w in read)
                wellData[w.Key] = w.Value;
            foreach (var wc in mine)
                wc.syvoliaWellData = read[wc.SyvoliaWellName];
            return true;
        }

        /// <summary>Signals the simulator: the step just answered and the code (1 step, 9 last
        /// step, or a GemOBStatus stop code).</summary>
        public void CreateLFSignalFile(int code)
        {
            SyvoliaDataset.WriteSignal(lfSignal, CforceOBSignalInt1, code);
        }

        public void removeLedaFlowSgnlData()
        {
            File.Delete(CforceLFData);
            File.Delete(lfSignal);
        }

        /// <summary>Ends the simulator if it has not ended within a few seconds, and ends its task.</summary>
        public void releaseTask()
        {
            if (gemProcess != null && !gemProcess.WaitForExit(3000))
                gemProcess.Kill(true);
            released?.Set();
        }
    }
}
