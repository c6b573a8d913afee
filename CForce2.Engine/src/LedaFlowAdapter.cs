using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Xml.Serialization;

namespace CForce2.Engine
{
    /// <summary>
    /// The wellbore simulator installation seen from the controller: its case store (the "file
    /// cache" of the GUI), its gRPC server program and the address the clients connect to.
    /// Store layout: &lt;CaseStoreDir&gt;/cases.json lists [{uuid, name}];
    /// &lt;CaseStoreDir&gt;/&lt;uuid&gt;/case.json holds components [{name}] and wells [{name}].
    /// The installed version is the text of version.txt beside the server program.
    /// </summary>
    public class LedaFlowAdapter : ReactiveObject
    {
        /// <summary>
        /// Lowest installed version that has the gRPC server.
        /// </summary>
        public static readonly Version MinGRPCVersion = new Version(2, 0);
        /// <summary>
        /// The installation's GUI program, beside the server program.
        /// </summary>
        public static readonly string GuiProgramName = OperatingSystem.IsWindows() ? "WellboreGui.exe" : "WellboreGui";

        private Process _gRPCProcess;

        [Reactive] public string CaseStoreDir { get; set; }

        [Reactive] public string ServerExePath { get; set; }

        /// <summary>
        /// Address of the gRPC service; loopback unless set otherwise.
        /// </summary>
        [Reactive] public string gRPCServerIP { get; set; }

        /// <summary>
        /// Set by the controller and the GUI when the installed version has the gRPC server.
        /// </summary>
        [XmlIgnore]
        public bool isGRPCEnabled { get; set; }

        public LedaFlowAdapter()
        {
            CaseStoreDir = "";

            ServerExePath = "";

            gRPCServerIP = "127.0.0.1";
        }

        private string installedVersion()
        {
            string dir = Path.GetDirectoryName(ServerExePath ?? "");
            string file = string.IsNullOrEmpty(dir) ? "" : Path.Combine(dir, "version.txt");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }

        /// <summary>
        /// The installed version for messages, e.g. "LedaFlow 2.0".
        /// </summary>
        public string LedaFlowVersion => "LedaFlow " + (installedVersion() is { Length: > 0 } v ? v : $"(no version.txt beside '{ServerExePath}')");

        public bool gRPCEnabledVersion()
        {
            return Version.TryParse(installedVersion(), out Version v) && v >= MinGRPCVersion;
        }

        /// <summary>
        /// Starts the server program on the case store once; while the process it started runs,
        /// later calls start nothing. Returns true when the port answers.
        /// </summary>
        public bool tryToStart_gRPCServer(int port)
        {
            if (_gRPCProcess == null || _gRPCProcess.HasExited)
            {
                var psi = new ProcessStartInfo(ServerExePath) { UseShellExecute = false };
                psi.ArgumentList.Add("--port");
                psi.ArgumentList.Add(port.ToString());
                psi.ArgumentList.Add("--store");
                psi.ArgumentList.Add(CaseStoreDir);
                try
                {
                    _gRPCProcess = Process.Start(psi);
                }
                catch (Exception)
                {
                    _gRPCProcess = null;
                    return false;
                }
            }
            // Waits up to 30 s for the service to accept connections.
            for (int i = 0; i < 300 && !_gRPCProcess.HasExited; i++)
            {
                try
                {
                    using var tcp = new TcpClient();
                    tcp.Connect(gRPCServerIP, port);
                    return true;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            return false;
        }

        /// <summary>
        /// Ends the server process this adapter started, and no other.
        /// </summary>
        public void killMyLedaFlowgRPCService()
        {
            if (_gRPCProcess == null)
                return;
            if (!_gRPCProcess.HasExited)
            {
                _gRPCProcess.Kill(true);
                _gRPCProcess.WaitForExit();
            }
            _gRPCProcess.Dispose();
            _gRPCProcess = null;
        }

        /// <summary>
        /// The cases listed in the store's cases.json; none when the store has no list.
        /// </summary>
        public IEnumerable<LedaFlowCase> GetVisibleCases()
        {
            string file = Path.Combine(CaseStoreDir ?? "", "cases.json");
            if (!File.Exists(file))
                return new List<LedaFlowCase>();
            return JsonSerializer.Deserialize<List<LedaFlowCase>>(File.ReadAllText(file));
        }

        private IEnumerable<string> caseNames(string uuid, string list)
        {
            string file = Path.Combine(CaseStoreDir ?? "", uuid, "case.json");
            if (!File.Exists(file))
                return new List<string>();
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            return doc.RootElement.GetProperty(list).EnumerateArray()
                      .Select(x => x.GetProperty("name").GetString()).ToList();
        }

        public IEnumerable<string> GetWellNames(string uuid)
        {
            return caseNames(uuid, "wells");
        }

        public IEnumerable<string> GetComponentNames(string uuid)
        {
            return caseNames(uuid, "components");
        }

        /// <summary>
        /// The march of a version without gRPC. Such a version is refused before the loop starts
        /// (the controller reads every result through the gRPC client), so reaching this is a fault.
        /// </summary>
        public void March(string uuid, List<WellControlData> data, int iTimeStep)
        {
            throw new InvalidOperationException($"{LedaFlowVersion} has no gRPC service: case {uuid} cannot march step {iTimeStep}.");
        }
    }
}
