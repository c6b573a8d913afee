/*
 * A fixed-configuration command that runs a builder executable silently, passing a temporary
 * dataset file as input and a dataset file as output. CreateNew looks up the latest Builder.exe,
 * falls back to Resgb.exe when that is missing, and leaves the path empty if the lookup throws.
 * The switches are chosen from the executable path, and the two file arguments are built from the
 * dataset path.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;

namespace cmostx.connections.shared
{
	public class RunBuilderSilently : PreSimulationCommand
	{
		private readonly string executableOldBuilderSwitches = "-g -s -SilentExec";
		private readonly string executableSwitches = "-SilentExec";
		private readonly PreSimExeFileArgument tmpArg = new PreSimExeFileArgument("-f", PreSimFileTypes.TemporaryDatasetFile);
		private readonly PreSimExeFileArgument datArg = new PreSimExeFileArgument("-o", PreSimFileTypes.SyvoliaDatFile);

		private RunBuilderSilently() : base()
		{
		}

		public static RunBuilderSilently CreateNew(string commandName)
		{
			var result = new RunBuilderSilently { Name = commandName };

			try
			{
				string exePath = StringUtilities.GetSyvoliaExeFullPathForTheLatestVersion("Builder.exe");
				if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
				{
					exePath = StringUtilities.GetSyvoliaExeFullPathForTheLatestVersion("Resgb.exe");
				}
				result.ExecutablePath = exePath;
			}
			catch
			{
				result.ExecutablePath = string.Empty;
			}

			return result;
		}

		public override string ExecutableTypeNote => "Run Builder Silently";
		public override string ExecutableSwitches
		{
			get
			{
				var result = executableSwitches;
				// A path containing resgb.exe, in any letter case, gets the longer switch set. Any
				// other path, including an empty one, gets -SilentExec. There is no setter
				// override, so the inherited base setter ignores assignments.
				if (!string.IsNullOrWhiteSpace(ExecutablePath) && ExecutablePath.ToLowerInvariant().Contains(@"Resgb.exe".ToLowerInvariant()))
				{ result = executableOldBuilderSwitches; }
				return result;
			}
		}

		public override bool NeedParameterValuesFile => false;
		public override bool NeedTmpDatasetFile => true;

		public override List<CmostRootObject> GetAllCmostObjects()
		{
			return new List<CmostRootObject>() { tmpArg, datArg };
		}

		public override string GetProcessStartInfoArguments(string absolutePathOfDataset)
		{
			string tmp = tmpArg.GetArgumentString(absolutePathOfDataset);
			string dat = datArg.GetArgumentString(absolutePathOfDataset);
			// For example, a Builder.exe path and C:\d\r.dat give -SilentExec, then -f with the
			// quoted C:\d\r.tmp, then -o with the quoted C:\d\r.dat.
			return $"{ExecutableSwitches} {tmp} {dat}";
		}
	}
}
