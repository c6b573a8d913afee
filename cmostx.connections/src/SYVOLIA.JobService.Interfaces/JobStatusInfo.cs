namespace SYVOLIA.JobService.Interfaces;

/// <summary>
/// A submitted job as the job service reports it: its ID and, once known, where and how it runs.
/// </summary>
public class JobStatusInfo
{
    public int ID { get; set; }
    public string ExecutingComputer { get; set; }
    public JobStatus Status { get; set; }
    public string StatusMessage { get; set; }
    public DateTime ZuluTimeStarted { get; set; }
    public DateTime ZuluTimeFinished { get; set; }
}
