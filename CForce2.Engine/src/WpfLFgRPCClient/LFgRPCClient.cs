using Grpc.Core;
using Grpc.Net.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WpfLFgRPCClient.Wire;

namespace WpfLFgRPCClient
{
    /// <summary>
    /// Drives one wellbore case over the project's own gRPC service (wellbore.proto): one RPC for
    /// each call. RunError and RunMessages() describe the last call; a failed transport counts as
    /// an error with its message. Units are SI (s, Pa, K, kg/s, m).
    /// </summary>
    public class LFgRPCClient : IDisposable
    {
        /// <summary>
        /// Same order as the service's TrendProperty.
        /// </summary>
        public enum TrendPropType
        {
            WELL_INFLOW_MassRate,
            ZONE_WELL_INFLOW_MassRate,
            ZONE_PRESSURE,
            ZONE_TEMPERATURE,
            ZONE_DENSITY,
            ZONE_VELOCITY_GAS,
            ZONE_VELOCITY_OIL,
            ZONE_VELOCITY_WAT
        }

        private readonly GrpcChannel _channel;
        private readonly Wellbore.WellboreClient _client;
        private readonly string _uuid;
        private List<string> _messages = new List<string>();

        /// <summary>
        /// Zones of each well in the case's order, filled by runLFCase_getWellProInjIPRs.
        /// </summary>
        public Dictionary<string, List<LFZone>> llstWellZones { get; } = new Dictionary<string, List<LFZone>>();

        public bool RunError { get; private set; }

        public LFgRPCClient(string ip, int port, string uuid)
        {
            _uuid = uuid;
            _channel = GrpcChannel.ForAddress($"http://{ip}:{port}");
            _client = new Wellbore.WellboreClient(_channel);
        }

        public List<string> RunMessages()
        {
            return new List<string>(_messages);
        }

        /// <summary>
        /// Runs one call; the status it returns (or the transport failure) becomes RunError and
        /// RunMessages. Returns the reply, or null on a transport failure.
        /// </summary>
        private T call<T>(Func<T> rpc, Func<T, CallStatus> status) where T : class
        {
            try
            {
                T reply = rpc();
                CallStatus s = status(reply);
                RunError = s.Error;
                _messages = s.Messages.ToList();
                return reply;
            }
            catch (RpcException ex)
            {
                RunError = true;
                _messages = new List<string> { ex.Status.Detail };
                return null;
            }
        }

        private async Task callAsync(Func<AsyncUnaryCall<CallStatus>> rpc)
        {
            try
            {
                CallStatus s = await rpc();
                RunError = s.Error;
                _messages = s.Messages.ToList();
            }
            catch (RpcException ex)
            {
                RunError = true;
                _messages = new List<string> { ex.Status.Detail };
            }
        }

        private bool ok<T>(T reply) where T : class => reply != null && !RunError;

        private CaseRequest caseReq => new CaseRequest { Uuid = _uuid };

        private static Row row(IEnumerable<double> values)
        {
            var r = new Row();
            r.Values.AddRange(values);
            return r;
        }

        public Task loadCase() => callAsync(() => _client.LoadCaseAsync(caseReq));

        public bool purgeLFCase() => ok(call(() => _client.PurgeCase(caseReq), x => x));

        public bool runLFCase_getLoggers() => ok(call(() => _client.GetLoggers(caseReq), x => x.Status));

        public bool runLFCase_getWellProInjIPRs()
        {
            var reply = call(() => _client.GetWells(caseReq), x => x.Status);
            if (!ok(reply))
                return false;
            llstWellZones.Clear();
            foreach (var w in reply.Wells)
            {
                llstWellZones[w.Name] = w.Zones.Select(z => new LFZone
                {
                    zoneBCT = (z.BctBegin, z.BctCentre, z.BctEnd),
                    payLen = z.PayLen,
                    injIprName = z.InjIprName,
                    injIprPType = z.InjIprPtype,
                    proIprName = z.ProIprName,
                    proIprPType = z.ProIprPtype
                }).ToList();
            }
            return true;
        }

        public List<string> runLFCase_getWellnames()
        {
            var reply = call(() => _client.GetWellNames(caseReq), x => x.Status);
            return ok(reply) ? reply.Names.ToList() : null;
        }

        public List<string> runLFCase_getComponents()
        {
            var reply = call(() => _client.GetComponents(caseReq), x => x.Status);
            return ok(reply) ? reply.Names.ToList() : null;
        }

        /// <summary>
        /// Zone iZone0 (0-based, case order) of a well read by runLFCase_getWellProInjIPRs.
        /// </summary>
        public LFZone getWellZone(string well, int iZone0)
        {
            return llstWellZones[well][iZone0];
        }

        /// <summary>
        /// The 1-based physical position of logical zone zoneId1: zones counted from the toe, in
        /// ascending order of their begin along the well.
        /// </summary>
        public int zoneIDLogic2Physical(string well, ref int zoneId1)
        {
            var zones = llstWellZones[well];
            double begin = zones[zoneId1 - 1].zoneBCT.Item1;
            return zones.Count(z => z.zoneBCT.Item1 < begin) + 1;
        }

        /// <summary>
        /// Sets the table named iprName: mass rates (kg/s per metre of pay) against pressures (Pa).
        /// </summary>
        public bool runLFCase_setIPRTable(string iprName, List<double> massRates, List<double> pressuresPa)
        {
            var req = new IprTableRequest { Uuid = _uuid, Name = iprName };
            req.MassRates.AddRange(massRates);
            req.Pressures.AddRange(pressuresPa);
            return ok(call(() => _client.SetIprTable(req), x => x));
        }

