// Stand-in for the simulator's binary results file (SR3): ResultsFileWriter writes the plain-text
// results file that the managed ResultsAPIPINVOKE replacement (stubs/ResultsApi) reads. It uses
// nothing but the base library, so a console program can compile-link this file alone.
//
// FORMAT (one record per line, fields separated by one TAB, numbers in invariant culture;
// blank lines and lines starting with '#' are ignored; the file is written whole, to a
// temporary name that is then renamed over the target):
//   RESULTSTEXT  1                       first line: format marker and version
//   SIMULATOR    GEM                     UNKNOWN | IMEX | GEM | STARS | EXCEL
//   UNITS        FIELD                   SI | FIELD | LAB | OILFIELD: the unit system of every value
//   START        2025-01-01T00:00:00     simulation start date (ISO 8601)
//   GRID         ni nj nk dx dy dz top   block counts, uniform block sizes, depth of the grid top
//   TIME         offsetDays              one line per time step, increasing; step n = the n-th TIME line (1-based)
//   VAR          originType name unit dims components tracers
//                originType: a results_origin_type name; well, group and field series (FIELD is an origin
//                name) are Foundation_Property, per-well-block flow properties Well_Operation_Property.
//                dims, components, tracers: comma lists (may be empty). A name holding a component or
//                tracer is written as a template, e.g. "Mole Fraction($C)" or "Conc[$T]".
//   SERIES       originType origin name component tracer v1 .. vn   one value per step; "nan" = no value at that step
//   WELL         name i,j,k i,j,k ..     the well path: its blocks from the top down; handle = 1-based order
//   SPROP        name unit dims          a spatial (grid) property; handle = 1-based order
//   GRIDVAL      name step v1 .. vN      its values at a step, N = ni*nj*nk, i fastest, then j, then k
//   LAYER        well name component step v1 .. vn   a flow property (a Well_Operation_Property VAR) per well
//                                        block at a step, in the order of the WELL line
// Block sizes give the geometry: block (i,j,k) has its centre at ((i-.5)dx, (j-.5)dy, top+(k-.5)dz).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ResultsApiCS
{
    public sealed class ResultsFileWriter
    {
        private readonly List<string> head = new List<string>();
        private readonly List<double> times = new List<double>();
        private readonly List<string> vars = new List<string>();
        private readonly List<string> varKeys = new List<string>();
        private readonly Dictionary<string, List<double>> series = new Dictionary<string, List<double>>();
        private readonly List<string> shapes = new List<string>();
        private readonly List<string> values = new List<string>();

        /// <summary>simulator: UNKNOWN|IMEX|GEM|STARS|EXCEL; units: SI|FIELD|LAB|OILFIELD.</summary>
        public ResultsFileWriter(string simulator, string units, DateTime start, int ni, int nj, int nk,
            double dx, double dy, double dz, double top)
        {
            head.Add(Line("RESULTSTEXT", "1"));
            head.Add(Line("SIMULATOR", simulator));
            head.Add(Line("UNITS", units));
            head.Add(Line("START", start.ToString("s", CultureInfo.InvariantCulture)));
            head.Add(Line("GRID", ni, nj, nk, dx, dy, dz, top));
        }

        /// <summary>Adds a time step (days since the start); returns its 1-based step number.</summary>
        public int AddTime(double offsetDays)
        {
            times.Add(offsetDays);
            return times.Count;
        }

        /// <summary>Declares (or re-declares) a variable of an origin type.</summary>
        public void Variable(string originType, string name, string unit, int[] dims = null, string[] components = null)
        {
            string line = Line("VAR", originType, name, unit, Join(dims), Join(components), "");
            int at = varKeys.IndexOf(originType + "\t" + name);
            if (at >= 0) { vars[at] = line; return; }
            varKeys.Add(originType + "\t" + name);
            vars.Add(line);
        }

        /// <summary>Sets a series value at the last step added; declares the variable if needed.</summary>
        public void Set(string originType, string origin, string name, double value, string component = "")
        {
            if (!varKeys.Contains(originType + "\t" + name)) { Variable(originType, name, ""); }
            string key = Line("SERIES", originType, origin, name, component, "");
            if (!series.TryGetValue(key, out List<double> list)) { series[key] = list = new List<double>(); }
            int index = times.Count - 1;
            while (list.Count <= index) { list.Add(double.NaN); }
            list[index] = value;
        }

        /// <summary>Adds a well path: its blocks (i, j, k) from the top down.</summary>
        public void Well(string name, params (int i, int j, int k)[] blocks)
        {
            shapes.Add(Line(new object[] { "WELL", name }.Concat(blocks.Select(b => (object)(b.i + "," + b.j + "," + b.k))).ToArray()));
        }

        public void SpatialProperty(string name, string unit, int[] dims = null)
        {
            shapes.Add(Line("SPROP", name, unit, Join(dims)));
        }

        /// <summary>Values of a spatial property on every block at a step (i fastest, then j, then k).</summary>
        public void GridValues(string name, int step, double[] blockValues)
        {
            values.Add(Line(new object[] { "GRIDVAL", name, step }.Concat(blockValues.Cast<object>()).ToArray()));
        }

        /// <summary>Writes the whole file to a temporary name, then renames it over the target.</summary>
        public void Save(string path)
        {
            var lines = new List<string>(head);
            lines.AddRange(times.Select(t => Line("TIME", t)));
            lines.AddRange(vars);
            foreach (var s in series)
            {
                var vals = s.Value.Concat(Enumerable.Repeat(double.NaN, Math.Max(0, times.Count - s.Value.Count))).Cast<object>();
                lines.Add(Line(new object[] { s.Key }.Concat(vals).ToArray()));
            }
            lines.AddRange(shapes);
            lines.AddRange(values);
            string temp = path + ".tmp";
            File.WriteAllLines(temp, lines);
            File.Move(temp, path, true);
        }

        private static string Join<T>(IEnumerable<T> items) { return items == null ? "" : string.Join(",", items); }

        private static string Line(params object[] fields)
        {
            return string.Join("\t", fields.Select(f => f is double d ? (double.IsNaN(d) ? "nan" : d.ToString("R", CultureInfo.InvariantCulture))
                : Convert.ToString(f, CultureInfo.InvariantCulture)));
        }
    }
}
