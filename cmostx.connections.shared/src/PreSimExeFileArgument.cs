/*
 * Describes one command-line argument for a pre-simulation executable: a switch, a file type, and
 * a path used only for user-chosen files. GetArgumentString turns it into text using the dataset's
 * absolute path. For the experiment-tagged types, the file name is the dataset path with a
 * different extension. PreSimFileTypesConverter supplies display names for the file types and
 * reads them back.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;

namespace cmostx.connections.shared
{
    public class PreSimExeFileArgument : CmostRootObject
	{
		private string argumentSwitch = String.Empty;
		private string userSpecifiedFilePath = String.Empty;
		private PreSimFileTypes argumentFileType = PreSimFileTypes.Undefined;

		private PreSimExeFileArgument() : base()
		{
		}

		/// <summary>
		/// Sets the fields directly without trimming or change notices. Commands with fixed
		/// arguments use this constructor.
		/// </summary>
		public PreSimExeFileArgument(string argSwitch, PreSimFileTypes argFileType) : this()
		{
			argumentSwitch = argSwitch;
			argumentFileType = argFileType;
		}

		public static PreSimExeFileArgument CreateNew()
		{
			return new PreSimExeFileArgument();
		}

		[DisplayName("Argument Switch")]
		[NeedDataGridViewColumn(100)]
		public string ArgumentSwitch
		{
			get
			{
				return argumentSwitch;
			}
			set
			{
				// The comparison is made before trimming. Null is stored as an empty string, so
				// the switch is never null after a set.
				if (value != argumentSwitch)
				{
					argumentSwitch = value?.Trim() ?? String.Empty;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		[DisplayName("Argument File Type")]
		[NeedDataGridViewColumn(300)]
		[ReadOnly(true)]
		public PreSimFileTypes ArgumentFileType
		{
			get
			{
				return argumentFileType;
			}
			set
			{
				if (value != argumentFileType)
				{
					argumentFileType = value;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		[DisplayName("Argument File")]
		[NeedDataGridViewColumn(350, cellLookupString: true)]
		public string UserSpecifiedFilePath
		{
			get
			{
				return userSpecifiedFilePath;
			}
			set
			{
				// Unlike the switch, the path is stored untrimmed and null is accepted.
				if (value != userSpecifiedFilePath)
				{
					userSpecifiedFilePath = value;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		/// <summary>
		/// Undefined returns the bare switch. UserFile returns the switch, a space and the user
		/// path passed through CmostAddDoubleQuotationMarks. An empty switch therefore leaves a
		/// leading space before the file.
		/// </summary>
		public string GetArgumentString(string absolutePathOfDataset)
		{
			if (argumentFileType == PreSimFileTypes.Undefined)
			{
				return argumentSwitch;
			}
			else if (argumentFileType == PreSimFileTypes.UserFile)
			{
				return argumentSwitch + " " + userSpecifiedFilePath.CmostAddDoubleQuotationMarks();
			}
			else 
			{
                // SyvoliaDatFile and any unlisted type fall back to the dataset's own name with .dat.
                // Example: C:\d\run1.dat with ParameterFile gives "C:\d\run1.par".
                string ext = ".dat";
                switch (argumentFileType)
                {
                    case PreSimFileTypes.ParameterFile: ext = ".par"; break;
                    case PreSimFileTypes.TemporaryDatasetFile: ext = ".tmp"; break;
                    case PreSimFileTypes.GocadScriptFile: ext = ".script"; break;
                }
				// Path.ChangeExtension replaces only the last extension, or appends one if the
				// path has none. For example, C:\d\run1 with TemporaryDatasetFile becomes
				// C:\d\run1.tmp.
				string fileName = Path.ChangeExtension(absolutePathOfDataset, ext).CmostAddDoubleQuotationMarks();
				return argumentSwitch + " " + fileName;
			}
		}
	}

    public class PreSimFileTypesConverter : EnumConverter
    {
        /// <summary>
        /// The map is static and shared. It is filled by the first constructor call for
        /// PreSimFileTypes. Undefined maps to an empty string, so converting an empty string back
        /// yields Undefined.
        /// </summary>
        private static readonly Dictionary<PreSimFileTypes, string> map = new Dictionary<PreSimFileTypes, string>();
        public PreSimFileTypesConverter(Type enumType)
            : base(enumType)
        {
            if (enumType == typeof(PreSimFileTypes) && map.Count == 0)
            {
                map.Add(PreSimFileTypes.ParameterFile, "Experiment-Name-Tagged Parameter File (.par)");
                map.Add(PreSimFileTypes.TemporaryDatasetFile, "Experiment-Name-Tagged Temporary Dataset File (.tmp)");
                map.Add(PreSimFileTypes.SyvoliaDatFile, "Experiment-Name-Tagged Dataset File (.dat)");
                map.Add(PreSimFileTypes.GocadScriptFile, "Experiment-Name-Tagged GOCAD Script File (.script)");
                map.Add(PreSimFileTypes.UserFile, "User-Specified File");
                map.Add(PreSimFileTypes.Undefined, String.Empty);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is PreSimFileTypes fileType && destinationType == typeof(String))
            {
                return map[fileType];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Returns the first key whose display text matches exactly. The order follows the
                // dictionary's enumeration.
                IEnumerable<PreSimFileTypes> found = map.Keys.Where(key => map[key] == text);
                foreach (PreSimFileTypes t in found)
                {
                    return t;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