        /// <summary>
        /// One reservoir pressure (Pa) and temperature (K) per composition time entry, the same
        /// for every zone of the well.
        /// </summary>
        public bool runLFCase_setResPT(string well, List<double> pPa, List<double> tK)
        {
            if (!llstWellZones.TryGetValue(well, out var zones))
                return runLFCase_setResPT(well, new List<List<double>>(), new List<List<double>>());
            return runLFCase_setResPT(well, zones.Select(z => pPa).ToList(), zones.Select(z => tK).ToList());
        }

        /// <summary>
        /// Reservoir pressure (Pa) and temperature (K) per zone (case order) and per composition
        /// time entry.
        /// </summary>
        public bool runLFCase_setResPT(string well, List<List<double>> pPa, List<List<double>> tK)
        {
            var req = new ResPTRequest { Uuid = _uuid, Well = well };
            req.Pressures.AddRange(pPa.Select(row));
            req.Temperatures.AddRange(tK.Select(row));
            return ok(call(() => _client.SetResPT(req), x => x));
        }

        /// <summary>
        /// Reservoir pressure (Pa) and temperature (K) of each zone at composition time entry
        /// idxTime; idxTime comes back as the entry used.
        /// </summary>
        public bool runLFCase_getResPT(string well, ref int idxTime, ref List<double> pPa, ref List<double> tK)
        {
            int i = idxTime;
            var reply = call(() => _client.GetResPT(new WellTimeRequest { Uuid = _uuid, Well = well, TimeIndex = i }), x => x.Status);
            if (!ok(reply))
                return false;
            idxTime = reply.TimeIndex;
            pPa = reply.Pressures.ToList();
            tK = reply.Temperatures.ToList();
            return true;
        }

        /// <summary>
        /// Times (s) of the well's composition table, ascending; empty on failure.
        /// </summary>
        public List<double> runLFCase_getWellCompositionTimeStep(string well)
        {
            var reply = call(() => _client.GetCompositionTimes(new WellRequest { Uuid = _uuid, Well = well }), x => x.Status);
            return ok(reply) ? reply.Values.ToList() : new List<double>();
        }

        /// <summary>
        /// Mole fractions per zone and component at composition time entry iTimeEntry; null on
        /// failure.
        /// </summary>
        public List<List<double>> runLFCase_getWellCompositions(string well, int iTimeEntry)
        {
            var reply = call(() => _client.GetCompositions(new WellTimeRequest { Uuid = _uuid, Well = well, TimeIndex = iTimeEntry }), x => x.Status);
            return ok(reply) ? reply.Rows.Select(r => r.Values.ToList()).ToList() : null;
        }

        /// <summary>
        /// Mole fractions per zone and component from the current time on.
        /// </summary>
        public bool runLFCase_setWellCompositions(string well, List<List<double>> comps)
        {
            var req = new CompositionsRequest { Uuid = _uuid, Well = well };
            req.Rows.AddRange(comps.Select(row));
            return ok(call(() => _client.SetCompositions(req), x => x));
        }

        public Task runLFCase_xSeconds(double seconds) => callAsync(() => _client.RunAsync(new RunRequest { Uuid = _uuid, Seconds = seconds }));

        public Task runLFCase_fastForward(double seconds) => callAsync(() => _client.FastForwardAsync(new RunRequest { Uuid = _uuid, Seconds = seconds }));

        /// <summary>
        /// One (time in s since the case start, value) per request item, in request order; zones
        /// are 1-based. Rates in kg/s are negative for injection, pressure in Pa, temperature in K.
        /// </summary>
        public bool runLFCase_getTrendProperty(string well, List<(TrendPropType, int)> req, out List<(double, double)> values)
        {
            values = null;
            var r = new TrendRequest { Uuid = _uuid, Well = well };
            r.Items.AddRange(req.Select(x => new TrendItem { Property = (TrendProperty)x.Item1, Zone = x.Item2 }));
            var reply = call(() => _client.GetTrends(r), x => x.Status);
            if (!ok(reply))
                return false;
            values = reply.Values.Select(v => (v.TimeS, v.Value)).ToList();
            return true;
        }

        /// <summary>
        /// Samples, trend and profile intervals (s).
        /// </summary>
        public bool runLFCase_getGlobalSamplesTrendProfile_Intervals(out List<double> stp)
        {
            var reply = call(() => _client.GetSamplingIntervals(caseReq), x => x.Status);
            stp = ok(reply) ? reply.Values.ToList() : null;
            return stp != null;
        }

        public bool runLFCase_setGlobalSamplesTrendProfile_Intervals(List<double> stp)
        {
            var req = new ValuesRequest { Uuid = _uuid };
            req.Values.AddRange(stp);
            return ok(call(() => _client.SetSamplingIntervals(req), x => x));
        }

        public Task runLFCase_saveSnap() => callAsync(() => _client.SaveSnapshotAsync(caseReq));

        public bool runLFCase_loadSnap() => ok(call(() => _client.LoadSnapshot(caseReq), x => x));

        public bool runLFCase_stop() => ok(call(() => _client.Stop(caseReq), x => x));

        public void Dispose()
        {
            _channel.Dispose();
        }
    }
}
