/*
 * Starts an external executable without a window, passing arguments built from a format string and
 * an optional file, and can block until it exits.
 */
using System.Diagnostics;

namespace cmostx.connections.shared;

public static class CmostLaunchProcess
{
    public static void LaunchProcess(string syvoliaExeName, string argumentFormat,
        string fileName = "", bool waitForProcessExit = false) {
        if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName)) {
            throw new Exception($"File ({fileName}) does not exist.");
        }

        // The file name fills the {0} slot, e.g. format "-f {0}" with "a.dat" gives "-f a.dat";
        // with no file name the slot becomes empty.
        var syvoliaExeArguments = string.Format(argumentFormat, fileName);

        using var process = new Process
        {
            StartInfo = {
                UseShellExecute = false,
                CreateNoWindow = true,
                FileName = $"\"{syvoliaExeName}\"",
                Arguments = syvoliaExeArguments,
                RedirectStandardOutput = false,
                Verb = "runas"
            }
        };

        process.Start();
        if (waitForProcessExit) {
            process.WaitForExit();
        }
    }
}
