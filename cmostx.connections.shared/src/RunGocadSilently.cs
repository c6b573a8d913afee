/*
 * Configures a pre-simulation command that runs SKUA-GOCAD without its UI on a project file and a
 * script, and builds the command-line arguments for that run. Each path setter ignores null and
 * raises a change notification only when the value differs. GetProcessStartInfoArguments joins the
 * switches, the quoted project path and the single script argument.
 * SetMasterXmlUseMasterScriptFile reads the master script and takes the master XML name and
 * relative path from the first line that names an XML parameter file.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace cmostx.connections.shared
{
    public class RunGocadSilently : PreSimulationCommand
    {
        #region Constructors

        /// <summary>
        /// Create a new instance of an empty RunGocadSilently.
        /// This routine is also used by the deserialization.
        /// </summary>
        private RunGocadSilently()
        {
        }


        /// <summary>
        /// Normal routine that is used to create a new instance.
        /// Do NOT make it public otherwise it will be treated as 
        /// an element to be serialized by the parent.
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        public static RunGocadSilently CreateNew(string commandName)
        {
            return new RunGocadSilently
            {
                Name = commandName,
            };
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Name of command, shown at CMOST command list.
        /// </summary>
        public override string ExecutableTypeNote
        {
            get
            {
                return "Run SKUA-GOCAD Silently";
            }
        }

        /// <summary>
        /// This default keeps its surrounding spaces because it is assigned directly. Values set
        /// through the property are trimmed.
        /// </summary>
        private string executableSwitches = " --no-ui ";

        public override string ExecutableSwitches
        {
            get
            {
                return executableSwitches;
            }
            set
            {
                // The incoming text is compared before it is trimmed, and only the trimmed form is
                // stored.
                if (value != null && value != this.executableSwitches)
                {
                    this.executableSwitches = value.Trim();
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        private string gocadProjectFileRelativePath = string.Empty;

        [Required]
        public string GocadProjectFileRelativePath
        {
            get
            {
                return gocadProjectFileRelativePath;
            }
            set
            {
                if (value != null && value != gocadProjectFileRelativePath)
                {
                    gocadProjectFileRelativePath = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        private string gocadMasterScriptFileRelativePath = string.Empty;

        [Required]
        public string GocadMasterScriptFileRelativePath
        {
            get
            {
                return gocadMasterScriptFileRelativePath;
            }
            set
            {
                if (value != null && value != gocadMasterScriptFileRelativePath)
                {
                    gocadMasterScriptFileRelativePath = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        private string gocadMasterXmlFileRelativePath = string.Empty;

        [Required]
        public string GocadMasterXmlFileRelativePath
        {
            get
            {
                return gocadMasterXmlFileRelativePath;
            }
            set
            {
                if (value != null && value != gocadMasterXmlFileRelativePath)
                {
                    gocadMasterXmlFileRelativePath = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        private string gocadMasterXmlFileName = string.Empty;
        [Required]
        public string GocadMasterXmlFileName
        {
            get
            {
                return gocadMasterXmlFileName;
            }
            set
            {
                if (value != null && value != gocadMasterXmlFileName)
                {
                    gocadMasterXmlFileName = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        #endregion Properties


        #region Public Methods

        /// <summary>
        /// Return list of all cmost objects in the command.
        /// </summary>
        /// <returns></returns>
        public override List<CmostRootObject> GetAllCmostObjects()
        {
            // The script argument field is the only object returned. The path properties are plain
            // strings and are not part of this list.
            return new List<CmostRootObject>
            {
                scriptArg
            };
        }

        public override bool NeedParameterValuesFile { get { return false; } }

        public override bool NeedTmpDatasetFile { get { return false; } }

        public override string GetProcessStartInfoArguments(string absolutePathOfDataset)
        {
            // The project path is placed on the command line as stored, still relative, with
            // quotation marks added so that spaces in it survive.
            string quotedProjectPath = gocadProjectFileRelativePath.CmostAddDoubleQuotationMarks();

            string script = this.scriptArg.GetArgumentString(absolutePathOfDataset);

            // With the default switches the result is a space, " --no-ui ", two spaces, the quoted
            // project path, a space and the script argument. Empty switches are left out together
            // with their spacing.
            if (!string.IsNullOrEmpty(this.ExecutableSwitches))
            {
                return " " + ExecutableSwitches + "  " + quotedProjectPath + " " + script;
            }

            return " " + quotedProjectPath + " " + script;
        }

        /// <summary>
        /// Nothing happens when no script path is set. The XML relative path is cleared before
        /// reading, so a missing script or a script with no matching line leaves it empty while the
        /// XML file name keeps its old value. Fields are written directly, so no change
        /// notification is raised.
        /// </summary>
        public void SetMasterXmlUseMasterScriptFile(string projectFolder)
        {
            if (string.IsNullOrEmpty(this.gocadMasterScriptFileRelativePath)) return;

            // The relative script path is resolved against projectFolder. An already absolute path
            // is kept as it is.
            string masterScriptPath = Path.GetFullPath(gocadMasterScriptFileRelativePath, projectFolder);

            this.gocadMasterXmlFileRelativePath = string.Empty;
            if (File.Exists(masterScriptPath))
            {
                string[] lines = File.ReadAllLines(masterScriptPath, Encoding.Default);
                // The greedy .+ captures the text after file " on a gocad load_xml_parameters
                // line, up to the last following quote. For a line ending file "a.xml" the match
                // is a.xml.
                Regex gocadBefore2023 = new Regex(@"(?<=gocad load_xml_parameters.+file "").+(?="")", RegexOptions.None);

                // The following is for the changes in Gocad 2023.1
                Regex gocadSkuaVersion2023 = new Regex(@"(?<=MacroCommandLoadFromFile.+files "").+(?<=xml)", RegexOptions.None);
                // The second pattern captures the text after files " on a MacroCommandLoadFromFile
                // line, up to the last xml, and needs no closing quote. Lines are scanned in
                // order, and the first line that matches either pattern decides the result.
                foreach (string line in lines)
                {
                    Match gocadMatch = gocadBefore2023.Match(line);
                    Match gocadSkuaVersion2023Match = gocadSkuaVersion2023.Match(line);

                    // The older pattern is checked first, so it wins on a line that matches both.
                    if (gocadMatch.Success) // version 2022.10 earlier where the structure of -run-script has not been changed for -pre-oper
                    {
                        // The name is resolved against the script's folder and stored relative to
                        // projectFolder. For a script at P/scripts/m.txt naming a.xml, the stored
                        // path is scripts/a.xml.
                        string xmlFile = Path.Combine(Path.GetDirectoryName(masterScriptPath) ?? throw new InvalidOperationException(), gocadMatch.Value);
                        this.gocadMasterXmlFileName = gocadMatch.Value;
                        this.gocadMasterXmlFileRelativePath = Path.GetRelativePath(projectFolder, xmlFile);
                        return;
                    }
                    if (gocadSkuaVersion2023Match.Success) // for version 2023.1 skua
                    {
                        string xmlFilePath = Path.Combine(Path.GetDirectoryName(masterScriptPath) ?? throw new InvalidOperationException(), gocadSkuaVersion2023Match.Value);
                        this.gocadMasterXmlFileName = gocadSkuaVersion2023Match.Value;
                        this.gocadMasterXmlFileRelativePath = Path.GetRelativePath(projectFolder, xmlFilePath);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// This is the one script argument, emitted with the -run-script switch text and typed as a
        /// GOCAD script file.
        /// </summary>
        private readonly PreSimExeFileArgument scriptArg = new(@"  -run-script  ", PreSimFileTypes.GocadScriptFile);

        #endregion Public Methods
    }
}
