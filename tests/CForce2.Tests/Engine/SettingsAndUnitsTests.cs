/*
 * Checks how controller settings turn a fixed step size or a table of variable steps into
 * durations and step counts, and how WellControlData lays out its time keys from them. It also
 * checks the CONSTS unit conversions against known values, and checks that a settings property
 * notifies its observers.
 */
using System.Collections.ObjectModel;
using CForce2.Engine;
using CForce2.Engine.Controller;
using ReactiveUI;
using Xunit;

namespace CForce2.Tests.Engine;

public class SettingsAndUnitsTests
{
    [Fact]
    public void FixedAndVariableSteppingGiveTheDurationsAndStepTimesOfTheRun()
    {
        var s = new ControllerSettings { FixedTimeStepSize = 30, MaxTimeSteps = 100, lstTSEntry = new ObservableCollection<TSEntry>() };
        s.SetTimeDuration();
        // With an empty table, fixed stepping gives 30 s × 100 = 3000 s of coupling, 100 steps and
        // no table run time.
        Assert.Equal((3000.0, 100, 0.0), (s.CouplingDuration, s.TimeStepCount(), s.GetRunTimeDuration()));
        var wc = new WellCoupling { SyvoliaWellName = "INJ1", LedaFlowUuid = "u1" };
        // Fixed steps give one key per step plus time 0, so 101 keys run from 0 to 3000.
        var fixedSteps = new WellControlData(wc, s.MaxTimeSteps, s.FixedTimeStepSize);
        Assert.Equal((101, 3000.0, "INJ1"), (fixedSteps.sortPITime.Count, fixedSteps.sortPITime.Keys[^1], fixedSteps.SyvoliaWellName));

        // Switching to variable stepping needs SetTimeDuration again before the totals and
        // durations are current.
        s.VariableTimeStepping = true;
        s.lstTSEntry.Add(new TSEntry { Steps = 10, Sizes = 60 });
        s.lstTSEntry.Add(new TSEntry { Steps = 5, Sizes = 3600, FastForward = true });
        s.SetTimeDuration();
        // Each entry's total is steps × size: 10 × 60 = 600 and 5 × 3600 = 18000.
        Assert.Equal((600, 18000), (s.lstTSEntry[0].Total, s.lstTSEntry[1].Total));
        // The coupling lasts 600 + 18000 = 18600 s. Only the entry that is not fast-forwarded
        // counts as run time (600), the fast-forwarded one counts as sleep time (18000), and there
        // are 10 + 5 = 15 steps.
        Assert.Equal((18600.0, 600.0, 18000.0, 15), (s.CouplingDuration, s.GetRunTimeDuration(), s.GetSleepTimeDuration(), s.TimeStepCount()));
        var steps = new WellControlData(wc, s.lstTSEntry.ToList());
        // The 15 steps plus time 0 give 16 keys: 0, 60 … 600 at index 10, then 600 + 3600k up to
        // 18600.
        Assert.Equal(16, steps.sortPITime.Count);
        // The flag is false at 540 and true at 600, the key where the fast-forwarded entry begins.
        Assert.Equal((540.0, false, 600.0, true, 18600.0), (steps.sortPITime.Keys[9], steps.sortPITime.Values[9], steps.sortPITime.Keys[10], steps.sortPITime.Values[10], steps.sortPITime.Keys[15]));
        // There is one BHP slot per time key.
        Assert.Equal((16, 1), (steps.BHP.Length, steps.lstPIResPTs.Count));
    }

    [Fact]
    public void CONSTSConvertEveryUnitTheEngineUses()
    {
        // The engine's pressure unit reads 1 bar as 100. Unit names match regardless of case, as
        // "pa", "KPA" and "k" show.
        Assert.Equal(100, CONSTS.singlePressureConversion(1, "bar", CONSTS.cfPUnit), 9);
        Assert.Equal(101.325, CONSTS.singlePressureConversion(101325, "pa", "kPa"), 9);
        Assert.Equal(1.5, CONSTS.singlePressureConversion(150, "KPA", "bar"), 9);
        Assert.Equal(6.894757, CONSTS.singlePressureConversion(1, "psi", "kPa"), 6);
        Assert.Equal(26.85, CONSTS.singleTemperatureConversion(300, "k", CONSTS.cfTUnit), 9);
        Assert.Equal(100, CONSTS.singleTemperatureConversion(212, "F", "C"), 5);
        Assert.Equal(300, CONSTS.singleTemperatureConversion(26.85, "C", "k"), 9);
        // 1 m3/day is 35.3147 ft3 spread over 24 hours.
        Assert.Equal(35.3147 / 24, CONSTS.vRateConversion(1, "m3", "day", "ft3", "hr"), 4);
        Assert.Equal(1000, CONSTS.multiUnitConversion(1000, CONSTS.cfSTGUnit, "m3/day"), 9);
        Assert.Equal(0.0624280, CONSTS.multiUnitConversion(1, "kg/m3", "lb/ft3"), 6);
        // Going from kg/m/day/kPa to kg/m/s/Pa divides by 86400 s/day and by 1000 Pa/kPa.
        Assert.Equal(1 / 86400e3, CONSTS.multiUnitConversion(1, "kg/m/day/kpa", "kg/m/s/pa"), 15);
        // lenToMFactor gives the value in metres: 1 ft is 0.3048, 1500 mm is 1.5, and metres stay
        // unchanged.
        Assert.Equal(0.3048, CONSTS.lenToMFactor(1, "ft"), 9);
        Assert.Equal(1.5, CONSTS.lenToMFactor(1500, "mm"), 9);
        Assert.Equal(2, CONSTS.lenToMFactor(2, "m"));
        // An unknown unit leaves the value as given, for single and compound units alike.
        Assert.Equal(7, CONSTS.singlePressureConversion(7, "furlong", "kPa"));
        Assert.Equal(7, CONSTS.multiUnitConversion(7, "furlong/day", "m/day"));
    }

    [Fact]
    public void ReactivePropertyOfTheSettingsNotifiesItsObservers()
    {
        var s = new ControllerSettings();
        var seen = new List<int>();
        // WhenAnyValue sends the current value 0 first, and setting 5 twice is seen once, so the
        // list is 0, 5, 9. Disposing the subscription ends the notifications.
        using (s.WhenAnyValue(x => x.MaxTimeSteps).Subscribe(seen.Add))
        {
            s.MaxTimeSteps = 5;
            s.MaxTimeSteps = 5;
            s.MaxTimeSteps = 9;
        }
        Assert.Equal(new[] { 0, 5, 9 }, seen);
    }
}
