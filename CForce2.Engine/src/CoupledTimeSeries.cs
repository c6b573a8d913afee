using System.Collections.Generic;

namespace CForce2.Engine
{
    /// <summary>
    /// Plotted properties; each value is the index of its name in CoupledTimeSeries.strSyvoliaNames.
    /// </summary>
    public static class PLOT_PROP_
    {
        public const int WELL_FLUID_RATE = 0;
        public const int WELL_SANDF_PRESSURE = 1;
        public const int WELL_SANDF_RTEMP = 2;
        public const int PERF_RES_PRESS = 3;
        public const int WELL_PHASE_DENSITY = 4;
        public const int WELL_FLUID_DENSITY = 5;
    }

    /// <summary>
    /// The reservoir and wellbore values of one property of one coupling, per coupling step: whole
    /// well, and per perforation / zone.
    /// </summary>
    public class CoupledTimeSeries
    {
        public static readonly string[] strSyvoliaNames =
        {
            "Gas Rate SC", "Sandface Pressure", "Sandface Temperature", "Reservoir Pressure", "Gas Density SC", "Gas Density"
        };

        public CoupledTimeSeries()
        {
        }

        public CoupledTimeSeries(WellCoupling wc, string propertyName)
        {
            WellCouple = wc;
            SyvoliaPropertyName = propertyName;
        }

        /// <summary>
        /// The coupling object of CForceCase.WellCouplings itself (relinked after loading).
        /// </summary>
        public WellCoupling WellCouple { get; set; }
        public string SyvoliaPropertyName { get; set; }
        public string DisplayName => $"{WellCouple.SyvoliaWellName}-{WellCouple.LedaFlowWellName} {SyvoliaPropertyName}";

        public List<double> SyvoliaValues { get; set; } = new List<double>();
        public string SyvoliaValueUnit { get; set; }
        public string SyvoliaTimeUnit { get; set; }
        public List<List<double>> SyvoliaPerfValues { get; set; } = new List<List<double>>();
        public List<double> LedaFlowValues { get; set; } = new List<double>();
        public List<List<double>> LedaFlowZoneValues { get; set; } = new List<List<double>>();
        public List<double> SyvoliaTimes { get; set; } = new List<double>();
        public List<double> LedaFlowTimes { get; set; } = new List<double>();
        public List<bool> LedaFlowValueFlags { get; set; } = new List<bool>();

        public int idxPlotProperty()
        {
            return System.Array.IndexOf(strSyvoliaNames, SyvoliaPropertyName);
        }

        /// <summary>
        /// Only the pressures and the temperature are stored per perforation and per zone.
        /// </summary>
        public bool plotZoneLayerOnly()
        {
            int i = idxPlotProperty();
            return i >= PLOT_PROP_.WELL_SANDF_PRESSURE && i <= PLOT_PROP_.PERF_RES_PRESS;
        }

        public bool plotWellOnly()
        {
            return !plotZoneLayerOnly();
        }

        /// <summary>
        /// The reservoir pressure read back from the wellbore side is the one set a step earlier.
        /// </summary>
        public int plotSYVOLIADataOffset()
        {
            return idxPlotProperty() == PLOT_PROP_.PERF_RES_PRESS ? 1 : 0;
        }
    }
}
