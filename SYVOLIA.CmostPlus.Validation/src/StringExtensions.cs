/*
 * Provides the string checks behind the file and folder attributes. CmostIsValidPath is the base
 * character check that the others call first. CmostIsValidFileName isolates the last segment of a
 * rooted path before testing file-name characters. CmostIsValidDirectory, CmostIsFileExists and
 * CmostIsValidFullPath build on these with file-system lookups. Directory existence is checked on
 * a worker task with a five-second limit, and the callers block on its result.
 */
using System.IO;
using System.Threading.Tasks;

namespace SYVOLIA.CmostPlus.Validation
{
    public static class StringExtensions
    {
        /// <summary>
        /// BackSlash[0] is the char form of this string, used as a separator.
        /// </summary>
        private const string BackSlash = @"\";

        public static bool CmostIsValidFileName(this string testString)
        {
            if (string.IsNullOrEmpty(testString))
            {
                return false;
            }

            if (!testString.CmostIsValidPath())
            {
                return false;
            }

            var directoryName = string.Empty;
            var fileName = string.Empty;

            try
            {
                // For a rooted path, the directory part is cut out of the trimmed text to leave
                // the final segment; a directory equal to a lone backslash is skipped.
                if (Path.IsPathRooted(testString.Trim()))
                {
                    directoryName = Path.GetDirectoryName(testString.Trim());
                    if (!directoryName.CmostIsRelativePath())
                    {
                        var pathString = testString.Trim();
                        if (directoryName != null)
                        {
                            pathString = pathString.Remove(pathString.IndexOf(directoryName,
                                System.StringComparison.Ordinal), directoryName.Length);
                            pathString = pathString.Trim();
                        }

                        // For example, with "C:\data\a.txt" the directory is "C:\data", which
                        // leaves "\a.txt"; the separator is at index 0, so it is removed, giving
                        // "a.txt".
                        var separatorIndex = pathString.IndexOfAny(new[] { BackSlash[0], Path.DirectorySeparatorChar });
                        fileName = separatorIndex != 0 ? pathString : pathString.Remove(separatorIndex, 1);
                    }
                }

                // Unrooted input, or rooted input that yielded nothing, is tested whole, so a
                // relative path containing a separator fails as a file name.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = testString.Trim();
                }

                var invalid = Path.GetInvalidFileNameChars();
                if (fileName.IndexOfAny(invalid) >= 0)
                {
                    return false;
                }
            }
            catch (System.ArgumentException) // This is here because we call Path.WhateverThere
            {
                return false;
            }

            return testString.CmostIsValidFileNameAndPathForExtraCharacters();
        }

        public static bool CmostIsValidPath(this string testString)
        {
            // Whitespace-only input is rejected.
            if (string.IsNullOrEmpty(testString.Trim()))
            {
                return false;
            }

            var invalid = Path.GetInvalidPathChars();
            // Both the platform's invalid path characters and the extra character set must be
            // absent.
            return (testString.IndexOfAny(invalid) < 0) && testString.CmostIsValidFileNameAndPathForExtraCharacters();
        }

        public static bool CmostIsValidDirectory(this string testString, bool isAllowRelativePath)
        {
            if (!testString.CmostIsValidPath())
            {
                return false;
            }

            // Only rooted input yields a directory; for unrooted input path stays empty and the
            // check returns false.
            var path = string.Empty;
            if (Path.IsPathRooted(testString.Trim()))
            {
                path = Path.GetDirectoryName(testString.Trim());
            }

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (!path.CmostIsValidPath())
            {
                return false;
            }

            // A directory equal to a lone backslash counts as relative, and is rejected unless
            // isAllowRelativePath is true.
            if (!isAllowRelativePath && path.CmostIsRelativePath())
            {
                return false;
            }

            // .Result blocks on the timed lookup.
            if (!CmostDoesDirectoryExist(path).Result)
            {
                return false;
            }

            return true;
        }

        public static async Task<bool> CmostDoesDirectoryExist(string path)
        {
            // Directory.Exists runs on a pool thread. If it has not finished within 5000 ms, false
            // is returned and the task is left to finish on its own.
            var dirTask = Task.Run(() => Directory.Exists(path));
            await Task.WhenAny(dirTask,
                Task.Delay(5000)).ConfigureAwait(false);
            return dirTask.IsCompleted && dirTask.Result;
        }

        public static bool CmostIsRelativePath(this string testString)
        {
            // True only when the string is exactly one backslash.
            return string.Compare(testString, BackSlash, System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool CmostIsFileExists(this string testString)
        {
            if (string.IsNullOrEmpty(testString.Trim()))
            {
                return false;
            }

            if (!testString.CmostIsValidFileName())
            {
                return false;
            }

            // File.Exists receives the untrimmed string, while the name checks above partly work
            // on trimmed text.
            return File.Exists(testString);
        }

        public static bool CmostIsValidFullPath(this string testString, bool isAllowRelativePath)
        {
            // Both an existing parent directory and a valid final segment are needed.
            return testString.CmostIsValidDirectory(isAllowRelativePath) && testString.CmostIsValidFileName(); 
        }

        private static bool CmostIsValidFileNameAndPathForExtraCharacters(this string testString)
        {
            // Where the directory separator is '/', it is dropped from this set and so allowed;
            // elsewhere '/' is rejected along with the wildcards, angle brackets, quote and pipe.
            var invalid = new[] { '/', '*', '?', '<', '>', '\"', '|' }.Where(c => c != Path.DirectorySeparatorChar).ToArray();
            return testString.IndexOfAny(invalid) < 0;
        }
    }
}
