using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CForce2.Engine
{
    /// <summary>
    /// A wellbore case coupled in the run: its uuid and name, the well and component names read
    /// when it was added, and the gRPC client that drives it during a run.
    /// </summary>
    public class LedaFlowModel : CForceRoot
    {
        public string Uuid { get; set; }
        public string CaseName { get; set; }
        public List<string> WellNames { get; set; } = new List<string>();
        public List<string> ComponentNames { get; set; } = new List<string>();

        /// <summary>
        /// First block of the uuid, used to prefix messages.
        /// </summary>
        [XmlIgnore]
        public string shortUuid => Uuid?.Split('-')[0];

        [XmlIgnore]
        public Stopwatch watch { get; } = new Stopwatch();

        [XmlIgnore]
        public WpfLFgRPCClient.LFgRPCClient gRPCClient { get; private set; }

        /// <summary>
        /// A new client for this case at ip:port replaces any earlier one.
        /// </summary>
        public void creategRPCClient(string ip, int port)
        {
            gRPCClient?.Dispose();
            gRPCClient = new WpfLFgRPCClient.LFgRPCClient(ip, port, Uuid);
        }
    }
}
