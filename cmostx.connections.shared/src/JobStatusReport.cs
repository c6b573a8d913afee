/*
 * Snapshot of a job as seen by a scheduler; SyvoliaJob.UpdateJobStartAndFinishTime reads its UTC
 * start and finish times.
 */
namespace cmostx.connections.shared;

public class JobStatusReport
{
    public string ExecutingComputer { get; set; } = null!;

    public string StatusFromScheduler { get; set; } = null!;

    public string StatusMessageFromScheduler { get; set; } = null!;

    public JobStatusBrief BriefStatus { get; set; }

    public DateTime StartTimeUtc { get; set; }

    public DateTime FinishTimeUtc { get; set; }
}
