// Stand-in for the wellbore simulator's case handling and flow model (part of the WellboreSimulator
// stand-in). Case store: <store>/cases.json lists [{uuid, name, version}]; <store>/<uuid>/case.json
// holds the case (classes below). Physics: a gas column from the wellhead pressure down to each zone
// meets the zone's injection IPR table; the well rate is where the injected total equals the
// rate down the tubing.
using System.Text.Json;

namespace WellboreSimulator
{
    public class Component { public string Name { get; set; } public double Mw { get; set; } }
    public class IprRef { public string Name { get; set; } = "NONE"; public int Ptype { get; set; } }
    public class IprTable { public double[] Rates { get; set; } public double[] Pressures { get; set; } }
    public class ZoneDef
    {
        public double[] Bct_m { get; set; }
        public double Tvd_m { get; set; }
        public double PayLen_m { get; set; }
        public IprRef InjIpr { get; set; } = new();
        public IprRef ProIpr { get; set; } = new();
        public double ResP_Pa { get; set; }
        public double ResT_K { get; set; }
    }
    public class Wellhead { public double P_Pa { get; set; } public double T_K { get; set; } }
    public class Geotherm { public double Tsurf_K { get; set; } public double Grad_K_per_m { get; set; } }
    public class Composition { public double[] Times_s { get; set; } public double[][] Fractions { get; set; } }
    public class WellDef
    {
        public string Name { get; set; }
        public double TubingId_m { get; set; }
        public double Fanning_f { get; set; }
        public Wellhead Wellhead { get; set; }
        public Geotherm Geotherm { get; set; }
        public List<ZoneDef> Zones { get; set; }
        public Composition Composition { get; set; }
    }
    public class CaseDef
    {
        public List<Component> Components { get; set; }
        public double Z { get; set; } = 1;
        public List<string> TrendLoggers { get; set; } = new();
        public double[] Sampling { get; set; } = { 1, 60, 3600 };
        public Dictionary<string, IprTable> IprTables { get; set; } = new();
        public List<WellDef> Wells { get; set; }
    }

    /// <summary>
    /// What the calls change; copied whole for snapshots and rebuilt by a purge.
    /// </summary>
    public class CaseInputs
    {
        public double Clock { get; set; }
        public Dictionary<string, IprTable> Ipr { get; set; }
        public Dictionary<string, double[][]> ResP { get; set; }   // well -> [zone][time entry]
        public Dictionary<string, double[][]> ResT { get; set; }
        public Dictionary<string, double[][]> Comps { get; set; }  // well -> [time entry][component]
        public double[] Sampling { get; set; }

        public CaseInputs Copy() => JsonSerializer.Deserialize<CaseInputs>(JsonSerializer.Serialize(this));
    }

    /// <summary>
    /// Steady state of a well at the clock; arrays per zone in case order.
    /// </summary>
    public record WellState(double Rate, double[] Q, double[] P, double[] T, double[] Rho, double[] VGas);

    public class CaseState
    {
        public CaseDef Def;
        public CaseInputs In;
        public CaseInputs Snapshot;
        public Dictionary<string, WellState> Results = new();

        public CaseState(CaseDef def)
        {
            Def = def;
            Purge();
        }

        public void Purge()
        {
            In = new CaseInputs
            {
                Clock = 0,
                Ipr = Def.IprTables.ToDictionary(x => x.Key, x => x.Value),
                ResP = Def.Wells.ToDictionary(w => w.Name, w => w.Zones.Select(z => Enumerable.Repeat(z.ResP_Pa, w.Composition.Times_s.Length).ToArray()).ToArray()),
                ResT = Def.Wells.ToDictionary(w => w.Name, w => w.Zones.Select(z => Enumerable.Repeat(z.ResT_K, w.Composition.Times_s.Length).ToArray()).ToArray()),
                Comps = Def.Wells.ToDictionary(w => w.Name, w => w.Composition.Fractions),
                Sampling = Def.Sampling
            };
            In = In.Copy();
            Results.Clear();
        }

        public WellDef Well(string name) => Def.Wells.FirstOrDefault(w => w.Name == name);

        /// <summary>
        /// Index of the last composition time entry at or before the clock.
        /// </summary>
        public int TimeEntry(WellDef w) => Math.Max(0, Array.FindLastIndex(w.Composition.Times_s, t => t <= In.Clock));

        public WellState State(WellDef w) => Results.TryGetValue(w.Name, out var s) ? s : Results[w.Name] = Solve(w);

        const double R = 8.314462618, g = 9.80665;

