using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CForce2.Engine
{
    /// <summary>
    /// A reservoir well (dataset path and well name) paired with a wellbore well (case name, uuid
    /// and well name).
    /// </summary>
    public class WellCouplingBase
    {
        public string LedaFlowCaseName { get; set; }
        public string LedaFlowUuid { get; set; }
        public string LedaFlowWellName { get; set; }
        public string SyvoliaDatPath { get; set; }
        public string SyvoliaWellName { get; set; }

        public override string ToString()
        {
            return $"{SyvoliaWellName} ({Path.GetFileName(SyvoliaDatPath)}) - {LedaFlowWellName} ({LedaFlowCaseName})";
        }
    }

    /// <summary>
    /// A coupling of the case, with its component map and the reservoir side's latest outboard data.
    /// </summary>
    public class WellCoupling : WellCouplingBase
    {
        public bool AutoCoupled { get; set; }

        /// <summary>
        /// Wellbore component index to reservoir component index (0-based), -1 for no match.
        /// </summary>
        [XmlIgnore]
        public SortedList<int, int> pairLFName2GEMName { get; set; } = new SortedList<int, int>();

        /// <summary>
        /// The component map as saved in the case file: "lf:gem" pairs separated by spaces.
        /// </summary>
        [Browsable(false)]
        public string ComponentMap
        {
            get => string.Join(" ", pairLFName2GEMName.Select(p => $"{p.Key}:{p.Value}"));
            set => pairLFName2GEMName = new SortedList<int, int>(value.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Split(':')).ToDictionary(p => int.Parse(p[0]), p => int.Parse(p[1])));
        }

        [XmlIgnore]
        public SyvoliaWellData syvoliaWellData { get; set; }

        /// <summary>
        /// Per physical wellbore zone (from the toe), its listed zone number, both 1-based; used only when it has one entry per zone.
        /// </summary>
        public List<int> lstLFZonePhysical { get; set; } = new List<int>();
    }
}
