/*
 * Abstract base for a named command run before a simulation. The XmlInclude attributes let
 * XmlSerializer read and write the four listed subclasses through this base type. Subclasses
 * supply the type note, whether temporary dataset and parameter files are needed, and the argument
 * string. The base holds the active flag, the time limit and the executable path, and combines
 * them into a command-line preview.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using SYVOLIA.CmostPlus.Validation;
using System.Collections.Generic;

namespace cmostx.connections.shared
{
    [XmlInclude(typeof(RunBuilderSilently))]
	[XmlInclude(typeof(RunGocadSilently))]
	[XmlInclude(typeof(RunPetrelSilently))]
	[XmlInclude(typeof(GenericPreSimulationCommand))]
    public abstract class PreSimulationCommand : CmostNamedObjectCollection
	{
		[DisplayName("Executable Type")]
        [NeedDataGridViewColumn(100)]
        public abstract string ExecutableTypeNote { get; }

		public abstract bool NeedTmpDatasetFile { get; }

		public abstract bool NeedParameterValuesFile { get; }

		public abstract string GetProcessStartInfoArguments(string datFullPath);

		private bool active = true;
		[DisplayName("Active")]
		[NeedDataGridViewColumn(60)]
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				if (value != active)
				{
					active = value;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		private int maxExecutionTimeMinutes = 45;
		[DisplayName("Max Execution Time (min)")]
		[NeedDataGridViewColumn(80)]
		public int MaxExecutionTimeMinutes
		{
			get
			{
				return maxExecutionTimeMinutes;
			}
			set
			{
				// Values below 1 are ignored, so the limit stays at least one minute. The default
				// is 45.
				if (value != maxExecutionTimeMinutes && value >= 1)
				{
					maxExecutionTimeMinutes = value;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		private string executablePath = string.Empty;
		[Required]
		[DisplayName("Executable (Absolute or Relative) Path")]
		public string ExecutablePath
		{
			get { return executablePath; }
			set
			{
				if (value != null && value != executablePath)
				{
					executablePath = value.Trim();
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
					// A notice is also raised for ExecutableSwitches, because a subclass can
					// derive its switches from the executable path.
					notifyPropertyChanged(() => ExecutableSwitches);
				}
			}
		}

		/// <summary>
		/// By default there are no switches, and the setter discards the value. Subclasses override
		/// the property to store or compute their switches.
		/// </summary>
		public virtual string ExecutableSwitches
		{
			get { return string.Empty; }
			set { }
		}

		public override string ToString()
		{
			return "Pre-Simulation Command: " + Name;
		}

		public virtual string GetCommandLinePreview(List<Parameter> parameters, string datFullPath)
		{
			if (string.IsNullOrEmpty(executablePath))
			{
				return string.Empty;
			}

			// The folder two levels above the dataset is used as the base for relative executable
			// paths. For example, C:\p\design\run\x.dat gives C:\p\design.
			string designFolder = Path.GetDirectoryName(Path.GetDirectoryName(datFullPath));
			string path = GetProcessStartInfoFileName(designFolder).CmostAddDoubleQuotationMarks();
			string args = GetProcessStartInfoArguments(datFullPath);
			return path + " " + args;
		}

		public string GetProcessStartInfoFileName(string projectFolder)
		{
			if (!String.IsNullOrEmpty(executablePath))
			{
				// A relative path is resolved against projectFolder. An absolute path is returned
				// in its full form.
				return Path.GetFullPath(executablePath, projectFolder);
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
