/*
 * Describes a job scheduler on a host computer and decides whether it may run work right now. Each
 * property setter stores a new value and calls notifyPropertyChanged only when the value differs.
 * It passes the running setter method, as reported by MethodBase.GetCurrentMethod. The public
 * constructor assigns through these setters, so notifications fire while it runs.
 * CheckIsWorkingTime combines Active with WorkPlan and the local clock.
 */
using System.ComponentModel;
using System.Reflection;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;

public class Scheduler : CmostRootObject
{
    private string schedulerName = String.Empty;
    private string schedulerType = string.Empty;

    private bool active;

    /// <summary>
    /// Defaults to one job at a time; the setter keeps the value non-negative.
    /// </summary>
    private int maxConcurrentJobs = 1;
    private int maxNFailedJobs = 25;

    private WorkPlans workPlan;
    private CmostJobPriority jobPriority;

    private string addlSchedulerSubmitSwitches = String.Empty;

    private string computerName = String.Empty;

    /// <summary>
    /// Used for deserialization; leaves the fields at their initial values.
    /// </summary>
    private Scheduler() {
        //deserialization
    }

    /// <summary>
    /// Active is not set here, so a new scheduler starts inactive and CheckIsWorkingTime returns
    /// false until it is switched on.
    /// </summary>
    public Scheduler(string schName, string schType, string hostComputer, string addSwitches) {
        SchedulerName = schName;
        SchedulerType = schType;
        ComputerName = hostComputer;
        AddlSchedulerSubmitSwitches = addSwitches;
    }

    [DisplayName("Active")]
    [NeedDataGridViewColumn(40)]
    public bool Active {
        get => active;
        set {
            if (value != active) {
                active = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [ReadOnly(true)]
    [DisplayName("Scheduler Name")]
    [NeedDataGridViewColumn(100)]
    public string SchedulerName {
        get => schedulerName;
        set {
            if (value != schedulerName) {
                schedulerName = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [ReadOnly(true)]
    [DisplayName("Scheduler Type")]
    [NeedDataGridViewColumn(100)]
    public string SchedulerType {
        get => schedulerType;
        set {
            if (value != schedulerType) {
                schedulerType = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [DisplayName("Max Concurrent Jobs")]
    [NeedDataGridViewColumn(100)]
    public int MaxConcurrentJobs {
        get => maxConcurrentJobs;
        set {
            // A negative value is ignored without error, leaving the old limit in place; zero is
            // accepted.
            if (value != maxConcurrentJobs && value >= 0) {
                maxConcurrentJobs = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [DisplayName("Max Failed Jobs")]
    [NeedDataGridViewColumn(80)]
    public int MaxNFailedJobs {
        get => maxNFailedJobs;
        set {
            // Values below 5 are ignored without error, e.g. setting 3 keeps the current limit,
            // which is 25 by default.
            if (value != maxNFailedJobs && value >= 5) {
                maxNFailedJobs = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [DisplayName("Work Plan")]
    [NeedDataGridViewColumn(100)]
    public WorkPlans WorkPlan {
        get => workPlan;
        set {
            if (value != workPlan) {
                workPlan = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [DisplayName("Job Priority")]
    [NeedDataGridViewColumn(60)]
    public CmostJobPriority JobPriority {
        get => jobPriority;
        set {
            if (value != jobPriority) {
                jobPriority = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [DisplayName("Additional Switches")]
    [NeedDataGridViewColumn(130)]
    public string AddlSchedulerSubmitSwitches {
        get => addlSchedulerSubmitSwitches;
        set {
            if (value != addlSchedulerSubmitSwitches) {
                addlSchedulerSubmitSwitches = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    [ReadOnly(true)]
    [DisplayName("Host Computer")]
    [NeedDataGridViewColumn(80)]
    public string ComputerName {
        get => computerName;
        set {
            if (value != computerName) {
                computerName = value;
                notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
        }
    }

    /// <summary>
    /// True only when the scheduler name matches "Local" through CmostEqualsIgnoreCase.
    /// </summary>
    public bool IsLocal => SchedulerName.CmostEqualsIgnoreCase("Local");

    public bool CheckIsWorkingTime() {
        if (!Active) {
            return false;
        }

        if (WorkPlan == WorkPlans.AllTime) {
            return true;
        }

        // Uses local time, so the weekday and hour follow the machine's time zone.
        var now = DateTime.Now;
        if (WorkPlan == WorkPlans.Weekends) {
            if (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday) {
                return true;
            }

            return false;
        }

        if (WorkPlan == WorkPlans.EveningsWeekends) {
            if (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday) {
                return true;
            }

            // Covers hours 0 to 6 and 20 to 23, e.g. 06:59 counts as evening, while 07:00 and
            // 19:59 do not.
            if (now.Hour is <= 6 or >= 20) {
                return true;
            }

            return false;
        }

        // Any WorkPlan other than the three handled above counts as working time.
        return true;
    }
}
