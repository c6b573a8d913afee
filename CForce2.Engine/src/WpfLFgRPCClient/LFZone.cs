namespace WpfLFgRPCClient
{
    /// <summary>
    /// One zone of a well: begin, centre and end along the well in metres from the toe upward,
    /// its pay length in metres, and the names and pressure types (0 = gauge) of its IPR tables.
    /// "NONE" or an empty name means no table.
    /// </summary>
    public class LFZone
    {
        public (double, double, double) zoneBCT { get; set; }
        public double payLen { get; set; }
        public string injIprName { get; set; } = "";
        public int injIprPType { get; set; }
        public string proIprName { get; set; } = "";
        public int proIprPType { get; set; }
    }
}
