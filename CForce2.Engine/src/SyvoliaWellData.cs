using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace CForce2.Engine
{
    /// <summary>
    /// Status codes of the reservoir exchange. OKWithSig and NoSignal are only returned by
    /// SyvoliaModel.isOutboardSgnlReady; NotRunning and WaitingTimeOut are also written into the
    /// controller-to-simulator signal file; NullProcess means no simulator process exists.
    /// </summary>
    public enum GemOBStatus
    {
        OKWithSig = 0,
        NoSignal = 10,
        NotRunning = -200,
        WaitingTimeOut = -300,
        NullProcess = -400
    }

    /// <summary>
    /// One well's outboard data of the latest step. llstWProps[0] is the whole well and [j] is
    /// perforation j, each a record of 14 columns: 0 sandface temperature, 1 sandface pressure,
    /// 2 reservoir pressure, 3 reservoir temperature, 6 gas rate SC, 9 in-situ density, 13 reservoir
    /// temperature. Values are in the model's output units.
    /// </summary>
    public class SyvoliaWellData
    {
        public string wellName { get; set; }
        public double dbl_II { get; set; }
        public string strIIUnit { get; set; }
        public string strPUnit { get; set; }
        public string strTUnit { get; set; }
        /// <summary>Oil, water and gas gravity; the gas gravity is relative to air.</summary>
        public double[] fluidGravity { get; set; } = new double[3];
        public List<List<double>> llstWProps { get; set; } = new();
        [XmlIgnore] public List<double> lstWProps => llstWProps[0];
        /// <summary>IPR tables by id (0 the well, j perforation j); rows: BHP, gas rate SC, mass rate.</summary>
        internal SortedList<int, List<double[]>> iprTables = new();

        /// <summary>Standard-condition density in kg/m3: gas gravity times the density of air.</summary>
        public double getSCDensity() => fluidGravity[2] * 1.2232;

        /// <summary>In-situ density of the well record, in mass per gas volume units.</summary>
        public double getApparentDensity() => llstWProps[0][9];
    }

    /// <summary>
    /// The dataset keywords that both SyvoliaModel and the reservoir simulator read: INUNIT/OUTUNIT,
    /// COMPNAME with MW, DATE/TIME cards, WELL, PERF rows (MD TVD J pore-volume) and the OUTBOARD
    /// block (partner, the OB-FILES line, OB-IPR). "**" starts a
    /// comment, a leading '*' of a keyword is dropped, names are in single quotes. Also the signal
    /// files of the exchange: one line of two integers, written to a temporary name and renamed.
    /// </summary>
    public class SyvoliaDataset
    {
        public string[] Lines;
        public string InUnit = "", OutUnit = "";
        public List<string> Components = new();
        public List<double> MWs = new();
        public List<string> Wells = new();
        public Dictionary<string, List<double[]>> Perfs = new();
        public DateTime Zero, CouplingStart;
        public bool HasOutboard, WellIPR, LayerIPR;
        public string Partner = "";
        public int OutboardLine = -1, OBFilesLine = -1;

        /// <summary>Unit strings of TIME, TEMPERATURE, PRESSURE, LENGTH, MASS, WELL-GAS-VOLUME, WELL-RATE-TIME.</summary>
        public static string[] UnitsOf(string system) => system == "FIELD"
            ? new[] { "day", "F", "psi", "ft", "lb", "ft3", "day" }
            : new[] { "day", "C", "kPa", "m", "kg", "m3", "day" };

        public static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>Tokens of a line without its comment: quoted names as written, other words
        /// upper-cased without their leading '*'.</summary>
        public static List<string> Tokens(string line)
        {
            int c = line.IndexOf("**");
            if (c >= 0) line = line[..c];
            var list = new List<string>();
            for (int i = 0; i < line.Length;)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                int e;
                if (line[i] == '\'')
                {
                    e = line.IndexOf('\'', i + 1);
                    if (e < 0) e = line.Length;
                    list.Add(line[(i + 1)..e]);
                    i = e + 1;
                    continue;
                }
                for (e = i; e < line.Length && !char.IsWhiteSpace(line[e]); e++) { }
                list.Add(line[i..e].TrimStart('*').ToUpperInvariant());
                i = e;
            }
            return list;
        }

        public static SyvoliaDataset Read(string path)
        {
            var ds = new SyvoliaDataset { Lines = File.ReadAllLines(path) };
            bool zeroSet = false;
            DateTime current = default;
            for (int i = 0; i < ds.Lines.Length; i++)
            {
                var t = Tokens(ds.Lines[i]);
                if (t.Count == 0) continue;
                switch (t[0])
                {
                    case "INUNIT":
                    case "OUTUNIT":
                        for (int k = 0; k + 1 < t.Count; k++)
                        {
                            if (t[k] == "INUNIT") ds.InUnit = t[k + 1];
                            if (t[k] == "OUTUNIT") ds.OutUnit = t[k + 1];
                        }
                        break;
                    case "COMPNAME":
                        int mw = t.IndexOf("MW");
                        ds.Components.AddRange(t.Skip(1).Take((mw < 0 ? t.Count : mw) - 1));
                        if (mw > 0) ds.MWs.AddRange(t.Skip(mw + 1).Select(Num));
                        break;
                    case "MW":
                        ds.MWs.AddRange(t.Skip(1).Select(Num));
                        break;
                    case "DATE":
                    case "TIME":
                        if (t[0] == "DATE")
                            current = new DateTime((int)Num(t[1]), (int)Num(t[2]), (int)Num(t[3]));
                        else
                            current = ds.Zero.AddDays(Num(t[1]));
                        if (!zeroSet) { ds.Zero = current; zeroSet = true; }
                        if (!ds.HasOutboard) ds.CouplingStart = current;
                        break;
                    case "WELL":
                        if (!ds.Wells.Contains(t[1])) ds.Wells.Add(t[1]);
                        break;
                    case "PERF":
                        var rows = new List<double[]>();
                        while (i + 1 < ds.Lines.Length && Tokens(ds.Lines[i + 1]) is var r && r.Count > 0 &&
                               double.TryParse(r[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        {
                            rows.Add(r.Select(Num).ToArray());
                            i++;
                        }
                        ds.Perfs[t[1]] = rows;
                        break;
                    case "OUTBOARD":
                        ds.HasOutboard = true;
                        ds.OutboardLine = i;
                        ds.Partner = t.Count > 1 ? t[1] : "";
                        break;
                    case "OB-FILES":
                        ds.OBFilesLine = i;
                        break;
                    case "OB-IPR":
                        ds.WellIPR = t.Contains("WELL");
                        ds.LayerIPR = t.Contains("LAYER");
                        break;
                }
            }
            return ds;
        }

        public static void WriteSignal(string path, int a, int b)
        {
            // The rename is retried a few times: on some systems it fails while the reader has the
            // file open.
            for (int n = 0; ; n++)
            {
                try
                {
                    File.WriteAllText(path + ".tmp", $"{a} {b}");
                    File.Move(path + ".tmp", path, true);
                    return;
                }
                catch (IOException) when (n < 50)
                {
                    Thread.Sleep(2);
                }
            }
        }

        /// <summary>False when the file is missing, in use or not two integers.</summary>
        public static bool ReadSignal(string path, out int a, out int b)
        {
            a = b = 0;
            try
            {
                var s = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                return s.Length == 2 && int.TryParse(s[0], out a) && int.TryParse(s[1], out b);
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