        /// <summary>
        /// Injection rate of zone z (kg/s) at pressure p: pay length times the table's rate per metre;
        /// a gauge table (ptype 0) is relative to the zone's reservoir pressure. Zero below the
        /// first row and without a table, the last rate above the last row.
        /// </summary>
        double zoneRate(WellDef w, int z, double p)
        {
            ZoneDef zone = w.Zones[z];
            if (!In.Ipr.TryGetValue(zone.InjIpr.Name, out var t) || t.Rates.Length == 0)
                return 0;
            double p0 = zone.InjIpr.Ptype == 0 ? In.ResP[w.Name][z][TimeEntry(w)] : 0;
            double[] ps = t.Pressures.Select(x => x + p0).ToArray();
            if (p < ps[0])
                return 0;
            int i = Array.FindLastIndex(ps, x => x <= p);
            double r = i == ps.Length - 1 ? t.Rates[i] : t.Rates[i] + (t.Rates[i + 1] - t.Rates[i]) * (p - ps[i]) / (ps[i + 1] - ps[i]);
            return zone.PayLen_m * Math.Max(0, r);
        }

        /// <summary>
        /// Marches rate m down the tubing from the wellhead, zone by zone in depth order; each zone
        /// takes its IPR rate at its pressure and the rest flows on.
        /// </summary>
        WellState march(WellDef w, double m)
        {
            int n = w.Zones.Count;
            double[] comp = In.Comps[w.Name][TimeEntry(w)];
            double M = Def.Components.Select((c, i) => c.Mw * comp[i]).Sum() / 1000;  // kg/mol
            double A = Math.PI * w.TubingId_m * w.TubingId_m / 4;
            double zMax = w.Zones.Max(z => z.Tvd_m);
            double tBottom = w.Geotherm.Tsurf_K + w.Geotherm.Grad_K_per_m * zMax;
            Func<double, double> temp = d => w.Wellhead.T_K + (tBottom - w.Wellhead.T_K) * (zMax > 0 ? d / zMax : 0);
            Func<double, double, double> rho = (p, T) => p * M / (Def.Z * R * T);
            var st = new WellState(m, new double[n], new double[n], new double[n], new double[n], new double[n]);
            double p = w.Wellhead.P_Pa, depth = 0, flow = m;
            foreach (int z in Enumerable.Range(0, n).OrderBy(i => w.Zones[i].Tvd_m))
            {
                double dz = (w.Zones[z].Tvd_m - depth) / 50;
                for (int s = 0; s < 50; s++, depth += dz)
                {
                    double r = rho(p, temp(depth + dz / 2)), v = flow / (r * A);
                    p = Math.Max(1000, p + (r * g - 2 * w.Fanning_f * r * v * v / w.TubingId_m) * dz);
                }
                depth = w.Zones[z].Tvd_m;
                st.P[z] = p;
                st.T[z] = temp(depth);
                st.Rho[z] = rho(p, st.T[z]);
                st.VGas[z] = flow / (st.Rho[z] * A);
                st.Q[z] = Math.Min(flow, zoneRate(w, z, p));
                flow -= st.Q[z];
            }
            return st;
        }

        /// <summary>
        /// The rate m at which the zones take in all that flows down: sum of zone rates = m, by
        /// bisection. Zero when the zones take nothing at the static column pressure.
        /// </summary>
        public WellState Solve(WellDef w)
        {
            Func<double, double> want = m =>
            {
                WellState s = march(w, m);
                return Enumerable.Range(0, w.Zones.Count).Sum(z => zoneRate(w, z, s.P[z]));
            };
            double lo = 0, hi = 1;
            if (want(0) <= 0)
                return march(w, 0);
            while (want(hi) > hi && hi < 1e6)
                hi *= 2;
            for (int i = 0; i < 60; i++)
            {
                double mid = (lo + hi) / 2;
                if (want(mid) > mid) lo = mid; else hi = mid;
            }
            return march(w, (lo + hi) / 2);
        }
    }

    /// <summary>
    /// The case store folder and the cases loaded from it, by uuid.
    /// </summary>
    public class CaseStore
    {
        static readonly JsonSerializerOptions opts = new() { PropertyNameCaseInsensitive = true };
        readonly string _dir;
        readonly Dictionary<string, CaseState> _loaded = new();
        public readonly object Lock = new();

        public CaseStore(string dir) { _dir = dir; }

        /// <summary>
        /// Loads the case afresh from the store; null with a message when the store has no such case.
        /// </summary>
        public CaseState Load(string uuid, List<string> msgs)
        {
            string file = Path.Combine(_dir, uuid ?? "", "case.json");
            if (string.IsNullOrEmpty(uuid) || !File.Exists(file))
            {
                msgs.Add($"Unknown case uuid '{uuid}' in {_dir}.");
                return null;
            }
            return _loaded[uuid] = new CaseState(JsonSerializer.Deserialize<CaseDef>(File.ReadAllText(file), opts));
        }

        /// <summary>
        /// The loaded case, loading it on first use.
        /// </summary>
        public CaseState Get(string uuid, List<string> msgs) => uuid != null && _loaded.TryGetValue(uuid, out var c) ? c : Load(uuid, msgs);

        public void Unload(string uuid) => _loaded.Remove(uuid);
    }
}
