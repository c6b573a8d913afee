using System;
using System.Collections.Generic;
using System.IO;
using ResultsApiCS;

namespace cmostx.connections.legacy
{
    /// <summary>
    /// Points a results project at an experiment's sr3 file by replacing one of its sr3 entries.
    /// </summary>
    public static class CmostResultsHelper
    {
        public static void PrepareResultsForExperiment(string resultsFullPath,
                                                       string baseCaseSr3FullPath,
                                                       string experimentSr3FullPath)
        {
            // If there is no path or no such file, nothing is done and no project is opened.
            if (string.IsNullOrEmpty(resultsFullPath))
            {
                return;
            }

            if (!File.Exists(resultsFullPath))
            {
                return;
            }

            Project project = null;
            try
            {
                project = new Project();
                project.Open(resultsFullPath, string.Empty, false);

                List<HandleTextPair> pairs = project.GetProjectFiles();
                var sr3Pairs = new List<HandleTextPair>();
                foreach (HandleTextPair hTextPair in pairs)
                {
                    if (string.IsNullOrEmpty(hTextPair.Text))
                    {
                        continue;
                    }
                    // Only entries whose text ends in .sr3, in any letter case, are considered for
                    // replacement.
                    if (!Path.GetExtension(hTextPair.Text)?.Equals(".sr3",
                                                  StringComparison.InvariantCultureIgnoreCase) ?? true)
                    {
                        continue;
                    }

                    sr3Pairs.Add(hTextPair);
                }

                if (sr3Pairs.Count <= 0)
                {
                    return;
                }

                // With exactly one sr3 entry, that entry is the one replaced.
                if (sr3Pairs.Count == 1)
                {
                    // 100% sure the file will be the project base case sr3
                    project.ReplaceFile((int)sr3Pairs[0].Handle, experimentSr3FullPath, false);
                    return;
                }

                //the project base case sr3 could be already replaced. In this case, we could not tell visually from the Results
                //we could only tell by comparing the content but this might take very long time
                //The robust solution is to explicitly define in the project where the base case file is
                if (IsSr3FileInResultsProject(sr3Pairs, experimentSr3FullPath))
                {
                    return;
                }

                // Picks the first entry that is not the base case; if all entries match the base
                // case, the first entry is used.
                HandleTextPair pick = sr3Pairs[0];
                foreach (HandleTextPair textPair in sr3Pairs)
                {
                    if (textPair.Text.Equals(baseCaseSr3FullPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    pick = textPair;
                    break;
                }

                // not the best solution, the real base case might be modified or replaced already
                project.ReplaceFile((int)pick.Handle, experimentSr3FullPath, false);
            }
            finally
            {
                // Saves and closes even when an exception is thrown, so any replacement made
                // before the error is kept. The project is closed even when saving fails.
                try { project?.Save(); }
                finally { project?.Close(); }
            }
        }

        private static bool IsSr3FileInResultsProject(List<HandleTextPair> pairs, string fileName)
        {
            if (pairs == null || string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            foreach (HandleTextPair textPair in pairs)
            {
                if (textPair.Text.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
