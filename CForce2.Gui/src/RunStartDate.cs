using System;

namespace CForce2.Gui
{
    /// <summary>
    /// Run start of the open DlgVariableTimeSetting, copied into each TSEntry.RunStart.
    /// </summary>
    public static class RunStartDate
    {
        public static DateTime StaticRunStart { get; set; }
    }
}
