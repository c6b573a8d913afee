/*
 * Static entry points for listing schedulers and for submitting, polling, killing and clearing
 * jobs. Each one gets the shared NestAgent through getSyvoliaJobService and forwards the call to
 * it. GetSchedulers turns any failure into one exception carrying a three-line message. The other
 * operations catch every exception and report it through an out error string, which is empty on
 * success; where a value is expected they return -1 or null. The mode argument picks the wording
 * of names and messages.
 */
using SYVOLIA.CmostPlus.Exceptions;
using SYVOLIA.JobService.Interfaces;
using cmostx.connections.shared;

namespace cmostx.connections.legacy;

public static class LegacyJobServices
{
    public static string GetJobServiceName(CmostSchedulerMode mode)
    {
        // Getting the agent can launch the local service process as a side effect.
        if (getSyvoliaJobService(mode) != null)
        {
            return "(SYVOLIA Nest)";
        }

        return mode switch
        {
            CmostSchedulerMode.JobServiceOnly => "(SYVOLIAJobService)",
            CmostSchedulerMode.LauncherOnly => "(Launcher)",
            CmostSchedulerMode.JobServiceOrLauncher => "(Launcher or SYVOLIAJobService)",
            _ => "(Launcher or SYVOLIAJobService)"
        };
    }

    public static Scheduler[] GetSchedulers(CmostSchedulerMode mode)
    {
        SchedulerInfo[] schedulerInfos;
        // Connection or launch failures here are caught without inspection and replaced by a
        // message naming the service that the mode expects on this machine.
        try
        {
            schedulerInfos = getSyvoliaJobService(mode).GetAllSchedulerInfo();
        }
        catch
        {
            var serviceName = mode switch
            {
                CmostSchedulerMode.JobServiceOnly => "SYVOLIA Job Service",
                CmostSchedulerMode.LauncherOnly => "Launcher Embedded Mode",
                _ => "SYVOLIA Job Service or Launcher Embedded Mode"
            };
            var line1 = $"Cannot connect to {serviceName}.";
            var line2 = $"{serviceName} should be running on {Environment.MachineName}.";
            var line3 =
                $"If you want to let CMOST AI submit jobs to schedulers in SYVOLIA Job Service, please start SYVOLIA Job Service.";
            line3 += Environment.NewLine +
                     "If you want to let CMOST AI submit jobs to schedulers in Launcher, please start Launcher in Embedded Mode.";
            line3 += Environment.NewLine +
                     "Refer to the Troubleshooting section of CMOST AI User's Manual for details.";
            throw new SYVOLIACannotGetSchedulerInfoException(line1, line2, line3);
        }

        // Schedulers flagged ManagedByQueen are left out; each remaining entry is copied into a
        // Scheduler with its name, type, address and extra submit switches.
        return schedulerInfos.Where(x => !x.ManagedByQueen)
            .Select(x => new Scheduler(x.Name, x.Type, x.Address, x.AddlSubmitSwitches)).ToArray();
    }

    public static int SubmitJob(CmostSchedulerMode mode, JobSubmitInfo submitInfo, out string error)
    {
        try
        {
            var jobStatusInfo = getSyvoliaJobService(mode).AddJob(submitInfo);
            error = string.Empty;
            return jobStatusInfo.ID;
        }
        catch (Exception e)
        {
            // The message embeds the full exception text, stack trace included, and -1 marks a
            // failed submit; failures include an unreadable input file or an unknown exe prefix
            // raised inside NestAgent.AddJob.
            error = $"Failed to submit job because of exception: {e}";
            return -1;
        }
    }

    public static JobStatusInfo? GetJobStatusInfo(CmostSchedulerMode mode, int launcherJobID, out string error)
    {
        try
        {
            var jobStatusInfo = getSyvoliaJobService(mode).GetJobStatusInfo(launcherJobID);
            error = string.Empty;
            return jobStatusInfo;
        }
        catch (Exception e)
        {
            // A status value that the agent cannot map also ends up here, as null.
            error = $"Failed to get job status info because of exception: {e}";
            return null;
        }
    }

    public static void KillImmediately(CmostSchedulerMode mode, int launcherJobID, out string error)
    {
        try
        {
            getSyvoliaJobService(mode).KillImmediately(launcherJobID);
            error = string.Empty;
        }
        catch (Exception e)
        {
            error = $"Failed to kill job because of exception: {e}";
        }
    }

    public static void ClearJobRecord(CmostSchedulerMode mode, int launcherJobID, out string error)
    {
        try
        {
            getSyvoliaJobService(mode).ClearJobRecord(launcherJobID, false);
            error = string.Empty;
        }
        catch (Exception e)
        {
            error = $"Failed to clear job record because of exception: {e}";
        }
    }

    public static JobPriority GetLauncherJobPriority(CmostJobPriority priority)
    {
        // Unlisted priorities fall back to Normal.
        return priority switch
        {
            CmostJobPriority.Low => JobPriority.Low,
            CmostJobPriority.Normal => JobPriority.Normal,
            CmostJobPriority.High => JobPriority.High,
            _ => JobPriority.Normal
        };
    }

    /// <summary>
    /// Returns the single process-wide agent created by NestAgent.ConnectToNest.
    /// </summary>
    private static NestAgent getSyvoliaJobService(CmostSchedulerMode mode)
    {
        var jobServiceMode = mode switch
        {
            CmostSchedulerMode.JobServiceOnly => SYVOLIAJobServiceHelper.SchedulerMode.JobServiceOnly,
            CmostSchedulerMode.LauncherOnly => SYVOLIAJobServiceHelper.SchedulerMode.LauncherOnly,
            CmostSchedulerMode.JobServiceOrLauncher => SYVOLIAJobServiceHelper.SchedulerMode.JobServiceThenLauncher,
            _ => SYVOLIAJobServiceHelper.SchedulerMode.JobServiceOnly
        };
        return NestAgent.ConnectToNest();
    }
}
