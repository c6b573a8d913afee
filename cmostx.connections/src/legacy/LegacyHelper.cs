/*
 * Converts between simulator executable names and version strings, and scans the local install
 * folder for the versions it holds. Version text is a four-digit major, a dot and a two-digit
 * minor. Exe names join the two parts without the dot, and the scan puts the dot back after the
 * fourth character. The latest-version lookup relies on the scan returning versions newest first.
 */
using System.Globalization;
using SYVOLIA.CmostPlus.Basics;
using cmostx.connections.shared;

namespace cmostx.connections.legacy;

public static class LegacyHelper
{
    public static string GetSimulatorVersionFromExeFile(string exePath)
    {
        if (string.IsNullOrEmpty(exePath))
        {
            return string.Empty;
        }

        short major = 0;
        short minor = 0;
        string revision = string.Empty;
        string extension = string.Empty;
        var getVersionSuccessful = true;
        // Fills the ref arguments from the executable; when this fails the flag comes back false,
        // and the raw path is returned instead of a version.
        SYVOLIAJobServiceHelper.GetProductName(exePath, string.Empty, ref major, ref minor, ref revision, ref extension,
            ref getVersionSuccessful);
        if (getVersionSuccessful)
        {
            // Zero-padded invariant formatting: major 2023 and minor 1 give "2023.01", before any
            // extension is appended.
            var majorMinor = $"{major.ToString("D4", CultureInfo.InvariantCulture.NumberFormat)}.{minor.ToString("D2", CultureInfo.InvariantCulture.NumberFormat)}";
            return string.IsNullOrEmpty(extension) ? majorMinor : majorMinor + extension;
        }

        return exePath;
    }

    /// <summary>
    /// For simulator = mx and simulatorversion = "2023.1" --> return = "mx20231.exe"
    /// </summary>
    public static string GetSimulatorExeFileFromVersion(Simulator simulator, string simulatorVersion)
    {
        string exePrefix = simulator switch
        {
            Simulator.IMEX => "mx",
            Simulator.GEM => "gm",
            Simulator.STARS => "st",
            _ => string.Empty
        };
        // Trim throws on null, so the caller must pass a string; a blank version yields just the
        // prefix, such as "mx.exe", and an unlisted simulator gives an empty prefix.
        simulatorVersion = simulatorVersion.Trim();
        if (string.IsNullOrEmpty(simulatorVersion))
        {
            return exePrefix + ".exe";
        }

        var withoutDot = simulatorVersion.Replace(".", string.Empty);
        return exePrefix + withoutDot + ".exe";
    }

    /// <summary>
    /// Lists distinct versions found under SYVOLIA_HOME, newest first. The list is empty if SYVOLIA_HOME is
    /// unset or missing.
    /// </summary>
    public static List<string> GetSimulatorVersionsInLocalMachine(Simulator simulator)
    {
        var syvoliaHome = Environment.GetEnvironmentVariable(Constants.SYVOLIAHome);
        var wildCard = simulator switch
        {
            Simulator.IMEX => "mx*.exe",
            Simulator.GEM => "gm*.exe",
            Simulator.STARS => "st*.exe",
            _ => "mx*.exe"
        };
        var versions = new List<string>();
        if (syvoliaHome != null && Directory.Exists(syvoliaHome))
        {
            foreach (var exePath in Directory.GetFiles(syvoliaHome, wildCard, SearchOption.AllDirectories))
            {
                // Drops the two-letter prefix; a six-character remainder such as "202310" becomes
                // "2023.10", and anything else is kept as it is.
                var versionWithoutPrefix = Path.GetFileNameWithoutExtension(exePath).Substring(2);
                var versionStandardFormat = versionWithoutPrefix.Length == 6
                    ? versionWithoutPrefix.Insert(4, ".")
                    : versionWithoutPrefix;
                // The same version can sit in several subfolders; only its first occurrence is
                // kept.
                if (!versions.Contains(versionStandardFormat))
                {
                    versions.Add(versionStandardFormat);
                }
            }
        }

        // Sorting and then reversing gives descending string order, so "2024.01" comes before
        // "2023.10".
        versions.Sort();
        versions.Reverse();
        return versions;
    }

    public static string GetLatestSimulatorVersionInLocalMachine(Simulator simulator)
    {
        var versions = GetSimulatorVersionsInLocalMachine(simulator);
        if (versions.Count < 1)
        {
            return string.Empty;
        }

        return versions[0];
    }
}
