using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace cmostx.connections.shared
{
    /// <summary>
    /// Pre-simulation command that runs a Petrel workflow with no interface and maps study
    /// parameters to workflow input and output names.
    /// </summary>
    public class RunPetrelSilently : PreSimulationCommand
    {
        #region Constructors

        /// <summary>
        /// Create a new instance of an empty RunPetrelSilently.
        /// This routine is also used by the deserialization.
        /// </summary>
        private RunPetrelSilently()
        {
            // Forward list edits as property changes so that adding or removing a workflow
            // parameter is reported like a setter change.
            this.WorkflowInputParameters.ListChanged += workflowInputParameters_ListChanged;
            this.WorkflowOutputParameters.ListChanged += workflowOutputParameters_ListChanged;
        }


        /// <summary>
        /// Normal routine that is used to create a new instance.
        /// Do NOT make it public otherwise it will be treated as 
        /// an element to be serialized by the parent.
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        public static RunPetrelSilently CreateNew(string commandName)
        {
            return new RunPetrelSilently
            {
                Name = commandName,
            };
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Name of command, shown at CMOST command list. 
        /// This is a read only property.
        /// </summary>
        public override string ExecutableTypeNote
        {
            get
            {
                return "Run Petrel Silently";
            }
        }


        public override bool NeedParameterValuesFile { get { return false; } }

        public override bool NeedTmpDatasetFile { get { return false; } }

        [Required]
        public string PetrelProjectFileAbsolutePath
        {
            get
            {
                return this.petrelProjectFileAbsolutePath;
            }
            set
            {
                // No null check here, unlike the other command; a null assigned here would reach
                // the later Trim and concatenation calls.
                if (value != this.petrelProjectFileAbsolutePath)
                {
                    this.petrelProjectFileAbsolutePath = value;

                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        public string WorkflowName
        {
            get
            {
                return this.workflowName;
            }
            set
            {
                if (value != this.workflowName)
                {
                    this.workflowName = value;

                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        public string PetrelLicensePackage
        {
            get
            {
                return this.petrelLicensePackage;
            }
            set
            {
                if (value != this.petrelLicensePackage)
                {
                    this.petrelLicensePackage = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        /// <summary>
        /// Binding list of workflow input parameters.
        /// </summary>
        public BindingList<PetrelWorkflowParam> WorkflowInputParameters { get; } = new BindingList<PetrelWorkflowParam>();


        /// <summary>
        /// Binding list of workflow output parameters.
        /// </summary>
        public BindingList<PetrelWorkflowParam> WorkflowOutputParameters { get; } = new BindingList<PetrelWorkflowParam>();


        public bool IsRunAllWorkflow
        {
            get
            {
                return this.isRunAllWorkflow;
            }
            set
            {
                if (value != this.isRunAllWorkflow)
                {
                    this.isRunAllWorkflow = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        /// <summary>
        /// Extra String entered by user that will be appended to the end of Petrel command line.
        /// </summary>
        public string AdditionalExecutableSwitches
        {
            get
            {
                return this.additionalExecutableSwitches;
            }
            set
            {
                if (value != this.additionalExecutableSwitches)
                {
                    this.additionalExecutableSwitches = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        /// <summary>
        /// Indicate that J index is increasing in opposite direction compared to Y coordinate
        /// </summary>
        public bool ReverseJIndex
        {
            get
            {
                return this.reverseJIndex;
            }
            set
            {
                if (this.reverseJIndex != value)
                {
                    this.reverseJIndex = value;
                    this.notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                    // IsJOrKReversed is derived from both flags, so each flag change also raises a
                    // change for it.
                    this.notifyPropertyChanged(() => IsJOrKReversed);
                }
            }
        }


        /// <summary>
        /// Indicate that K index is increasing in opposite direction compared to Z coordinate
        /// </summary>
        public bool ReverseKIndex
        {
            get
            {
                return this.reverseKIndex;
            }
            set
            {
                if (this.reverseKIndex != value)
                {
                    this.reverseKIndex = value;
                    this.notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                    this.notifyPropertyChanged(() => IsJOrKReversed);
                }
            }
        }


        /// <summary>
        /// Indicate that either J or K index is increasing in opposite direction compared to Y/Z coordinate, or not.
        /// </summary>
        public bool IsJOrKReversed
        {
            get { return this.reverseJIndex || this.reverseKIndex; }
        }



        /// <summary>
        /// Maximum grid block index along I-direction.
        /// </summary>
        public int IMax
        {
            get
            {
                return this.iMax;
            }
            set
            {
                if (this.iMax != value)
                {
                    this.iMax = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        /// <summary>
        /// Maximum grid block index along J-direction.
        /// </summary>
        public int JMax
        {
            get
            {
                return this.jMax;
            }
            set
            {
                if (this.jMax != value)
                {
                    this.jMax = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        /// <summary>
        /// Maximum grid block index along K-direction.
        /// </summary>
        public int KMax
        {
            get
            {
                return this.kMax;
            }
            set
            {
                if (this.kMax != value)
                {
                    this.kMax = value;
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
            return new List<CmostRootObject>();
        }


        /// <summary>
        /// Get all validation results that the object generates
        /// </summary>
        /// <returns></returns>
        public override ValidationResults GetValidationResults()
        {
            ValidationResults results = base.GetValidationResults();

            // Inactive commands report only the base results.
            if (Active)
            {
                // check Petrel workflow name
                if (!this.isRunAllWorkflow && this.WorkflowName.Trim() == string.Empty)
                {
                    ValidationResult validationResult = new ValidationResult(ValidationType.Error, "Petrel workflow name is missing.");
                    validationResult.Object = this;
                    results.Add(validationResult);
                }

                // check petrel workflow input parameters
                if (this.WorkflowInputParameters.Count == 0)
                {
                    ValidationResult validationResult = new ValidationResult(ValidationType.Error, "No input parameters defined for Petrel workflow.");
                    validationResult.Object = this;
                    results.Add(validationResult);
                }


                // check petrel workflow output parameters
                if (this.WorkflowOutputParameters.Count == 0)
                {
                    ValidationResult validationResult = new ValidationResult(ValidationType.Error, "No output parameters defined for Petrel workflow.");
                    validationResult.Object = this;
                    results.Add(validationResult);
                }

                // check model dimensions for reversing undefined in case any of J, K indices need to be reversed
                if (this.reverseJIndex || this.reverseKIndex)
                {
                    // All three maxima default to 1, so a product of 1 means the grid size was
                    // left at its default; any dimension above 1 suppresses the warning.
                    if (this.iMax * this.jMax * this.kMax == 1)
                    {
                        ValidationResult validationResult = new ValidationResult(ValidationType.Warning, "Grid dimensions are needed for reversing J/K indexing orders.");
                        validationResult.Object = this;
                        results.Add(validationResult);
                    }
                }
            }

            return results;
        }


        /// <summary>
        /// Generate command line preview
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="datFullPath"></param>
        /// <returns></returns>
        public override string GetCommandLinePreview(List<Parameter> parameters, string datFullPath)
        {
            // check if path is given
            if (string.IsNullOrEmpty(this.ExecutablePath)) return string.Empty;
            
            // The working directory is two folders above the dataset, for example C:\a\b\c.dat
            // gives C:\a.
            string workingDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(datFullPath));
            string commandLinePreview = this.GetProcessStartInfoFileName(workingDir).CmostAddDoubleQuotationMarks();
            // An empty dataset path is passed because these arguments do not use it.
            string arguments = this.GetProcessStartInfoArguments(string.Empty);

            // add parameters to command line
            arguments += " -sparm ";
            string argumentString = string.Empty;
            foreach (PetrelWorkflowParam inputPar in this.WorkflowInputParameters)
            {
                // Text parameters keep the word "preview"; other parameters get a random value
                // shown with two decimals.
                string previewValue = "preview";
                // Workflow parameters whose GUID matches no study parameter are left out of the
                // preview.
                Parameter par = parameters.Find(x => x.Guid == inputPar.ParameterGuid);
                if (par != null)
                {
                    // generate random number for non-text parameters only, otherwise use a placeholder
                    if (par.Source != ParSource.DiscreteText)
                    {
                        previewValue = RandomService.NextDouble(0, 1).ToF2();
                    }

                    argumentString += par.Name + "=" + previewValue + ",";
                }
            }

            foreach (PetrelWorkflowParam outputPar in this.WorkflowOutputParameters)
            {
                Parameter par = parameters.Find(x => x.Guid == outputPar.ParameterGuid);
                if (par != null)
                {
                    // Output parameters are shown with a sample include file name in place of a
                    // real run file.
                    argumentString += par.Name + "=" + "00001_preview.inc,";
                }
            }

            // Removes the trailing comma left by the loops, then quotes the whole name=value list
            // as one argument.
            argumentString = argumentString.TrimEnd(",".ToCharArray());
            argumentString = argumentString.CmostAddDoubleQuotationMarks();

            arguments += argumentString;

            // append to file name
            return commandLinePreview + " " + arguments;
        }


        /// <summary>
        /// Create the string that is passed onto CMOST process start info.
        /// </summary>
        /// <param name="absolutePathOfDataset"></param>
        /// <returns></returns>
        public override string GetProcessStartInfoArguments(string absolutePathOfDataset)
        {
            // ProjectPath [Switches]
            // See Petrel documentation for a detailed explanation of each switch

            string arguments = string.Empty;

            // Running all workflows takes priority over a named workflow; with neither set no
            // workflow switch is written.
            if (this.isRunAllWorkflow)
            {
                arguments = "-runAllworkflows";
            }
            else if (this.workflowName != string.Empty)
            {
                arguments = "-runWorkflow " + this.workflowName;
            }

            if (petrelLicensePackage != string.Empty) arguments += " -licensePackage " + this.petrelLicensePackage;

            // The project path is quoted only if not already quoted, so a path entered with quotes
            // is not wrapped twice.
            arguments = arguments + " " + this.petrelProjectFileAbsolutePath.CmostAddDoubleQuotationMarksIfNotDouble();

            arguments += " -exit -quiet";

            // User switches go last, after -exit -quiet.
            arguments = arguments + " " + this.additionalExecutableSwitches; //extra

            return arguments;
        }

        #endregion Public Methods


        #region Private Methods

        private void workflowInputParameters_ListChanged(object sender, ListChangedEventArgs e)
        {
            notifyPropertyChanged(() => this.WorkflowInputParameters);
        }

        private void workflowOutputParameters_ListChanged(object sender, ListChangedEventArgs e)
        {
            notifyPropertyChanged(() => this.WorkflowOutputParameters);
        }

        #endregion Private Methods


        #region Member Variables

        private string petrelProjectFileAbsolutePath = string.Empty;

        private string petrelLicensePackage = string.Empty;
        private string workflowName = string.Empty;
        private bool isRunAllWorkflow = false;
        private string additionalExecutableSwitches = string.Empty;

        /// <summary>
        /// The J index is reversed by default, so a new command starts with IsJOrKReversed true.
        /// </summary>
        private bool reverseJIndex = true;
        private bool reverseKIndex = false;

        /// <summary>
        /// 1 in every direction is the unset state checked in GetValidationResults.
        /// </summary>
        private int iMax = 1;
        private int jMax = 1;
        private int kMax = 1;

        #endregion Member Variables
    }
}
