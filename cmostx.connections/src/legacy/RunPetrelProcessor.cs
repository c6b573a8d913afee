/*
 * Runs a Petrel workflow as a silent external process for one derived case, passing the case's
 * input and output parameter values on the command line, then rewrites each Petrel property file
 * it produced so Builder can read it. The constructor sets the expected files to the dataset path
 * plus each output parameter's path under the study folder. The -sparm argument exists only after
 * PrepareFiles has appended it to the arguments that RunEmbededMode starts the process with.
 * PostprocessFiles walks the same output paths and rewrites only files holding the Petrel property
 * marker, in place: either copied behind a commented header, or reordered when the J or K axis is
 * reversed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using cmostx.connections.shared;

namespace cmostx.connections.legacy
{
    public class RunPetrelProcessor : PreSimCommandProcessor
    {
        /// <summary>
        /// Clearing first drops whatever the base placed in the list, so only the dataset and the
        /// Petrel output files are tracked. The output paths are resolved from the instructions at
        /// construction time.
        /// </summary>
        public RunPetrelProcessor(PreSimulationCommand theCommand, DerivedCaseInstructions instructions, string datFullPath)
            : base(theCommand, instructions, datFullPath)
        {
            myFilesIntendToGenerate.Clear();
            myFilesIntendToGenerate.Add(datFullPath);
            myFilesIntendToGenerate.AddRange(getAbsoluteOutputFilePaths());
        }

        /// <summary>
        /// False makes RunEmbededMode start Petrel in the study folder rather than in the temporary
        /// silent folder.
        /// </summary>
        public override bool RuninTmpFolder => false;

        /// <summary>
        /// Prepare the files before running the command line.
        /// </summary>
        public override void PrepareFiles()
        {
            string sparam = getCmostParameterArguments();
            // The leading space keeps -sparm apart from the arguments already present. Each call
            // appends another copy.
            myStartInfoArguments = myStartInfoArguments + " -sparm " + sparam;
        }

        /// <summary>
        /// Post-process the files generated after the command line. This is called before CheckErrors()
        /// </summary>
        public override void PostprocessFiles()
        {
            // The cast assumes the command is a RunPetrelSilently. Its grid sizes and reverse
            // flags drive the rewrite of each property file.
            var petCommand = (RunPetrelSilently)myCommand;
            foreach (string aOutputFile in getAbsoluteOutputFilePaths())
            {
                // Output files without the Petrel property marker are left as Petrel wrote them.
                if (checkIfPetrelOutputtedProperty(aOutputFile))
                {
                    postProcessPetrelPropertyOutputFile(aOutputFile,
                                                        petCommand.IMax,
                                                        petCommand.JMax,
                                                        petCommand.KMax,
                                                        petCommand.ReverseJIndex,
                                                        petCommand.ReverseKIndex);
                }
            }
        }

        private bool checkIfPetrelOutputtedProperty(string filePath)
        {
            // The whole file is read into memory. A missing output file makes File.ReadAllText
            // throw rather than be skipped.
            string text = File.ReadAllText(filePath);
            if (text.Contains("Property name in Petrel"))
            {
                return true;
            }

            return false;
        }

        public override bool RunEmbededMode()
        {
            using var refProcess = new Process();

            //The UseShellExecute property to false enables you to redirect input, output, and error streams.
            refProcess.StartInfo.UseShellExecute = false;
            refProcess.StartInfo.CreateNoWindow = true;   //Specify this property true if you want to start the Petrel process without a graphical user interface (GUI).

            refProcess.StartInfo.FileName = myStartInfoFileName;
            refProcess.StartInfo.Arguments = myStartInfoArguments;
            refProcess.StartInfo.WorkingDirectory = RuninTmpFolder ? myTempSilentFolder : myStudyFolder;
            // Only standard output is redirected and checked. Standard error is not captured.
            refProcess.StartInfo.RedirectStandardOutput = true;

            if (refProcess.Start())
            {
                // The output is read while the process runs, so the limit, given in minutes and
                // converted to milliseconds (e.g. 30 minutes gives 1,800,000 ms), applies to the run.
                // A process that does not exit in time is killed and false is returned.
                Task<string> outputTask = refProcess.StandardOutput.ReadToEndAsync();
                if (!refProcess.WaitForExit(myCommand.MaxExecutionTimeMinutes * 1000 * 60))
                {
                    refProcess.Kill(true);
                    return false;
                }

                string output = outputTask.Result;

                // Petrel process does not make a error code return when there is a error in executing the process.
                // Need to then check the output for error
                if (output.Contains("Invalid switch!"))
                {
                    string caption = "Run pre-simulation dataset processing command";
                    string text = "Invalid switch in Petrel command line: " + Environment.NewLine + myStartInfoFileName + " " + myStartInfoArguments;
                    string detail = text;
                    throw new SYVOLIACmostEngineException(caption, text, detail);
                }

                return true;
            }
            else
            {
                string caption = "Run pre-simulation dataset processing command";
                string text = "The process couldn't start";
                string detail = myStartInfoFileName + " " + myStartInfoArguments;
                throw new SYVOLIACmostEngineException(caption, text, detail);
            }
        }

        /// <summary>
        /// The Petrel property output file is supposed to be an include file,which cannot be directly used by Builder.
        /// So need to wrapp the include file with **$ Property and numeric data. Also need add
        /// number multipliers according to the grid dimension for Builder to compile.
        /// </summary>
        private void postProcessPetrelPropertyOutputFile(string aIncludeFileGeneratedbyPetrel, int iMax, int jMax, int kMax, bool reverseJ, bool reverseK)
        {
            var myoutputString = new StringBuilder("");
            // The file is read completely before it is overwritten below with the rebuilt text, so
            // input and output can share one path.
            string[] inputLines = File.ReadAllLines(aIncludeFileGeneratedbyPetrel);

            // When both flags are false, the plain copy runs. The reversing routine is used only
            // when at least one axis is flipped.
            if (reverseJ || reverseK)
            {
                postProcessWithReverseDirection(aIncludeFileGeneratedbyPetrel,
                                                iMax,
                                                jMax,
                                                kMax,
                                                reverseJ,
                                                reverseK,
                                                myoutputString,
                                                inputLines);
            }
            else
            {
                postProcessWithoutReverseDirection(myoutputString, inputLines);
            }
            File.WriteAllText(aIncludeFileGeneratedbyPetrel, myoutputString.ToString());
        }

        /// <summary>
        /// Lines up to and including the marker line become comments with a ** prefix. Later
        /// non-blank lines are copied verbatim until the first line containing a slash, which ends
        /// the data. Blank data lines are dropped.
        /// </summary>
        private void postProcessWithoutReverseDirection(StringBuilder myoutputString, string[] inputLines)
        {
            bool isFillingData = false;
            foreach (string aline in inputLines)
            {
                if (isFillingData == false)
                {
                    if (aline.Contains("Property name in Petrel"))
                    {
                        isFillingData = true;
                    }
                    myoutputString.Append("** ");
                    myoutputString.Append(aline);
                    myoutputString.Append(Environment.NewLine);
                }
                else
                {
                    if (aline.Trim().Length > 0)
                    {
                        myoutputString.Append(aline);
                        // The slash line is appended without a line break, so the removal after
                        // the loop acts on its last character.
                        if (aline.Contains("/"))
                        {
                            break;
                        }

                        myoutputString.Append(Environment.NewLine);
                    }
                }
            }
            // When the closing line ends in the slash, this drops it: "0.1 0.2 /" becomes "0.1 0.2
            // " followed by a line break.
            myoutputString.Remove(myoutputString.Length - 1, 1);
            myoutputString.Append(Environment.NewLine);
        }

        private static void postProcessWithReverseDirection(string aIncludeFileGeneratedbyPetrel,
                                                            int iMax,
                                                            int jMax,
                                                            int kMax,
                                                            bool reverseJ,
                                                            bool reverseK,
                                                            StringBuilder myoutputString,
                                                            string[] inputLines)
        {
            var numbersList = new List<string>();
            bool isFillingData = false;

            foreach (string aline in inputLines)
            {
                string trimmedLine = aline.Trim();
                if (isFillingData == false)
                {
                    if (trimmedLine.Contains("Property name in Petrel"))
                    {
                        isFillingData = true;
                    }
                    myoutputString.Append("** ");
                    myoutputString.Append(trimmedLine);
                    myoutputString.Append(Environment.NewLine);
                }
                else
                {
                    if (trimmedLine.Length > 0)
                    {
                        // Tokens are separated by whitespace. A repeat token n*v adds v n times,
                        // so "3*0.25" adds 0.25 three times. int.Parse throws if n is not an
                        // integer.
                        string[] arrayLineStrings = trimmedLine.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (string oneString in arrayLineStrings)
                        {
                            if (oneString.Contains("*") == true)
                            {
                                string[] repeatParts = oneString.Split("*".ToCharArray());
                                int repeatTime = int.Parse(repeatParts[0]);
                                string content = repeatParts[1];
                                for (int i = 0; i < repeatTime; i++)
                                {
                                    numbersList.Add(content);
                                }
                            }
                            else
                            {
                                numbersList.Add(oneString);
                            }
                        }
                        // Reading stops at the first data line holding a slash. That line's tokens
                        // are already in the list.
                        if (trimmedLine.Contains("/"))
                        {
                            break;
                        }
                    }
                }
            }

            // The terminator must be a token of its own. A last line "0.2 /" passes, while "0.2/"
            // leaves "0.2/" as the last entry and throws.
            if (numbersList[numbersList.Count - 1] == "/")
            {
                numbersList.RemoveAt(numbersList.Count - 1);
            }
            else
            {
                throw new Exception("Error in reading property outputed from Petrel. Last char is not '/'.");
            }

            var gridValues = new string[iMax, jMax, kMax];
            // Example: a 10 by 5 by 2 grid needs exactly 100 values after repeats are expanded and
            // the slash is removed.
            if (numbersList.Count != (iMax * jMax * kMax))
            {
                throw new Exception("The grid dimension:" + iMax.ToString() + "," + jMax.ToString() + "," + kMax.ToString()
                                    + " does not match with the number of data inside " + aIncludeFileGeneratedbyPetrel);
            }

            //Add data into my own array
            int k = 0;
            for (int zk = 0; zk < kMax; zk++)
            {
                for (int yj = 0; yj < jMax; yj++)
                {
                    for (int xi = 0; xi < iMax; xi++)
                    {
                        gridValues[xi, yj, zk] = numbersList[k];
                        k++;
                    }
                }
            }

            //Write data out following the reverse pattern
            k = 0;
            var lineBuilder = new StringBuilder(string.Empty);
            for (int zk = 0; zk < kMax; zk++)
            {
                for (int yj = 0; yj < jMax; yj++)
                {
                    for (int xi = 0; xi < iMax; xi++)
                    {
                        string content = string.Empty;
                        if ((!reverseJ) && (!reverseK))
                        {
                            content = gridValues[xi, yj, zk];
                        }

                        if ((!reverseJ) && (reverseK))
                        {
                            content = gridValues[xi, yj, kMax - zk - 1];
                        }

                        if ((reverseJ) && (!reverseK))
                        {
                            content = gridValues[xi, jMax - yj - 1, zk];
                        }

                        if ((reverseJ) && reverseK)
                        {
                            content = gridValues[xi, jMax - yj - 1, kMax - zk - 1];
                        }

                        lineBuilder.Append(content);
                        lineBuilder.Append(" ");
                        k++;

                        // A line break follows every 14th value. The second branch flushes the
                        // last, shorter line, so 30 values give lines of 14, 14 and 2. When the
                        // total is a multiple of 14, the first branch has already flushed it.
                        if (k % 14 == 0)
                        {
                            lineBuilder.Append(Environment.NewLine);
                            myoutputString.Append(lineBuilder.ToString());
                            lineBuilder = new StringBuilder();
                        }
                        else if (k == numbersList.Count)
                        {
                            lineBuilder.Append(Environment.NewLine);
                            myoutputString.Append(lineBuilder.ToString());
                        }
                    }
                }
            }
            // The output has no slash terminator and ends with an extra line break after the last
            // value line.
            myoutputString.Append(Environment.NewLine);
        }

        private IEnumerable<string> getAbsoluteOutputFilePaths()
        {
            var fileList = new List<string>();
            // Each output parameter value is a path relative to the study folder, with its
            // quotation marks stripped. Path.Combine returns the value unchanged if it is already
            // rooted.
            foreach (var parGuid in (myCommand as RunPetrelSilently).WorkflowOutputParameters.Select(x => x.ParameterGuid).ToList())
            {
                string aRelativeFilePath = myInstructions.ParGuidParValueDictionary[parGuid].CmostRemoveDoubleQuotationMarks();
                string aAbsoluteFilePath = Path.Combine(myStudyFolder, aRelativeFilePath);
                fileList.Add(aAbsoluteFilePath);
            }
            return fileList;
        }

        private string getCmostParameterArguments()
        {
            string cmostParamArguments = string.Empty;

            // Input parameters come first, then outputs, each as name=value followed by a comma.
            // Output values are used as stored here, without their quotation marks stripped.
            foreach (Guid parGuid in (myCommand as RunPetrelSilently).WorkflowInputParameters.Select(x => x.ParameterGuid).ToList())
            {
                string aName = myInstructions.Parameters.Find(x => x.Guid == parGuid).Name;
                string aValue = myInstructions.ParGuidParValueDictionary[parGuid];
                cmostParamArguments = cmostParamArguments + aName + "=" + aValue + ",";
            }

            foreach (Guid parGuid in (myCommand as RunPetrelSilently).WorkflowOutputParameters.Select(x => x.ParameterGuid).ToList())
            {
                string aName = myInstructions.Parameters.Find(x => x.Guid == parGuid).Name;
                string aValue = myInstructions.ParGuidParValueDictionary[parGuid];
                cmostParamArguments = cmostParamArguments + aName + "=" + aValue + ",";
            }

            // Drops the trailing comma. Example: inputs Poro=0.2 and Perm=100 with output
            // File=a.inc give "Poro=0.2,Perm=100,File=a.inc" before the final quoting call. At
            // least one parameter is needed, since Remove throws on an empty string.
            cmostParamArguments = cmostParamArguments.Remove(cmostParamArguments.Length - 1);
            cmostParamArguments = cmostParamArguments.CmostAddDoubleQuotationMarks();

            return cmostParamArguments;
        }
    }
}
