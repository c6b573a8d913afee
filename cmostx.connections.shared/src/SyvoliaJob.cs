/*
 * Tracks one submitted simulation job: its handle, scheduler, derived case, status and the submit,
 * start and finish times. Each time uses Constants.UndefinedJobTimeUtc to mean "not yet known",
 * and the matching display string is then empty rather than a formatted local time. Scheduler
 * reports fill in start and finish through UpdateJobStartAndFinishTime. The filled times then
 * drive the run-time checks.
 */
using System.ComponentModel;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;

public class SyvoliaJob
{
    public JobHandle Handle { get; set; } = null!;

    [ReadOnly(true)]
    [DisplayName("Experiment")]
    [NeedDataGridViewColumn(80)]
    public int ExperimentID { get; set; }

    public Simulator SimulatorName { get; set; }

    public string SimulatorVersion { get; set; } = null!;

    public double MaxJobRunTimeHours { get; set; }

    [ReadOnly(true)]
    [DisplayName("LauncherID")]
    [NeedDataGridViewColumn(80)]
    public int LauncherJobID { get; set; }

    [ReadOnly(true)]
    [DisplayName("Execution Node")]
    [NeedDataGridViewColumn(100)]
    public string ExecNode { get; set; } = string.Empty;

    [ReadOnly(true)]
    [DisplayName("Scheduler")]
    [NeedDataGridViewColumn(100)]
    public string SchedulerName { get; set; } = null!;

    [ReadOnly(true)]
    [DisplayName("Launcher Status")]
    [NeedDataGridViewColumn(100)]
    public string LauncherJobStatus { get; set; } = string.Empty;

    [ReadOnly(true)]
    [DisplayName("Derived Case Name")]
    [NeedDataGridViewColumn(100)]
    public string DerivedCaseName { get; set; } = null!;

    /// <summary>
    /// The part of DerivedCaseName after its last directory separator, e.g. "runs/caseA" gives
    /// "caseA".
    /// </summary>
    public string JobName => Path.GetFileName(DerivedCaseName);

    public int UpdateStatusFailureCount { get; set; }

    public CmostJobStatus Status { get; set; }
    public DerivedCaseResultStatus ResultStatus { get; set; }

    public bool DerivedCaseDeleted { get; set; }

    public string CloudJobID { get; set; } = null!;

    public string DatasetRelativePath { get; set; } = null!;

    public DateTime SubmittedTimeUtc { get; set; } = Constants.UndefinedJobTimeUtc;

    [ReadOnly(true)]
    [DisplayName("Submitted At")]
    [NeedDataGridViewColumn(100)]
    public string SubmittedTimeString => SubmittedTimeUtc == Constants.UndefinedJobTimeUtc ? "" : SubmittedTimeUtc.ToLocalTime().CmostToIsoFormat(true);

    public DateTime StartedTimeUtc { get; set; } = Constants.UndefinedJobTimeUtc;

    [ReadOnly(true)]
    [DisplayName("Started At")]
    [NeedDataGridViewColumn(100)]
    public string StartedTimeString => StartedTimeUtc == Constants.UndefinedJobTimeUtc ? "" : StartedTimeUtc.ToLocalTime().CmostToIsoFormat(true);

    public DateTime FinishedTimeUtc { get; set; } = Constants.UndefinedJobTimeUtc;

    [ReadOnly(true)]
    [DisplayName("Finished At")]
    [NeedDataGridViewColumn(100)]
    public string FinishedTimeString => FinishedTimeUtc == Constants.UndefinedJobTimeUtc ? "" : FinishedTimeUtc.ToLocalTime().CmostToIsoFormat(true);

    [ReadOnly(true)]
    public double RunTimeSeconds => getRunTimeInSeconds();

    [ReadOnly(true)]
    [DisplayName("Status")]
    [NeedDataGridViewColumn(80)]
    public string JobStatusString => Status.ToString();

    [ReadOnly(true)]
    [DisplayName("Result Status")]
    [NeedDataGridViewColumn(100)]
    public string ResultStatusString => ResultStatus.ToString();

    public string ResultStatusInfo { get; set; } = string.Empty;

    /// <summary>
    /// A job that has finished but whose result has not yet been classified.
    /// </summary>
    public bool IsFinishedUnprocessed => Status == CmostJobStatus.Finished && ResultStatus == DerivedCaseResultStatus.Unknown;

    /// <summary>
    /// Each time is set only once: while it is still undefined, and only if the reported value lies
    /// between submission and now. An out-of-range value is dropped, and the next report gets
    /// another chance.
    /// </summary>
    public void UpdateJobStartAndFinishTime(JobStatusReport report) {
        if (StartedTimeUtc == Constants.UndefinedJobTimeUtc) {
            if (report.StartTimeUtc >= SubmittedTimeUtc && report.StartTimeUtc <= DateTime.UtcNow) {
                StartedTimeUtc = report.StartTimeUtc;
            }
        }

        if (FinishedTimeUtc == Constants.UndefinedJobTimeUtc) {
            if (report.FinishTimeUtc >= SubmittedTimeUtc && report.FinishTimeUtc <= DateTime.UtcNow) {
                FinishedTimeUtc = report.FinishTimeUtc;
            }
        }
    }

    /// <summary>
    /// Measured from start to finish, not from submission, e.g. start 10:00 and finish 13:30 give
    /// 3.5 hours, which exceeds a 3-hour limit. Unfinished jobs or missing times return false.
    /// </summary>
    public bool ExceedMaxRunTime() {
        if (Status == CmostJobStatus.Finished && StartedTimeUtc != Constants.UndefinedJobTimeUtc && FinishedTimeUtc != Constants.UndefinedJobTimeUtc) {
            var runTimeHours = (FinishedTimeUtc - StartedTimeUtc).TotalHours;
            if (runTimeHours > MaxJobRunTimeHours) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Measured from submission, so time before the start is included; the result is NaN when
    /// either time is undefined.
    /// </summary>
    private double getRunTimeInSeconds() {
        if (SubmittedTimeUtc == Constants.UndefinedJobTimeUtc || FinishedTimeUtc == Constants.UndefinedJobTimeUtc) {
            return double.NaN;
        }

        // Adding double.Epsilon leaves any nonzero duration unchanged but turns an exact zero into
        // the smallest positive double.
        return (FinishedTimeUtc - SubmittedTimeUtc).TotalSeconds + double.Epsilon;
    }
}
