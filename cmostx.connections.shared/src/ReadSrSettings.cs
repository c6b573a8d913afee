using System.Collections.Generic;

namespace cmostx.connections.shared
{
    /// <summary>
    /// Settings for reading simulation results; source, units and the first-MD choice are fixed at
    /// construction.
    /// </summary>
    public class ReadSrSettings
    {
        public DataSource Source { get; private set; }

        public WorkingUnits UnitSystem { get; private set; }

        /// <summary>
        /// Whether the Z value is used as the first measured depth along a well path.
        /// </summary>
        public bool UseZValueForFirstMD { get; private set; }

        /// <summary>
        /// Whether connection results are converted to the preferred form. Set by the engine; the
        /// readers do not consult it.
        /// </summary>
        public bool ConvertConnectionToPreferred { get; set; }

        public List<string> WellTrajFullPaths { get; } = new();

        public List<LinearPathInfo> LinearPathInfos { get; } = new();
        public List<string> BlockUbaStrings { get; } = new();

        /// <summary>
        /// Create a new ReadSrSettings object
        /// </summary>
        /// <param name="source"></param>
        /// <param name="units"></param>
        /// <param name="useZfor1stMD"></param>
        public ReadSrSettings(DataSource source,
                               WorkingUnits units,
                               bool useZfor1stMD = false)
        {
            Source = source;
            UnitSystem = units;
            UseZValueForFirstMD = useZfor1stMD;
        }
    }
}
