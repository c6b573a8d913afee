/*
 * Models a pre-simulation command whose command line is free-form switches followed by one
 * argument string for each entry in an editable list of file arguments. Any edit to that list is
 * forwarded as a property-changed notice for the list property itself. Whether the run needs a
 * temporary dataset file or a parameter file is worked out from the file types present in the
 * list.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq;
using SYVOLIA.CmostPlus.DataStructures;
using cmostx.connections;

namespace cmostx.connections.shared
{
	public class GenericPreSimulationCommand : PreSimulationCommand
	{
		private string executableSwitches = String.Empty;

		public AllowSwapBindingList<PreSimExeFileArgument> PreSimFileArguments { get; } = new AllowSwapBindingList<PreSimExeFileArgument>();

		private GenericPreSimulationCommand() : base()
		{
			PreSimFileArguments.ListChanged += new ListChangedEventHandler(preSimFileArguments_ListChanged);
		}

		public static GenericPreSimulationCommand CreateNew(string commandName)
		{
            return new GenericPreSimulationCommand
            {
                Name = commandName
            };
		}

		public override string ExecutableTypeNote => "Generic Pre-Simulation Executable"; 
		public override string ExecutableSwitches 
		{
			get { return executableSwitches; }
			set
			{
				// Null is ignored. The comparison uses the untrimmed value, so a value that
				// differs only by surrounding whitespace still stores the trimmed text and raises
				// a notice.
				if (value != null && value != executableSwitches)
				{
					executableSwitches = value.Trim();
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}
		public override bool NeedTmpDatasetFile => PreSimFileArguments.Any(arg => arg.ArgumentFileType == PreSimFileTypes.TemporaryDatasetFile); 

		public override bool NeedParameterValuesFile => PreSimFileArguments.Any(arg => arg.ArgumentFileType == PreSimFileTypes.ParameterFile); 

		public override List<CmostRootObject> GetAllCmostObjects()
		{
			return PreSimFileArguments.Cast<CmostRootObject>().ToList();
		}

		public override string GetProcessStartInfoArguments(string absolutePathOfDataset)
		{
			string args = ExecutableSwitches;
			foreach (PreSimExeFileArgument arg in PreSimFileArguments)
			{
				// Switches come first, followed by each argument in list order, joined by single
				// spaces. For example, "-a" with arguments "-f x" and "-o y" gives "-a -f x -o y".
				// With empty switches there is no leading space.
				args = String.IsNullOrEmpty(args) ? arg.GetArgumentString(absolutePathOfDataset) : args + " " + arg.GetArgumentString(absolutePathOfDataset);
			}
			return args;
		}

		private void preSimFileArguments_ListChanged(object sender, ListChangedEventArgs e)
		{
			notifyPropertyChanged(() => PreSimFileArguments);
		}
	}
}
