// Stand-in for the wellbore simulator's gRPC service (part of the WellboreSimulator stand-in): answers
// each RPC of the project's wellbore.proto on the cases of the case store. Errors come back in the
// reply's status (error flag and messages), not as gRPC faults.
using Grpc.Core;
using WpfLFgRPCClient.Wire;

namespace WellboreSimulator
{
    public class WellboreService : Wellbore.WellboreBase
    {
        readonly CaseStore _store;

        public WellboreService(CaseStore store) { _store = store; }

        static CallStatus status(List<string> msgs, bool error) => new CallStatus { Error = error, Messages = { msgs } };

        /// <summary>
        /// Runs body on the case (and well, when named) under the store lock; a missing case or
        /// well, or a message body returns with error set, ends in an error status.
        /// </summary>
        Task<T> on<T>(string uuid, string well, Func<CaseState, WellDef, List<string>, T> body, Action<T, CallStatus> setStatus) where T : new()
        {
            var msgs = new List<string>();
            T reply = new T();
            lock (_store.Lock)
            {
                CaseState c = _store.Get(uuid, msgs);
                WellDef w = c == null || well == null ? null : c.Well(well);
                if (c != null && well != null && w == null)
                    msgs.Add($"Unknown well '{well}' in case {uuid}.");
                bool error = msgs.Count > 0;
                if (!error)
                {
                    reply = body(c, w, msgs);
                    error = reply == null;
                    reply ??= new T();
                }
                setStatus(reply, status(msgs, error));
            }
            return Task.FromResult(reply);
        }

        Task<CallStatus> onStatus(string uuid, string well, Func<CaseState, WellDef, List<string>, bool> body) =>
            on<CallStatus>(uuid, well, (c, w, m) => body(c, w, m) ? new CallStatus() : null, (r, s) => { r.Error = s.Error; r.Messages.Add(s.Messages); });

        public override Task<CallStatus> LoadCase(CaseRequest r, ServerCallContext ctx)
        {
            var msgs = new List<string>();
            lock (_store.Lock)
            {
                bool ok = _store.Load(r.Uuid, msgs) != null;
                return Task.FromResult(status(msgs, !ok));
            }
        }

        public override Task<CallStatus> PurgeCase(CaseRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) => { c.Purge(); return true; });

        public override Task<NamesReply> GetLoggers(CaseRequest r, ServerCallContext ctx) =>
            on<NamesReply>(r.Uuid, null, (c, w, m) =>
            {
                if (c.Def.TrendLoggers.Count == 0) { m.Add("The case has no trend loggers."); return null; }
                return new NamesReply { Names = { c.Def.TrendLoggers } };
            }, (x, s) => x.Status = s);

        public override Task<WellsReply> GetWells(CaseRequest r, ServerCallContext ctx) =>
            on<WellsReply>(r.Uuid, null, (c, w, m) => new WellsReply
            {
                Wells = { c.Def.Wells.Select(wd => new Well { Name = wd.Name, Zones = { wd.Zones.Select(z => new Zone
                {
                    BctBegin = z.Bct_m[0], BctCentre = z.Bct_m[1], BctEnd = z.Bct_m[2], PayLen = z.PayLen_m,
                    InjIprName = z.InjIpr.Name, InjIprPtype = z.InjIpr.Ptype, ProIprName = z.ProIpr.Name, ProIprPtype = z.ProIpr.Ptype
                }) } }) }
            }, (x, s) => x.Status = s);

        public override Task<NamesReply> GetWellNames(CaseRequest r, ServerCallContext ctx) =>
            on<NamesReply>(r.Uuid, null, (c, w, m) => new NamesReply { Names = { c.Def.Wells.Select(x => x.Name) } }, (x, s) => x.Status = s);

        public override Task<NamesReply> GetComponents(CaseRequest r, ServerCallContext ctx) =>
            on<NamesReply>(r.Uuid, null, (c, w, m) => new NamesReply { Names = { c.Def.Components.Select(x => x.Name) } }, (x, s) => x.Status = s);

