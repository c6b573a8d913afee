using System.Diagnostics;

namespace cmostx.connections.legacy;

/// <summary>
/// Helpers of the job service: which scheduler to use, and the product version of a simulator
/// executable.
/// </summary>
public static class SYVOLIAJobServiceHelper
{
    public enum SchedulerMode
    {
        JobServiceOnly,
        LauncherOnly,
        JobServiceThenLauncher
    }

    /// <summary>
    /// Reads the product version of an executable file. success is false when the file is absent
    /// or carries no version.
    /// </summary>
    public static void GetProductName(string exePath, string productName, ref short major, ref short minor,
        ref string revision, ref string extension, ref bool success)
    {
        success = File.Exists(exePath);
        if (!success) { return; }
        var info = FileVersionInfo.GetVersionInfo(exePath);
        major = (short)info.ProductMajorPart;
        minor = (short)info.ProductMinorPart;
        revision = info.ProductBuildPart.ToString();
        extension = string.Empty;
        success = info.ProductMajorPart > 0;
    }
}
