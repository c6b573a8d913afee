/*
 * Enumerations selecting how jobs reach schedulers, and dataset time units.
 */
namespace cmostx.connections.legacy;

public enum CmostSchedulerMode
{
    JobServiceOnly,
    LauncherOnly,
    JobServiceOrLauncher
}

public enum DatasetTimeUnits
{
    day,
    hr,
    min,
    yr
}
