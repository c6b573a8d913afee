using System.Collections.Generic;
using System.Linq;

namespace CForce2.Engine
{
    /// <summary>
    /// One coupling's time steps and exchanged values for a run. sortPITime maps each step's start
    /// time (seconds since coupling start, first 0) to whether that step fast-forwards the wellbore
    /// side; the last key is the end of the last step, so N steps give N+1 entries and every array
    /// has N+1 slots.
    /// </summary>
    public class WellControlData : WellCouplingBase
    {
        public SortedList<double, bool> sortPITime { get; } = new SortedList<double, bool>();
        public double[] PIJ_minus { get; }
        public double[] PIResPres { get; }
        public double[] PIResTemp { get; }
        /// <summary>
        /// Reservoir pressure (bar) and temperature (K) per step: [0] the whole well, [j] perforation j.
        /// </summary>
        public List<(double[] P, double[] T)> lstPIResPTs { get; } = new List<(double[] P, double[] T)>();
        public double[] VolumeFlowRate { get; }
        public double[] BHT { get; }
        public double[] BHP { get; }
        public List<double> LedaFlowLRes { get; } = new List<double>();
        public int LedaFlowNZones { get; set; }

        public WellControlData(WellCoupling wc, List<TSEntry> entries)
            : this(wc, entries.SelectMany(e => Enumerable.Repeat(((double)e.Sizes, e.FastForward), e.Steps)))
        {
        }

        public WellControlData(WellCoupling wc, int maxTimeSteps, double fixedTimeStepSize)
            : this(wc, Enumerable.Repeat((fixedTimeStepSize, false), maxTimeSteps))
        {
        }

        private WellControlData(WellCoupling wc, IEnumerable<(double size, bool fastForward)> steps)
        {
            LedaFlowCaseName = wc.LedaFlowCaseName;
            LedaFlowUuid = wc.LedaFlowUuid;
            LedaFlowWellName = wc.LedaFlowWellName;
            SyvoliaDatPath = wc.SyvoliaDatPath;
            SyvoliaWellName = wc.SyvoliaWellName;

            double t = 0;
            foreach (var (size, fastForward) in steps)
            {
                sortPITime[t] = fastForward;
                t += size;
            }
            sortPITime[t] = false;

            int n = sortPITime.Count;
            PIJ_minus = new double[n];
            PIResPres = new double[n];
            PIResTemp = new double[n];
            VolumeFlowRate = new double[n];
            BHT = new double[n];
            BHP = new double[n];
            lstPIResPTs.Add((new double[n], new double[n]));
        }
    }
}
