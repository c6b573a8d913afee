/*
 * Holds the controller's time-stepping options and derives totals from them. In fixed mode the
 * duration is FixedTimeStepSize times MaxTimeSteps. In variable mode each TSEntry adds Steps times
 * Sizes: entries flagged FastForward count as sleep time and the rest count as run time.
 * CouplingDuration is a stored value, refreshed only by calling SetTimeDuration after the inputs
 * change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CForce2.Engine
{
    [Serializable]
    class NoLocalIPAdrException : Exception
    {
        public NoLocalIPAdrException()
            : base("Can not get the local machine IP address!")
        {
        }
    }

    public class ControllerSettings : CForceRoot
    {
        [DisplayName("Variable controller time stepping")]
        [Reactive] public bool VariableTimeStepping { get; set; }

        [DisplayName("Zone/Perf-Layer BHP matching")]
        [Description("Apply GEM perf-Layer IPR table to the corresponding LedaFlow well-zone")]
        [Reactive] public bool PerLayerZone { get; set; }

        [UnitString("m")]
        [DisplayName("Zone/Perf-Layer center-matching tolerence")]
        [Description("The tolerence in meter for matching the LedaFlow zone (toe-upward) and GEM perf-layer (surface-downward) by their center")]
        [Reactive] public double CenterTolerence { get; set; }

        [UnitString("second")]
        [DisplayName("Fixed time step size")]
        [Description("Fixed hand-shaking time step size to be used by controller for non-variable time stepping.")]
        [Reactive] public double FixedTimeStepSize { get; set; }

        [DisplayName("Maximum number of time steps")]
        [Description("This is a safety cap. Controller will stop when reaching this maximum number of time steps.")]
        [Reactive] public int MaxTimeSteps { get; set; }

        [UnitString("second")]
        [DisplayName("Coupling duration")]
        [Description("Coupling duration is the time from coupling start time to coupling end time. Different models can have different coupling start time.")]
        [Reactive] public double CouplingDuration { get; set; }  //time in second

        /// <summary>
        /// Read only in variable mode, where it must be non-null or the LINQ calls throw. Example:
        /// entries (10 steps × 60 s) and (5 × 3600 s, FastForward) give run 600, sleep 18000,
        /// coupling 18600 and a step count of 15.
        /// </summary>
        public ObservableCollection<TSEntry> lstTSEntry {  get; set; }

        public void SetTimeDuration()
        {
            // Fixed-mode example: a step size of 0.5 s with MaxTimeSteps 100 gives a
            // CouplingDuration of 50 s.
            if (VariableTimeStepping)
                CouplingDuration = lstTSEntry.Select(ts => ts.Steps * ts.Sizes).ToList().Sum();
            else
                CouplingDuration = FixedTimeStepSize * MaxTimeSteps;
        }

        public double GetRunTimeDuration()
        {
            // Fixed mode reports no run/sleep split, so both this method and GetSleepTimeDuration
            // return 0 there.
            if (!VariableTimeStepping)
                return 0;

            return lstTSEntry.Where(ts => !ts.FastForward).Select(ts => ts.Steps * ts.Sizes).ToList().Sum();
        }

        public double GetSleepTimeDuration()
        {
            if (!VariableTimeStepping)
                return 0;

            return lstTSEntry.Where(ts => ts.FastForward).Select(ts => ts.Steps * ts.Sizes).ToList().Sum();
        }

        /// <summary>
        /// The number of time steps: MaxTimeSteps in fixed mode, otherwise the total Steps across
        /// all entries.
        /// </summary>
        public int TimeStepCount()
        {
            if (!VariableTimeStepping)
                return MaxTimeSteps;

            return lstTSEntry.Select(ts => ts.Steps).ToList().Sum();
        }
    }
}
