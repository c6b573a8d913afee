using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class StringUtilities
    {
        public static string GetRandomNumericString(int numDigits)
        {
            Random random = RandomService.NextRandom();
            return new string(Enumerable.Range(0, numDigits).Select(i => (char)('0' + random.Next(10))).ToArray());
        }

        /// <summary>
        /// Plain text replacement of every key by its value, in every line.
        /// </summary>
        public static string[] ReplaceStrings(string[] lines, Dictionary<string, string> replacements)
        {
            return lines.Select(line => replacements.Aggregate(line, (current, kv) => current.Replace(kv.Key, kv.Value))).ToArray();
        }

        /// <summary>
        /// Searches the installation under SYVOLIA_HOME for the executable; of several versions the
        /// highest version folder wins. Empty when none is installed.
        /// </summary>
        public static string GetSyvoliaExeFullPathForTheLatestVersion(string exeName)
        {
            string home = Environment.GetEnvironmentVariable(Constants.SYVOLIAHome);
            if (string.IsNullOrEmpty(home) || !Directory.Exists(home))
            {
                return string.Empty;
            }

            return Directory.EnumerateFiles(home, "*", SearchOption.AllDirectories)
                .Where(file => Path.GetFileName(file).CmostEqualsIgnoreCase(exeName))
                .OrderByDescending(file => file, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The name of a copy made for another origin: the old origin name inside the name is
        /// swapped for the new one, or else the new one is appended.
        /// </summary>
        public static string GetNewNameWithMeaning(string name, string oldOriginName, string newOriginName)
        {
            string newName = !string.IsNullOrEmpty(oldOriginName) && name.CmostContainsIgnoreCase(oldOriginName)
                ? name.Replace(oldOriginName, newOriginName, StringComparison.OrdinalIgnoreCase)
                : name + "_" + newOriginName;
            return newName.CmostGetValidName();
        }
    }
}
