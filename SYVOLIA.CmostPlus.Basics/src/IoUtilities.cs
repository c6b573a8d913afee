/*
 * Static helpers over System.IO for simulation runs, with no shared state; file system errors pass
 * to the caller, except where a missing folder or file is checked first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class IoUtilities
    {
        public static DateTime GetFileLastWriteTimeUtc(string fileFullPath)
        {
            return File.GetLastWriteTimeUtc(fileFullPath);
        }

        /// <summary>
        /// The files of one simulation run: every file in the folder with the same base name, of
        /// any extension.
        /// </summary>
        public static List<string> GetAllSyvoliaSimulationFiles(string baseFullPath)
        {
            string folder = Path.GetDirectoryName(baseFullPath);
            // A missing folder, or a path with no folder part, gives an empty list instead of an
            // exception.
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }

            string baseName = Path.GetFileNameWithoutExtension(baseFullPath);
            // Whole names are compared, so base run\case1.dat matches case1.out and itself but not
            // case1_a.out or case1.tar.gz.
            return Directory.GetFiles(folder)
                .Where(file => Path.GetFileNameWithoutExtension(file).CmostEqualsIgnoreCase(baseName)).ToList();
        }

        public static void CopyFileInPreSim(string sourceFile, string destinationFile, bool overwrite)
        {
            File.Copy(sourceFile, destinationFile, overwrite);
        }

        public static void CopyFolderInPreSim(DirectoryInfo source, DirectoryInfo destination)
        {
            // Create does nothing on an existing folder, so copying merges into it and overwrites
            // same-named files.
            destination.Create();
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
            }

            foreach (DirectoryInfo subFolder in source.GetDirectories())
            {
                CopyFolderInPreSim(subFolder, new DirectoryInfo(Path.Combine(destination.FullName, subFolder.Name)));
            }
        }

        public static bool CheckTwoTextFilesIdentical(string file1, string file2)
        {
            // False if either file is missing; ReadAllLines drops line endings, so CRLF and LF
            // files can still match.
            return File.Exists(file1) && File.Exists(file2) && File.ReadAllLines(file1).SequenceEqual(File.ReadAllLines(file2));
        }
    }

    public static class PathUtilities
    {
        /// <summary>
        /// The same file name in another folder.
        /// </summary>
        public static string ChangeFolder(string fileFullPath, string newFolder)
        {
            return Path.Combine(newFolder, Path.GetFileName(fileFullPath));
        }
    }
}
