/*
 * Runs a builder step on a copy of the dataset in a temporary folder and maps the result back to
 * the study. The constructor derives the paths: the ".tmp" file next to the dataset is the source,
 * a copy of it goes in the temp folder, and the dataset path moved to the temp folder is the
 * expected output. PrepareFiles rewrites include and binary file paths in that ".tmp" to bare
 * names, writes it to the temp folder and copies the referenced files there. PostprocessFiles
 * reads the dataset the builder left in the temp folder, restores the original paths and writes it
 * over the study dataset, so it must follow PrepareFiles.
 */
namespace cmostx.connections.legacy
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using cmostx.connections.shared;

    using SYVOLIA.CmostPlus.Basics;
    using SYVOLIA.CmostPlus.Exceptions;

    public class RunBuilderProcessor : PreSimCommandProcessor
    {
        private readonly string tmpFileNameOnly = string.Empty;

        private readonly string tmpSourceFile = string.Empty;

        private readonly string datDestinationFile = string.Empty;

        private readonly string tmpDestinationFile = string.Empty;

        /// <summary>
        /// Holds the reverse of the path map used in PrepareFiles (bare name to original path),
        /// later overridden for include files the builder changed.
        /// </summary>
        private readonly Dictionary<string, string> dicDatFileBackReplacement;

        /// <summary>
        /// Keys are include copies in the temp folder and values their ".bak" backups, compared
        /// after the run to detect edits.
        /// </summary>
        private readonly Dictionary<string, string> dicIncludeFilesFullPathInTmpFolder;

        public RunBuilderProcessor(PreSimulationCommand theCommand, DerivedCaseInstructions instructions,
            string datFullPath)
            : base(theCommand, instructions, datFullPath)
        {
            this.dicDatFileBackReplacement = new Dictionary<string, string>();
            this.dicIncludeFilesFullPathInTmpFolder = new Dictionary<string, string>();
            // For example, "run.dat" in the study folder gives "run.tmp" beside it, which is read
            // as the source in PrepareFiles.
            this.tmpSourceFile = Path.ChangeExtension(datFullPath, ".tmp");
            this.tmpFileNameOnly = Path.GetFileName(this.tmpSourceFile);
            this.tmpDestinationFile = Path.Combine(this.myTempSilentFolder, this.tmpFileNameOnly);
            // The dataset path moved into the temp folder by ChangeFolder is where
            // PostprocessFiles expects the builder's output, so it is the only file listed to
            // generate.
            this.datDestinationFile = PathUtilities.ChangeFolder(datFullPath, this.myTempSilentFolder);
            
            this.myFilesIntendToGenerate.Clear();
            this.myFilesIntendToGenerate.Add(this.datDestinationFile);
        }

        public override bool RuninTmpFolder
        {
            get
            {
                return true;
            }
        }

        public override void PrepareFiles()
        {
            string[] lines = File.ReadAllLines(this.tmpSourceFile, Encoding.Default);
            DatasetReader syvoliaDataRead = DatasetReader.CreateFromDatLines(this.tmpSourceFile, lines);

            List<string> includeFileNames = syvoliaDataRead.GetIncludeFileNames();
            List<string> binaryDataFileNames = syvoliaDataRead.GetBinaryDataFileNames();

            var tmpFilesReplacement = new Dictionary<string, string>();
            foreach (string filename in includeFileNames)
            {
                this.AddItemToDicForTmpForSilentBuilder(filename, tmpFilesReplacement);
            }

            foreach (string filename in binaryDataFileNames)
            {
                this.AddItemToDicForTmpForSilentBuilder(filename, tmpFilesReplacement);
            }

            // Inverts the map, for example "inc\grid.inc" to "grid.inc" becomes "grid.inc" to
            // "inc\grid.inc". Two different paths with the same bare name make Add throw
            // ArgumentException here.
            foreach (string file in tmpFilesReplacement.Keys)
            {
                this.dicDatFileBackReplacement.Add(tmpFilesReplacement[file], file);
            }

            // Every mapped path becomes its bare name, so the rewritten dataset refers to the
            // copies placed directly in the temp folder below.
            string[] tmpContent = StringUtilities.ReplaceStrings(lines, tmpFilesReplacement);

            // write new tmp
            File.WriteAllLines(this.tmpDestinationFile, tmpContent, Encoding.Default);

            // then copy the includefile and binary file in study folder to the temporary folder
            foreach (string filename in includeFileNames)
            {
                // Each include copy gets a ".bak" twin so
                // handleIncludeFilesThatMayBeModifiedByBuilder can tell afterwards whether the
                // builder changed it. A name listed twice is recorded once.
                string fileFullPath = this.CopyIncludeBinaryFilesForSilentBuilder(filename, this.myTempSilentFolder);
                string fileBackup = fileFullPath + ".bak";
                File.Copy(fileFullPath, fileBackup, true);
                if (!this.dicIncludeFilesFullPathInTmpFolder.ContainsKey(fileFullPath))
                {
                    this.dicIncludeFilesFullPathInTmpFolder.Add(fileFullPath, fileBackup);
                }
            }

            // Binary files are copied but not backed up, so changes to them are never carried back
            // to the project.
            foreach (string filename in binaryDataFileNames)
            {
                this.CopyIncludeBinaryFilesForSilentBuilder(filename, this.myTempSilentFolder);
            }

            // copy mseis file to temporary silent directory
            try
            {
                // Any error while listing or copying ".cmgmseis" files is swallowed, and
                // preparation continues without them.
                foreach (string file in Directory.GetFiles(this.myStudyFolder, "*.cmgmseis", SearchOption.TopDirectoryOnly))
                {
                    string theMseisFileInTmpFolder = Path.Combine(this.myTempSilentFolder, Path.GetFileName(file));
                    System.IO.File.Copy(file, theMseisFileInTmpFolder, true);
                }
            }
            catch
            {
            }

        }

        public override void PostprocessFiles()
        {
            // This must come before the reverse replacement, because it may replace map entries so
            // that the dataset points at case copies of changed includes.
            this.handleIncludeFilesThatMayBeModifiedByBuilder();

            // Reads the dataset produced in the temp folder and turns bare names back into the
            // paths the study dataset used.
            string[] tmpContent = StringUtilities.ReplaceStrings(
                File.ReadAllLines(this.datDestinationFile, Encoding.Default), this.dicDatFileBackReplacement);

            try
            {
                // Only an IOException is wrapped into the engine exception with the path. Other
                // exceptions from the write propagate unchanged.
                File.WriteAllLines(this.myDatFullPath, tmpContent, Encoding.Default);
            }
            catch (IOException e)
            {
	            string err = "Run pre-simulation dataset processing command";
	            string description = "Failed to write: " + this.myDatFullPath +
	                                   ", please make sure it is not used elsewhere";
	            string details = "Error in creating data set file for Run Builder Silently" +
	                                               Environment.NewLine + e;
	            throw new SYVOLIACmostEngineException(err, description, details);
            }
        }

        /// <summary>
        /// Only paths that contain a folder part are mapped. Bare names already resolve in the temp
        /// folder. A path listed twice is mapped once.
        /// </summary>
        private void AddItemToDicForTmpForSilentBuilder(string thePath, Dictionary<string, string> dicTmpFilesReplacement)
        {
            string fileNameOnlyStr = Path.GetFileName(thePath);
            // A rooted path such as "C:\data\grid.inc" also has a folder part and is mapped to
            // "grid.inc".
            if (fileNameOnlyStr != thePath)
            {
                dicTmpFilesReplacement[thePath] = fileNameOnlyStr;
            }
        }

        /// <summary>
        /// Resolves the source file in one of three ways and copies it into the temp folder under
        /// its bare name, returning the destination. "C:\d\a.inc" is used as given, "a.inc" is
        /// taken from the study folder, and "inc\a.inc" is resolved against the study folder. In
        /// every case the destination is the temp folder plus "a.inc".
        /// </summary>
        private string CopyIncludeBinaryFilesForSilentBuilder(string thePath, string tempSilentFolder)
        {
            string srcFile = "";
            string destFile = "";
            string fileNameOnly = Path.GetFileName(thePath);

            if (Path.IsPathRooted(thePath))
            {
                srcFile = thePath;
                destFile = Path.Combine(tempSilentFolder, fileNameOnly);
            }
            else if (fileNameOnly == thePath)
            {
                srcFile = Path.Combine(this.myStudyFolder, thePath);
                destFile = Path.Combine(tempSilentFolder, thePath);
            }
            else
            {
                srcFile = Path.GetFullPath(thePath, this.myStudyFolder);
                destFile = Path.Combine(tempSilentFolder, fileNameOnly);
            }

            IoUtilities.CopyFileInPreSim(srcFile, destFile, true);
            return destFile;
        }

        /// <summary>
        /// Called by PostprocessFiles before the reverse replacement. Include files whose copy
        /// still matches its backup keep their mapping from PrepareFiles. A changed one is copied
        /// to the project folder, while its new dataset path is taken relative to the study folder,
        /// and the assignment replaces or adds the bare-name entry.
        /// </summary>
        private void handleIncludeFilesThatMayBeModifiedByBuilder()
        {
            // an include file changed by the executable is saved in the project folder under a case-specific name
            foreach (var fileKV in this.dicIncludeFilesFullPathInTmpFolder)
            {
                if (!IoUtilities.CheckTwoTextFilesIdentical(fileKV.Key, fileKV.Value))
                {
                    string fileNameOnlyStr = Path.GetFileName(fileKV.Key);
                    // For example, case "Case1" and "grid.inc" give "Case1_grid.inc" in the
                    // project folder, and the dataset is pointed at that copy by its path relative
                    // to the dataset's folder.
                    string caseFileNameOnlyStr = this.myInstructions.DerivedCaseName + "_" + fileNameOnlyStr;
                    string caseFile = Path.Combine(this.myProjectFolder, caseFileNameOnlyStr);
                    File.Copy(fileKV.Key, caseFile, true);
                    this.dicDatFileBackReplacement[fileNameOnlyStr] = Path.GetRelativePath(this.myStudyFolder, caseFile);
                }
            }
        }
    }
}
