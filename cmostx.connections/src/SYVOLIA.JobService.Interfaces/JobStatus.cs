/*
 * A job's state; the default value 0 is Queued.
 */
namespace SYVOLIA.JobService.Interfaces;

public enum JobStatus
{
    Queued,
    Running,
    Error,
    Finished,
    FinishedWithError,
    LauncherDatabaseError
}
