/*
 * Runs GOCAD on a copy of its project in a temporary folder as a pre-simulation step. PrepareFiles
 * copies the project file, its ".prj" folder, the master script and an optional XML file. Where
 * <cmost> expressions appear, it writes case-named copies with them evaluated, lists the include
 * files the script will write and builds the command-line arguments. RunEmbededMode waits for a
 * slot, guarded by the static GOCADInUse flag and a count of gocad_run processes, then starts the
 * executable and waits on the newest gocad_run process. PostprocessFiles edits each expected
 * include file and copies it to the study folder. PrepareFiles must run before the other two,
 * since it sets the arguments and the file list they use.
 */
namespace cmostx.connections.legacy
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using cmostx.connections.shared;

    using SYVOLIA.CmostPlus.Basics;
    using SYVOLIA.CmostPlus.Exceptions;

    public class RunGocadProcessor : PreSimCommandProcessor
    {
        /// <summary>
        /// Shared by every instance in the process. It is 1 while one instance holds the right to
        /// start GOCAD; canRunGOCADNow sets it atomically and RunEmbededMode clears it after the
        /// run.
        /// </summary>
        public static int GOCADInUse = 0;

        /// <summary>
        /// When this many gocad_run processes are already running, starting another is postponed.
        /// </summary>
        private const int MaxGOCADLicenseNo = 100;

        public RunGocadProcessor(PreSimulationCommand theCommand, DerivedCaseInstructions instructions,
            string datFullPath)
            : base(theCommand, instructions, datFullPath)
        {
            // Left empty here because PrepareFiles replaces the list with the files named in the
            // GOCAD script.
            this.myFilesIntendToGenerate.Clear();
        }

        public override bool RuninTmpFolder
        {
            get
            {
                return true;
            }
        }

        public override bool RunEmbededMode()
        {
            // Minutes become milliseconds, for example 30 gives 1,800,000. The same limit serves
            // both the licence wait and the later WaitForExit.
            int maxTryTimeMS = this.myCommand.MaxExecutionTimeMinutes * 1000 * 60;

            int waitedTimeMS = 0;
            // Polls once a minute and counts sleeps, not elapsed time. With a 3-minute limit it
            // tries at 0, 60000 and 120000; if all fail, waitedTimeMS reaches 180000 and the
            // exception below is thrown. A limit of zero or less throws at once without trying. A
            // successful try leaves GOCADInUse at 1 for the finally block to release.
            for (; waitedTimeMS < maxTryTimeMS; waitedTimeMS += 60000)
            {
                if (this.canRunGOCADNow())
                {
                    break;
                }
                else
                {
                    Thread.Sleep(60 * 1000); // wait when processing is still running
                }
            }

            // Reached only when no try succeeded, in which case this instance does not hold the
            // flag.
            if (waitedTimeMS >= maxTryTimeMS)
            {
	            string err = "Run pre-simulation dataset processing command";
	            string description =
		            "GOCAD couldn't start. Did not get available GOCAD licence during the waiting time";
	            string details = this.myStartInfoFileName + " " + this.myStartInfoArguments;
	            throw new SYVOLIACmostEngineException(err, description, details);
            }
                        
            using Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = this.myStartInfoFileName;
            process.StartInfo.Arguments = this.myStartInfoArguments;
            // The working directory is the temp folder where PrepareFiles placed the project and
            // scripts.
            process.StartInfo.WorkingDirectory = this.myTempSilentFolder;
            // The slot is released however the start and the wait end, also when they throw.
            try
            {
                if (process.Start())
                {
                    using Process mainProcess = getLatestGOCADRunProcess(process.StartTime);
                    // The wait is on the newest gocad_run process started at or after the launched
                    // one, not on the launched process itself. If none is found or it has already
                    // ended, the run counts as done.
                    if (mainProcess != null && !mainProcess.HasExited)
                    {
                        // Returns false if that process does not end within the limit; nothing
                        // here stops it.
                        return mainProcess.WaitForExit(maxTryTimeMS);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref GOCADInUse, 0);
            }

	        // Reached only when Start returned false, after the finally block has released the
	        // flag.
	        throw new SYVOLIACmostEngineException("Run pre-simulation dataset processing command",
		        "The process couldn't start", this.myStartInfoFileName + " " + this.myStartInfoArguments);
        }

        /// <summary>
        /// Exchange sets the flag to 1 and returns the old value, so a nonzero result means another
        /// instance already holds it. After taking the flag, it releases it again if 100 or more
        /// gocad_run processes exist. A true result leaves the flag set, so the caller must clear
        /// it.
        /// </summary>
        private bool canRunGOCADNow()
        {
	        if (Interlocked.Exchange(ref GOCADInUse, 1) != 0)
	        {
		        return false;
	        }

	        Process[] gocadRunProcesses = System.Diagnostics.Process.GetProcessesByName("gocad_run");
	        // Only the count is needed, so the process handles are released at once.
	        Array.ForEach(gocadRunProcesses, p => p.Dispose());
	        if (gocadRunProcesses.Length >= MaxGOCADLicenseNo)
	        {
		        Interlocked.Exchange(ref GOCADInUse, 0);
		        return false;
	        }

	        return true;
        }

        private static Process getLatestGOCADRunProcess(DateTime mainProcessStartTime)
        {
	        // Tries 120 times, one second apart, also while only older gocad_run processes run.
	        for (int i = 0; i < 120; i++)
	        {
		        // Picks the gocad_run process with the latest StartTime and accepts it only if it
		        // started no earlier than the launched process. For example, with processes
		        // started at t=5s and t=12s and the launcher at t=10s, the t=12s one is returned.
		        // If the newest predates the launcher, it sleeps and retries. The caller owns and
		        // disposes the returned Process.
		        Process[] gocadRunProcesses = System.Diagnostics.Process.GetProcessesByName("gocad_run");
		        if (gocadRunProcesses.Length > 0)
		        {
			        int pidOfProcess = 0;
			        // Seeding with the first element lets the loop use a strict comparison; among
			        // equal start times the earlier one in the array wins.
			        int idOfLatestGOCADRunProcess = gocadRunProcesses[0].Id;

			        DateTime startTimeOfLatestGOCADRunProcess = gocadRunProcesses[0].StartTime;
			        foreach (Process process in gocadRunProcesses)
			        {
				        pidOfProcess = process.Id;
				        // although the sequence of gocadRunProcesses is maybe irregular, use time to judge the latest
				        if (process.StartTime > startTimeOfLatestGOCADRunProcess)
				        {
					        startTimeOfLatestGOCADRunProcess = process.StartTime;
					        idOfLatestGOCADRunProcess = pidOfProcess;
				        }
			        }

			        Array.ForEach(gocadRunProcesses, p => p.Dispose());
			        // The array handles are already disposed, so the winner is reopened by id. If
			        // it has ended in between, GetProcessById throws ArgumentException, which
			        // leaves RunEmbededMode after the flag is released.
			        Process latestGOCADRunProcess = Process.GetProcessById(idOfLatestGOCADRunProcess);
			        if (latestGOCADRunProcess.StartTime >= mainProcessStartTime)
			        {
				        return latestGOCADRunProcess;
			        }

			        latestGOCADRunProcess.Dispose();
		        }

		        Thread.Sleep(1000);
	        }

	        return null;
        }

        public override void PrepareFiles()
        {
            // The command must be a RunGocadSilently; with any other type the cast yields null and
            // these reads throw NullReferenceException.
            string projectFile = (this.myCommand as RunGocadSilently).GocadProjectFileRelativePath;
            string masterScriptFile = (this.myCommand as RunGocadSilently).GocadMasterScriptFileRelativePath;
            string masterXmlFile = (this.myCommand as RunGocadSilently).GocadMasterXmlFileRelativePath;
            string switches = (this.myCommand as RunGocadSilently).ExecutableSwitches;
            // All configured paths are relative to the project folder. A missing project file
            // throws before anything is copied.
            string absPathOfProjectFile = Path.GetFullPath(projectFile, this.myProjectFolder);
            if (!File.Exists(absPathOfProjectFile))
            {
	            string err = "Run pre-simulation dataset processing command";
	            string description = "GOCAD project file \"" + absPathOfProjectFile + "\" can not be found";
	            string details = "Error in running GOCAD silently";
	            throw new SYVOLIACmostEngineException(err, description, details);
            }

            string nameOnlyOfProjectFile = Path.GetFileName(absPathOfProjectFile);
            string absProjectFileInSilentFolder = Path.Combine(this.myTempSilentFolder, nameOnlyOfProjectFile);
            IoUtilities.CopyFileInPreSim(absPathOfProjectFile, absProjectFileInSilentFolder, true);

            // Open original prj folder and copy settings files
            string absPathOfPrjFolder_WithoutPrjSuffix = Path.GetFileNameWithoutExtension(absPathOfProjectFile);
            // The settings folder sits next to the project file under its base name plus ".prj",
            // for example "model\field.x" gives "model\field.prj", copied to the temp folder under
            // the same name.
            string absPathOfProjectFolder = Path.Combine(Path.GetDirectoryName(absPathOfProjectFile),
                                           absPathOfPrjFolder_WithoutPrjSuffix + ".prj");
            string destinationProjectFolder =
                Path.Combine(this.myTempSilentFolder, absPathOfPrjFolder_WithoutPrjSuffix + ".prj");

            var dir = new DirectoryInfo(absPathOfProjectFolder);
            var destinationDir = new DirectoryInfo(destinationProjectFolder);

            IoUtilities.CopyFolderInPreSim(dir, destinationDir);

            string absPathOfScriptFile = Path.GetFullPath(masterScriptFile, this.myProjectFolder);
            string nameOnlyOfMasterScriptFile = Path.GetFileName(absPathOfScriptFile);
            string absPathOfMasterScriptInSilentFolder = Path.Combine(this.myTempSilentFolder, nameOnlyOfMasterScriptFile);

            IoUtilities.CopyFileInPreSim(absPathOfScriptFile, absPathOfMasterScriptInSilentFolder, true);

            bool ifMasterHasParameterTag = false;
            // Only a script that GetCmostParameters finds parameters in gets a case-named copy,
            // and that copy is both run and scanned for outputs. Otherwise the plain copy is used.
            if (DatasetReader.GetCmostParameters(absPathOfScriptFile).Count > 0)
            {
                ifMasterHasParameterTag = true;
            }

            string absPathOfTaggedMasterScript = "";

            if (ifMasterHasParameterTag)
            {
                absPathOfTaggedMasterScript = this.GenerateJobNameTaggedFilefromUserMasterFile(absPathOfMasterScriptInSilentFolder);
                // Replaces the list the constructor emptied, so the outputs always come from the
                // script that will actually run.
                this.myFilesIntendToGenerate = this.getJobNameTaggedIncFilesDefinedInGOCADScript(absPathOfTaggedMasterScript);
            }
            else
            {
                this.myFilesIntendToGenerate = this.getJobNameTaggedIncFilesDefinedInGOCADScript(absPathOfMasterScriptInSilentFolder);
            }

            // The XML file is optional. When it has parameters, a case-named copy is written, and
            // every occurrence of the XML's base name in the script that will run is replaced by
            // the copy's base name, for example "params" becomes "Case1". Without parameters, the
            // script keeps referring to the plain XML copy.
            if (!string.IsNullOrEmpty(masterXmlFile))
            {
                string absPathOfMasterXmlFile = Path.GetFullPath(masterXmlFile, this.myProjectFolder);
                string nameOnlyOfMasterXmlFile = Path.GetFileName(absPathOfMasterXmlFile);
                string absPathOfMasterXmlFileInSilentFolder = Path.Combine(this.myTempSilentFolder, nameOnlyOfMasterXmlFile);
                bool ifMasterXmlHasParameterTag = false;
                string nameOnlyOfMasterXmlFileWithoutExt = Path.GetFileNameWithoutExtension(absPathOfMasterXmlFile);
                IoUtilities.CopyFileInPreSim(
                    absPathOfMasterXmlFile, absPathOfMasterXmlFileInSilentFolder, true);
                if (DatasetReader.GetCmostParameters(absPathOfMasterXmlFile).Count > 0)
                {
                    ifMasterXmlHasParameterTag = true;
                }

                if (ifMasterXmlHasParameterTag)
                {
                    string absPathOfTaggedMasterXmlFile =
                        this.GenerateJobNameTaggedFilefromUserMasterFile(absPathOfMasterXmlFileInSilentFolder);
                    string absPathMasterScriptFileToBeReplaced = string.Empty;
                    if (ifMasterHasParameterTag)
                    {
                        absPathMasterScriptFileToBeReplaced = absPathOfTaggedMasterScript;
                    }
                    else
                    {
                        absPathMasterScriptFileToBeReplaced = absPathOfMasterScriptInSilentFolder;
                    }

                    string[] lines = null;

                    lines = File.ReadAllLines(
                        absPathMasterScriptFileToBeReplaced, Encoding.Default);
                    var cpDictionary = new Dictionary<string, string>();
                    string nameOnlyOfMasterXmlFileInSilentFolderNoExt = Path.GetFileNameWithoutExtension(absPathOfTaggedMasterXmlFile);
                    cpDictionary.Add(
                        nameOnlyOfMasterXmlFileWithoutExt, nameOnlyOfMasterXmlFileInSilentFolderNoExt);
                    lines = StringUtilities.ReplaceStrings(lines, cpDictionary);
                    File.WriteAllLines(
                        absPathMasterScriptFileToBeReplaced, lines, Encoding.Default);
                }
            }

            string absPathOfProjectFileInSilentFolderInWindows = absProjectFileInSilentFolder;
            string absPathOfMasterScriptFileInSilentFolderInWindows = string.Empty;

            if (ifMasterHasParameterTag)
            {
                absPathOfMasterScriptFileInSilentFolderInWindows = absPathOfTaggedMasterScript;
            }
            else
            {
                absPathOfMasterScriptFileInSilentFolderInWindows = absPathOfMasterScriptInSilentFolder;
            }

            // A UNC path such as "\\server\share\s.x" gets one more leading backslash. Only the
            // script path is changed this way, not the project path or working directory.
            if (absPathOfMasterScriptFileInSilentFolderInWindows.StartsWith(@"\\"))
            {
                absPathOfMasterScriptFileInSilentFolderInWindows = @"\" + absPathOfMasterScriptFileInSilentFolderInWindows;
            }

            // With switches "-batch" and temp folder T, this gives: -batch  "T\p.x" -run-script
            // "T\Case1.x" -working-directory "T", with two spaces after the switches.
            string parametersToPassIntoGocad = switches +
                                                   "  \"" + absPathOfProjectFileInSilentFolderInWindows +
                                                   "\" -run-script \"" +
                                                   absPathOfMasterScriptFileInSilentFolderInWindows +
                                                   "\" -working-directory \"" + this.myTempSilentFolder + "\"";

            this.myStartInfoArguments = parametersToPassIntoGocad;
        }


        /// <summary>
        /// Each &lt;cmost&gt;expr&lt;/cmost&gt; (case-insensitive, shortest match) is evaluated
        /// with the case's parameter values and formula language, and the same expression text
        /// reuses its first result. A failed evaluation throws SYVOLIAFileFormatException naming
        /// the file and line. The result is written next to the master, named from the file-name
        /// part of the case name plus the master's extension, so "run.x" for case "Case1" gives
        /// "Case1.x", and that path is returned.
        /// </summary>
        private string GenerateJobNameTaggedFilefromUserMasterFile(string masterFile)
        {
            // where the source script file and target file are.
            string filename = Path.GetFileName(masterFile);
            string dir = Path.GetDirectoryName(masterFile);

            var lines = File.ReadAllLines(masterFile, Encoding.Default);
            var cpDictionary = new Dictionary<string, string>();
            var cmostPattern = new Regex(@"<cmost>(.*?)</cmost>",
                                        RegexOptions.Compiled | RegexOptions.IgnoreCase);
            for (int i = 0; i < lines.Length; i++)
            {
                for (Match cmostMatch = cmostPattern.Match(lines[i]); cmostMatch.Success; cmostMatch = cmostMatch.NextMatch())
                {
                    string value = cmostMatch.Groups[1].Value;
                    string valueStr = string.Empty;
                    string error = string.Empty;

                    if (cpDictionary.ContainsKey(value))
                    {
                        valueStr = cpDictionary[value];
                    }
                    else if (new CmostFormula(value, this.myInstructions.ParNameParValueDictionary,
                        this.myInstructions.ParFormulaLanguage).EvaluateToString(out valueStr, out error))
                    {
                        double doubleValue;
                        int intValue;
                        // "3" parses as int and stays "3", "2.5" is reformatted by CmostToG8, and
                        // non-numeric text such as "abc" is kept as given.
                        if (double.TryParse(valueStr, out doubleValue) && int.TryParse(valueStr, out intValue) == false)
                        {
                            valueStr = doubleValue.CmostToG8();
                        }

                        cpDictionary.Add(value, valueStr);
                    }
                    else
                    {
	                    throw new SYVOLIAFileFormatException(masterFile, lines[i], error, null);
                    }

                    // Replace changes every copy of this tag on the line, so a later match of the
                    // same tag on that line finds nothing left and leaves the line as it is.
                    lines[i] = lines[i].Replace(cmostMatch.Groups[0].Value, valueStr);
                }
            }

            // Only the last segment of the case name is used, so a case name that contains folders
            // still yields a file in the master's folder.
            string newMasterFilePath = Path.GetFullPath(Path.GetFileName(this.myInstructions.DerivedCaseName) + Path.GetExtension(filename), dir);

            File.WriteAllLines(newMasterFilePath, lines, Encoding.Default);
            return newMasterFilePath;
        }

        public override void PostprocessFiles()
        {
            // The listed paths are already absolute under the temp folder, so GetFullPath keeps
            // them unchanged. Each file is edited in place before it is copied into the study
            // folder.
            foreach (var relativeFile in this.myFilesIntendToGenerate)
            {
                string absFile = Path.GetFullPath(relativeFile, this.myTempSilentFolder);
                string destFile = PathUtilities.ChangeFolder(absFile, this.myStudyFolder);
                this.GOCADBugFix(absFile);
                IoUtilities.CopyFileInPreSim(absFile, destFile, true);
            }
        }

        private void GOCADBugFix(string absPathOfPreSimuGenIncFileInTemp)
        {
            if (File.Exists(absPathOfPreSimuGenIncFileInTemp))
            {
                string[] lines = File.ReadAllLines(
                    absPathOfPreSimuGenIncFileInTemp, Encoding.Default);
                string[] linesNoComment = new string[lines.Length];
                int indexLatest = lines.Length - 1;
                // Starts at -1, so skippedFirstLines + 1 is the index of the first line that does
                // not start with "**".
                int skippedFirstLines = -1;
                string[] lineReturn;
                for (int i = 0; i < lines.Length; i++)
                {
                    if (!lines[i].StartsWith("**"))
                    {
                        break;
                    }

                    skippedFirstLines++;
                }

                for (int i = 0; i < lines.Length; i++)
                {
                    // A "TRANSF" on the first content line itself, or on a "**" line, does not cut
                    // the file.
                    if (lines[i].Contains("TRANSF") && i > skippedFirstLines + 1)
                    {
                        indexLatest = i;
                        break;
                    }

                    linesNoComment[i] = lines[i];
                }

                lineReturn = new string[indexLatest + 1];
                for (int j = 0; j < indexLatest + 1; j++)
                {
                    var leadingPRegex = new System.Text.RegularExpressions.Regex(@"^P", RegexOptions.IgnoreCase);
                    if (j == skippedFirstLines + 1)
                    {
                        if (leadingPRegex.Match(linesNoComment[j]).Success)
                        {
                            if (!linesNoComment[j].TrimEnd().EndsWith("All", true, null))
                            {
                                linesNoComment[j] = linesNoComment[j] + " ALL";
                            }
                        }
                    }

                    lineReturn[j] = linesNoComment[j];
                }

                File.WriteAllLines(absPathOfPreSimuGenIncFileInTemp, lineReturn, Encoding.Default);
            }
        }

        /// <summary>
        /// A script that does not exist throws the engine exception rather than returning an empty
        /// list.
        /// </summary>
        private List<string> getJobNameTaggedIncFilesDefinedInGOCADScript(string jobNameTagScriptAbsFilePath)
        {
            List<string> result = new List<string>();

            if (File.Exists(jobNameTagScriptAbsFilePath))
            {
                string[] lines = File.ReadAllLines(
                    jobNameTagScriptAbsFilePath, Encoding.Default);
                // Matches the quoted file name after write_sgrid_as_SYVOLIA_ascii_file, only when
                // it contains the case name.
                var patternRegex = new Regex(
                    "(?<=write_sgrid_as_SYVOLIA_ascii_file File_name \\\")" + ".*" +
                                             Path.GetFileName(this.myInstructions.DerivedCaseName) + ".*?(?=\\\")",
                    RegexOptions.IgnoreCase);
                foreach (string aline in lines)
                {
                    string matchStr = patternRegex.Match(aline).Value;
                    if (!string.IsNullOrEmpty(matchStr))
                    {
                        // Relative names are resolved against the temp folder, and absolute names
                        // are kept.
                        string fileStr = Path.GetFullPath(matchStr, this.myTempSilentFolder);
                        result.Add(fileStr);
                    }

                    // Every line containing "macro::" appends the full suffix list built from the
                    // whole script again. With two such lines and one save_geometry "true", the
                    // grid, connection and TRANSF names each appear twice. Names are the file-name
                    // part of the case name plus the suffix, for example "Case1_GRID.inc".
                    if (aline.Contains("macro" + "::"))
                    {
                        List<string> macroList = this.GetMacroParaNameList(lines);
                        foreach (string macroPara in macroList)
                        {
                            string fileStr = Path.GetFullPath(Path.GetFileName(this.myInstructions.DerivedCaseName) + macroPara, this.myTempSilentFolder);
                            result.Add(fileStr);
                        }
                    }
                }

                return result;
            }
            else
            {
	            string err = "Run pre-simulation dataset processing command";
	            string description = "GOCAD Script file " + jobNameTagScriptAbsFilePath + " is not found.";
	            string details = "Error in running GOCAD silently";
	            throw new SYVOLIACmostEngineException(err, description, details);
            }
        }

        /// <summary>
        /// Maps WriteSGridAsSYVOLIASeveralAsciiFiles lines to output suffixes. save_geometry
        /// "true" adds grid, connection and TRANSF files, and property names in a properties line
        /// add their own files.
        /// </summary>
        public List<string> GetMacroParaNameList(string[] linesInMasterFile)
        {
            List<string> macroParaNameList = new List<string>();
            // Captures the text between save_geometry " and "suffix", so only the exact text true"
            // with one space counts. For example, save_geometry "true" suffix matches, but an
            // extra space before suffix does not.
            var sgridBoolPattern = new Regex(@"(?<=WriteSGridAsSYVOLIASeveralAsciiFiles.+ save_geometry "").+(?=suffix)",
                RegexOptions.None);
            var sgridPropPattern = new Regex(@"(?<=WriteSGridAsSYVOLIASeveralAsciiFiles.+ properties "").",
                RegexOptions.None);
            foreach (string line in linesInMasterFile)
            {
                string matchStr = sgridBoolPattern.Match(line).Value;
                if (matchStr == "true\" ")
                {
                    macroParaNameList.AddRange(new List<string>() { "_GRID.inc", "_SCONNECT.inc", "_TRANSF.inc" });
                }

                // The property tests look at the whole line, case-sensitively, not only the part
                // after properties ". One line can add several files, always in the order POR,
                // PERMI, PERMJ, PERMK.
                if (sgridPropPattern.Match(line).Success)
                {
	                if (line.Contains("POR"))
	                {
		                macroParaNameList.Add("_POR.inc");
	                }
                }

                if (sgridPropPattern.Match(line).Success)
                {
	                if (line.Contains("PERMI"))
	                {
		                macroParaNameList.Add("_PERMI.inc");
	                }
                }

                if (sgridPropPattern.Match(line).Success)
                {
	                if (line.Contains("PERMJ"))
	                {
		                macroParaNameList.Add("_PERMJ.inc");
	                }
                }

                if (sgridPropPattern.Match(line).Success)
                {
	                if (line.Contains("PERMK"))
	                {
		                macroParaNameList.Add("_PERMK.inc");
	                }
                }
            }

            return macroParaNameList;
        }
    }
}