        public override Task<CallStatus> SetIprTable(IprTableRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) =>
            {
                if (!c.Def.Wells.SelectMany(x => x.Zones).Any(z => z.InjIpr.Name == r.Name || z.ProIpr.Name == r.Name))
                    m.Add($"Unknown IPR table '{r.Name}'.");
                else if (r.MassRates.Count != r.Pressures.Count || r.MassRates.Count < 2)
                    m.Add($"IPR table '{r.Name}' needs two or more rows of equal length ({r.MassRates.Count} rates, {r.Pressures.Count} pressures).");
                else
                {
                    c.In.Ipr[r.Name] = new IprTable { Rates = r.MassRates.ToArray(), Pressures = r.Pressures.ToArray() };
                    c.Results.Clear();
                }
                return m.Count == 0;
            });

        public override Task<CallStatus> SetResPT(ResPTRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, r.Well, (c, w, m) =>
            {
                int nt = w.Composition.Times_s.Length;
                if (r.Pressures.Count != w.Zones.Count || r.Temperatures.Count != w.Zones.Count ||
                    r.Pressures.Concat(r.Temperatures).Any(x => x.Values.Count != nt))
                {
                    m.Add($"Reservoir P/T of well '{w.Name}' need {w.Zones.Count} zones x {nt} time entries.");
                    return false;
                }
                c.In.ResP[w.Name] = r.Pressures.Select(x => x.Values.ToArray()).ToArray();
                c.In.ResT[w.Name] = r.Temperatures.Select(x => x.Values.ToArray()).ToArray();
                c.Results.Clear();
                return true;
            });

        public override Task<ResPTReply> GetResPT(WellTimeRequest r, ServerCallContext ctx) =>
            on<ResPTReply>(r.Uuid, r.Well, (c, w, m) =>
            {
                int i = Math.Clamp(r.TimeIndex, 0, w.Composition.Times_s.Length - 1);
                return new ResPTReply { TimeIndex = i, Pressures = { c.In.ResP[w.Name].Select(x => x[i]) }, Temperatures = { c.In.ResT[w.Name].Select(x => x[i]) } };
            }, (x, s) => x.Status = s);

        public override Task<ValuesReply> GetCompositionTimes(WellRequest r, ServerCallContext ctx) =>
            on<ValuesReply>(r.Uuid, r.Well, (c, w, m) => new ValuesReply { Values = { w.Composition.Times_s } }, (x, s) => x.Status = s);

        /// <summary>
        /// The well's composition at the time entry, the same for every zone.
        /// </summary>
        public override Task<TableReply> GetCompositions(WellTimeRequest r, ServerCallContext ctx) =>
            on<TableReply>(r.Uuid, r.Well, (c, w, m) =>
            {
                double[] row = c.In.Comps[w.Name][Math.Clamp(r.TimeIndex, 0, w.Composition.Times_s.Length - 1)];
                return new TableReply { Rows = { w.Zones.Select(z => new Row { Values = { row } }) } };
            }, (x, s) => x.Status = s);

        /// <summary>
        /// The first zone's composition replaces the well's entry at the clock.
        /// </summary>
        public override Task<CallStatus> SetCompositions(CompositionsRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, r.Well, (c, w, m) =>
            {
                if (r.Rows.Count != w.Zones.Count || r.Rows.Any(x => x.Values.Count != c.Def.Components.Count))
                {
                    m.Add($"Compositions of well '{w.Name}' need {w.Zones.Count} zones x {c.Def.Components.Count} components.");
                    return false;
                }
                c.In.Comps[w.Name][c.TimeEntry(w)] = r.Rows[0].Values.ToArray();
                c.Results.Clear();
                return true;
            });

        /// <summary>
        /// Advances the clock and solves every well at the new time.
        /// </summary>
        bool advance(CaseState c, double seconds, List<string> m)
        {
            if (seconds < 0)
            {
                m.Add($"Cannot run {seconds} s backwards.");
                return false;
            }
            c.In.Clock += seconds;
            c.Results.Clear();
            foreach (WellDef w in c.Def.Wells)
                if (c.State(w).Rate <= 0)
                    m.Add($"Well '{w.Name}': the column and the IPR tables do not meet; no flow at {c.In.Clock} s.");
            return true;
        }

        public override Task<CallStatus> Run(RunRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) => advance(c, r.Seconds, m));

        public override Task<CallStatus> FastForward(RunRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) =>
            {
                m.Add($"Fast-forwarded {r.Seconds} s to {c.In.Clock + r.Seconds} s.");
                return advance(c, r.Seconds, m);
            });

        public override Task<TrendReply> GetTrends(TrendRequest r, ServerCallContext ctx) =>
            on<TrendReply>(r.Uuid, r.Well, (c, w, m) =>
            {
                WellState s = c.State(w);
                var reply = new TrendReply();
                foreach (TrendItem item in r.Items)
                {
                    int z = item.Zone - 1;
                    if (item.Property != TrendProperty.WellInflowMassRate && (z < 0 || z >= w.Zones.Count))
                    {
                        m.Add($"Zone {item.Zone} out of range for well '{w.Name}'.");
                        return null;
                    }
                    double v = item.Property switch
                    {
                        TrendProperty.WellInflowMassRate => -s.Rate,
                        TrendProperty.ZoneWellInflowMassRate => -s.Q[z],
                        TrendProperty.ZonePressure => s.P[z],
                        TrendProperty.ZoneTemperature => s.T[z],
                        TrendProperty.ZoneDensity => s.Rho[z],
                        TrendProperty.ZoneVelocityGas => s.VGas[z],
                        _ => 0
                    };
                    reply.Values.Add(new TrendValue { TimeS = c.In.Clock, Value = v });
                }
                return reply;
            }, (x, s) => x.Status = s);

        public override Task<ValuesReply> GetSamplingIntervals(CaseRequest r, ServerCallContext ctx) =>
            on<ValuesReply>(r.Uuid, null, (c, w, m) => new ValuesReply { Values = { c.In.Sampling } }, (x, s) => x.Status = s);

        public override Task<CallStatus> SetSamplingIntervals(ValuesRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) =>
            {
                if (r.Values.Count != 3) { m.Add("Three intervals are needed: samples, trend, profile."); return false; }
                c.In.Sampling = r.Values.ToArray();
                return true;
            });

        public override Task<CallStatus> SaveSnapshot(CaseRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) => { c.Snapshot = c.In.Copy(); return true; });

        public override Task<CallStatus> LoadSnapshot(CaseRequest r, ServerCallContext ctx) =>
            onStatus(r.Uuid, null, (c, w, m) =>
            {
                if (c.Snapshot == null) { m.Add("No snapshot saved."); return false; }
                c.In = c.Snapshot.Copy();
                c.Results.Clear();
                return true;
            });

        public override Task<CallStatus> Stop(CaseRequest r, ServerCallContext ctx)
        {
            lock (_store.Lock)
                _store.Unload(r.Uuid);
            return Task.FromResult(new CallStatus());
        }
    }
}
