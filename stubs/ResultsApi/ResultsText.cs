// Stands in for the simulator's binary results file (SR3) as the native results library sees it:
// ResultsText holds one plain-text results file, read whole when it is opened. The format is
// defined at the top of ResultsFileWriter.cs, which writes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ResultsApiCS
{
    /// <summary>
    /// Loads a whole plain-text results file into memory: Read checks the marker line through
    /// ReadVersion, dispatches each remaining line that is not blank or '#' to Add by its first
    /// field, and turns any parse error other than a ResultsException into one that names the file
    /// and line. After parsing, each SPROP also becomes a Grid_Time_Property variable, and all
    /// variables are numbered by position. Block turns a block string into 1-based indices within
    /// the grid, Cell gives its zero-based index with i fastest, and Date and StepAt convert
    /// between step numbers and YYYYMMDD.fraction dates, with StepAt allowing one second of slack.
    /// </summary>
    internal sealed class ResultsText
    {
        internal static readonly string[] UnitNames = { "SI", "FIELD", "LAB", "OILFIELD" };

        internal sealed class Var { public int Index; public int Type; public string Name, Unit; public sbyte[] Dims; public string[] Components, Tracers; }
        internal sealed class Series { public int Type; public string Origin, Name, Component, Tracer; public double[] Values; }

        public string Path;
        public int Simulator, Units;
        public DateTime Start;
        public int[] Grid = new int[3];
        public double Dx, Dy, Dz, Top;
        public readonly List<double> Times = new List<double>();
        public readonly List<Var> Vars = new List<Var>();
        public readonly List<Series> AllSeries = new List<Series>();
        public readonly List<(string Name, int[][] Blocks)> Wells = new List<(string, int[][])>();
        public readonly List<Var> SProps = new List<Var>();
        public readonly Dictionary<(string, int), double[]> GridValues = new Dictionary<(string, int), double[]>();
        public readonly Dictionary<(string, string, string, int), double[]> Layers = new Dictionary<(string, string, string, int), double[]>();

        public static int ReadVersion(string path)
        {
            string first = File.Exists(path) ? File.ReadLines(path).FirstOrDefault() : null;
            if (first == null || !first.StartsWith("RESULTSTEXT\t")) { throw Fail($"Not a plain-text results file: {path}"); }
            return int.Parse(first.Substring(12), CultureInfo.InvariantCulture);
        }

        public static ResultsText Read(string path)
        {
            ReadVersion(path);
            var r = new ResultsText { Path = path };
            string[] lines = File.ReadAllLines(path);
            for (int n = 1; n < lines.Length; n++)
            {
                if (lines[n].Length == 0 || lines[n][0] == '#') { continue; }
                try { r.Add(lines[n].Split('\t')); }
                catch (Exception e) when (!(e is ResultsException)) { throw Fail($"{path} line {n + 1}: {e.Message}"); }
            }
            // Spatial properties are also the variables of Grid_Time_Property series at registered blocks.
            r.Vars.AddRange(r.SProps.Select(p => new Var { Type = (int)results_origin_type.Grid_Time_Property, Name = p.Name, Unit = p.Unit, Dims = p.Dims, Components = new string[0], Tracers = new string[0] }).ToList());
            for (int i = 0; i < r.Vars.Count; i++) { r.Vars[i].Index = i; }
            return r;
        }

        private void Add(string[] f)
        {
            switch (f[0])
            {
                case "SIMULATOR": Simulator = (int)Enum.Parse<results_simulatortype>(f[1]); break;
                case "UNITS": Units = Array.IndexOf(UnitNames, f[1]); if (Units < 0) { throw new FormatException("unknown unit system " + f[1]); } break;
                case "START": Start = DateTime.Parse(f[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                case "GRID":
                    Grid = new[] { int.Parse(f[1]), int.Parse(f[2]), int.Parse(f[3]) };
                    Dx = D(f[4]); Dy = D(f[5]); Dz = D(f[6]); Top = D(f[7]);
                    break;
                case "TIME": Times.Add(D(f[1])); break;
                case "VAR": Vars.Add(new Var { Type = Type(f[1]), Name = f[2], Unit = At(f, 3), Dims = Dims(At(f, 4)), Components = List(At(f, 5)), Tracers = List(At(f, 6)) }); break;
                case "SERIES": AllSeries.Add(new Series { Type = Type(f[1]), Origin = f[2], Name = f[3], Component = f[4], Tracer = f[5], Values = f.Skip(6).Select(D).ToArray() }); break;
                case "WELL": Wells.Add((f[1], f.Skip(2).Select(b => Block(b.Replace(',', ' ')) ?? throw new FormatException("bad block " + b)).ToArray())); break;
                case "SPROP": SProps.Add(new Var { Name = f[1], Unit = At(f, 2), Dims = Dims(At(f, 3)) }); break;
                case "GRIDVAL": GridValues[(f[1], int.Parse(f[2]))] = f.Skip(3).Select(D).ToArray(); break;
                case "LAYER": Layers[(f[1], f[2], f[3], int.Parse(f[4]))] = f.Skip(5).Select(D).ToArray(); break;
                default: throw new FormatException("unknown record " + f[0]);
            }
        }

        private static string At(string[] f, int i) { return i < f.Length ? f[i] : ""; }
        private static double D(string s) { return s == "nan" ? double.NaN : double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }
        private static int Type(string s) { return (int)Enum.Parse<results_origin_type>(s); }
        private static string[] List(string s) { return s.Length == 0 ? new string[0] : s.Split(','); }
        private static sbyte[] Dims(string s) { return List(s).Select(x => sbyte.Parse(x, CultureInfo.InvariantCulture)).ToArray(); }

        internal static ResultsException Fail(string message) { return new ResultsException(message, 3); }

        /// <summary>Block (i,j,k) of a UBA "i,j,k", "i j k" or "{i, j, k}" inside the grid, or null.</summary>
        public int[] Block(string uba)
        {
            string[] p = uba.Split(new[] { ',', ' ', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length != 3) { return null; }
            int[] b = new int[3];
            for (int a = 0; a < 3; a++)
            {
                if (!int.TryParse(p[a], out b[a]) || b[a] < 1 || (Grid[a] > 0 && b[a] > Grid[a])) { return null; }
            }
            return b;
        }

        public int Cell(int[] b) { return ((b[2] - 1) * Grid[1] + b[1] - 1) * Grid[0] + b[0] - 1; }

        public double[] Centre(int[] b) { return new[] { (b[0] - 0.5) * Dx, (b[1] - 0.5) * Dy, Top + (b[2] - 0.5) * Dz }; }

        /// <summary>The date of a 1-based step (0 = the start) as YYYYMMDD.fraction.</summary>
        public double Date(int step)
        {
            DateTime t = step == 0 ? Start : Start.AddDays(Times[step - 1]);
            return t.Year * 10000 + t.Month * 100 + t.Day + t.TimeOfDay.TotalDays;
        }

        /// <summary>The last step at or before a YYYYMMDD.fraction date.</summary>
        public int StepAt(double date)
        {
            int ymd = (int)Math.Floor(date);
            DateTime t = new DateTime(ymd / 10000, ymd / 100 % 100, ymd % 100).AddDays(date - ymd);
            int step = Times.FindLastIndex(x => Start.AddDays(x) <= t.AddSeconds(1)) + 1;
            if (step == 0) { throw Fail($"No time step at or before {date} in {Path}"); }
            return step;
        }
    }
}
