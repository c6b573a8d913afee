/*
 * Holds application-wide constants: product identity, file extensions and dialog filters, table
 * column names, sentinel dates and numbers. It also holds two lists that the static constructor
 * fills once, the built-in formula functions and the reserved words. Static field initializers run
 * before the static constructor body, so the lists exist before Add is called. For the same
 * reason, the values the constructor assigns to ProductName, ProductVersion and ProductBuildTime
 * replace their initial defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class Constants
    {
        static Constants()
        {
            // Product name, version and build time come from the executable that started the
            // process, not from this library.
            Assembly assembly = Assembly.GetEntryAssembly();
            object[] customAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            // When the entry assembly has no product attribute, ProductName keeps its initializer
            // value "CMOST AI".
            if (customAttributes.Length >= 1)
            {
                ProductName = ((AssemblyProductAttribute)customAttributes[0]).Product;
            }

            Version version = assembly.GetName().Version;
            // The minor number is padded to two digits: version 2013.5 gives "2013.05" and 2013.10
            // gives "2013.10".
            ProductVersion = version.Major + "." + version.Minor.ToString("D2"); 

            // The build time is the assembly file's last write time; any exception here leaves
            // ProductBuildTime as an empty string, and the rest of the constructor still runs.
            try
            {
                DateTime buildTime = File.GetLastWriteTime(assembly.Location);
                ProductBuildTime = buildTime.CmostToIsoFormat(false);
            }
            catch
            {
            }

            //initialize CmostFunctions
            CmostFunctions.Add(new BuiltInFunction("IF", "IF(logical_test, value_if_true, value_if_false)"));
            // Each entry pairs a name with the Syntax text that BuiltInFunction.ToString returns.
            CmostFunctions.Add(new BuiltInFunction("LOOKUP", "LOOKUP(expression, [value1, value2, ...], [result1, result2, ...])"));

            CmostFunctions.Add(new BuiltInFunction("ABS", "ABS(number)"));
            CmostFunctions.Add(new BuiltInFunction("COS", "COS(number)"));
            CmostFunctions.Add(new BuiltInFunction("EXP", "EXP(number)"));
            CmostFunctions.Add(new BuiltInFunction("LN", "LN(number)"));
            CmostFunctions.Add(new BuiltInFunction("LOG10", "LOG10(number)"));
            CmostFunctions.Add(new BuiltInFunction("MAX", "MAX(number1, number2, ...)"));
            CmostFunctions.Add(new BuiltInFunction("MIN", "MIN(number1, number2, ...)"));
            CmostFunctions.Add(new BuiltInFunction("POWER", "POWER(number, power)"));
            CmostFunctions.Add(new BuiltInFunction("SIN", "SIN(number)"));
            CmostFunctions.Add(new BuiltInFunction("SQRT", "SQRT(number)"));
            CmostFunctions.Add(new BuiltInFunction("TAN", "TAN(number)"));

            // Reserved words mix literals with the tornado and column-name constants, so renaming
            // one of those constants also changes the reserved set.
            ReservedWords.Add("this");
            ReservedWords.Add(TornadoAverageName);
            ReservedWords.Add(TornadoMinimumName);
            ReservedWords.Add(TornadoMaximumName);
            ReservedWords.Add(TornadoTargetName);
            ReservedWords.Add(ColumnNameForParameter);
            ReservedWords.Add(ColumnNameForGuid);
            ReservedWords.Add("Dataset");
            ReservedWords.Add("Scheduler");
            ReservedWords.Add("Computer");
            ReservedWords.Add("Pattern");
            ReservedWords.Add("Source");
            ReservedWords.Add(ColumnDisplayNameForOptimal);
            // tool parameter names
            ReservedWords.Add("JobDirectory");
            ReservedWords.Add("JobName");
            ReservedWords.Add("JobDatFilePath");
            ReservedWords.Add("JobLogFilePath");
            ReservedWords.Add("JobOutFilePath");
            ReservedWords.Add("JobSrFilePath");
            ReservedWords.Add("JobFilePathWithoutExtension");
            ReservedWords.Add("CmtFileDirectoryName");
            ReservedWords.Add("CmmFilePath");
        }

        /// <summary>
        /// This is only the initial value; the static constructor replaces it when the entry
        /// assembly carries a product attribute.
        /// </summary>
        public static readonly string ProductName = "CMOST AI";
        public const string TornadoAverageName = "Average";
        public const string TornadoMinimumName = "Minimum";
        public const string TornadoMaximumName = "Maximum";
        public const string TornadoTargetName = "Target";

        /// <summary>
        /// The static constructor always sets this from the entry assembly version, in Major.MM
        /// form.
        /// </summary>
        public static readonly string ProductVersion = ""; //identity, for example 2013.10
        /// <summary>
        /// Stays empty if reading the file time fails; otherwise it holds the text from
        /// CmostToIsoFormat(false).
        /// </summary>
        public static readonly string ProductBuildTime = "";

        public const string SYVOLIAHome = "SYVOLIA_HOME";

        /// <summary>
        /// These are wildcard file-search patterns: "mx*.exe" matches any .exe file whose name
        /// starts with "mx".
        /// </summary>
        public const string IMEXSearchPattern = "mx*.exe";
        public const string GEMSearchPattern = "gm*.exe";
        public const string STARSSearchPattern = "st*.exe";

        public const string SYVOLIADict = "DICTS";

        public const string DefaultCommentIndicator = "**";

        public const string SyvoliaResgb = "Resgb.exe";
        public const string SyvoliaBuilder = "Builder.exe";
        public const string SpecialHistory = "Special History";

        //file selection filter
        public const string OpenSyvoliaFileFilter = "SYVOLIA Dataset(*.dat)|*.dat|SYVOLIA Result Files(*.sr3)|*.sr3|SYVOLIA Field History File(*.fhf)|*.fhf|All Files(*.*)|*.*";
        /// <summary>
        /// Filter strings alternate display text and pattern, separated by '|', as file dialogs
        /// expect; each pair is one entry in the dialog.
        /// </summary>
        public const string OpenSR3FileFilter = "SYVOLIA Simulation Result Files(*.sr3)|*.sr3|All Files(*.*)|*.*";
        public const string OpenDatFileFilter = "SYVOLIA Simulation Dataset(*.dat)|*.dat|All Files(*.*)|*.*";
        public const string OpenCmmFileFilter = "SYVOLIA Master Dataset(*.cmm)|*.cmm|All Files(*.*)|*.*";
        public const string OpenResultsFileFilter = "SYVOLIA Results Project Files(*.results)|*.results|All Files(*.*)|*.*";
        public const string OpenFhfFileFilter = "SYVOLIA Field History Files(*.fhf)|*.fhf|All Files(*.*)|*.*";
        public const string OpenCmpFileFilter = "CMOST Project Files(*.cmp)|*.cmp|All Files(*.*)|*.*";
        public const string OpenCmsFileFilter = "CMOST Study Files(*.cms)|*.cms|All Files(*.*)|*.*";
        /// <summary>
        /// A semicolon joins several patterns into one entry, so "*.exe;*.bat" lists both kinds
        /// under one choice.
        /// </summary>
        public const string OpenExeFileFilter = "Executable Files(*.exe;*.bat)|*.exe;*.bat|All Files(*.*)|*.*";
        public const string OpenGocadPrjFilter = "Project Files(*.sprj)|*.sprj|Project Files(*.gprj)|*.gprj|All Files(*.*)|*.*";
        public const string OpenGocadScriptFilter = "Script Files(*.script)|*.script|All Files(*.*)|*.*";
        public const string OpenGocadXmlFilter = "Xml Files(*.xml)|*.xml|All Files(*.*)|*.*";
        /// <summary>
        /// Unlike the other filters, this one has no All Files entry.
        /// </summary>
        public const string OpenWellLogFilter = "Las Log File(*.las)|*.las|Single Well Log(*.log)|*.log|Multiple Wells Log(*.wlg)|*.wlg";
        public const string FileSelectionFilterPetrelProject = "Petrel Project File (*.pet)|*.pet|All Files (*.*)|*.*";
        public const string FileSelectionFilterExcelWorkBook = "Excel Workbook (*.xlsx)|*.xlsx|All Files (*.*)|*.*";
        public const string FileSelectionFilterExe = "Exe File (*.exe)|*.exe|All Files (*.*)|*.*";
        public const string FileSelectionFilterExcelXlsm = "Excel (*.xlsm)|*.xlsm|All Files (*.*)|*.*";
        public const string FileSelectionImportExperimentFilterOptions = "Text File (*.txt)|*.txt|CSV Format (*.csv)|*.csv|All Files (*.*)|*.*";

        /// <summary>
        /// The local pair has DateTimeKind.Unspecified and the Utc pair has DateTimeKind.Utc;
        /// DateTime comparison ignores Kind, so mixing the two compares clock values as they stand.
        /// </summary>
        public static readonly DateTime VeryOldDateTime = new DateTime(1000, 6, 8, 7, 45, 22);
        public static readonly DateTime VeryNewDateTime = new DateTime(9999, 8, 15, 11, 55, 28);
        public static readonly DateTime VeryOldDateTimeUtc = new DateTime(1000, 6, 8, 7, 45, 22, DateTimeKind.Utc);
        public static readonly DateTime VeryNewDateTimeUtc = new DateTime(9999, 8, 15, 11, 55, 28, DateTimeKind.Utc);
        public static readonly DateTime UndefinedJobTimeUtc = new DateTime(2008, 9, 8, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Matches the Windows Forms DateTimePicker minimum date; the picker rejects earlier dates.
        /// </summary>
        public static readonly DateTime MinValueAllowedForDateTimePicker = new DateTime(1753, 1, 1);

        /// <summary>
        /// Built on each access from the constructor-set values, for example "CMOST AI 2013.10".
        /// </summary>
        public static string ProductNameWithVersion => ProductName + " " + ProductVersion;

        //file extensions
        public const string ProjectFileExtension = ".cmp";
        public const string ProjectFolderExtension = ".cmpd";
        public const string StudyFileExtension = ".cms";
        public const string StudyFolderExtension = ".cmsd";

        public const string CmmExtension = ".cmm";
        public const string DatExtension = ".dat";
        public const string LogExtension = ".log";
        public const string OutExtension = ".out";
        public const string IrfExtension = ".irf";
        /// <summary>
        /// Compound extensions such as ".gmch.irf" end in a plain one, so Path.GetExtension returns
        /// only ".irf"; telling them apart needs EndsWith on the full file name.
        /// </summary>
        public const string IrfGeoExtension = ".gmch.irf";
        public const string MrfExtension = ".mrf";
        public const string MrfGeoExtension = ".gmch.mrf";
        public const string Sr3Extension = ".sr3";
        public const string Sr3GeomExtension = ".gmch.sr3";
        public const string Sr3RstrGeomExtension = ".rstr.gmch.sr3";
        public const string RrfExtension = ".rrf";
        public const string RstExtension = ".rst";
        public const string HdfExtension = ".hdf";
        public const string VdrExtension = ".vdr";
        public const string ParExtension = ".par";
        public const string TmpExtension = ".tmp";
        public const string BakExtension = ".bak";
        public const string Bak2Extension = ".bak2";
        public const string SignalExtension = ".signal";
        public const string ScriptExtension = ".script";
        public const string LasExtension = ".las";
        /// <summary>
        /// Same text as LogExtension, so the extension alone cannot tell these two file kinds
        /// apart.
        /// </summary>
        public const string SingleWellLogExtension = ".log";
        public const string MultipleWellLogExtension = ".wlg";
        public const string IncludeExtension = ".inc";

        /// <summary>
        /// This name and ColumnNameForGuid are also added to ReservedWords.
        /// </summary>
        public const string ColumnNameForParameter = "Parameter";
        public const string ColumnNameForGuid = "Guid";
        public const string ColumnNameRealizationNumber = "RealizationNo";
        public const string ExperimentTableName = "ExperimentsTable";

        public const string ColumnNameForExperimentID = "ID";
        public const string ColumnDisplayNameForExperimentID = "Experiment ID";
        public const string ColumnNameForOptimal = "IsOpt";
        /// <summary>
        /// The display name "Optimal" is a reserved word; the column name "IsOpt" is not.
        /// </summary>
        public const string ColumnDisplayNameForOptimal = "Optimal";
        public const string ColumnNameForHighlight = "IsHighLight";
        public const string ColumnDisplayNameForHighlight = "User Highlight";
        public const string ColumnNameForSource = "Source";
        public const string ColumnDisplayNameForSource = "Source";

        public const string ColumnNameForProxyRole = "ProxyRole";
        public const string ColumnDisplayNameForProxyRole = "Proxy Role";

        public const string ColumnNameForStatus = "Status";
        public const string ColumnDisplayNameForStatus = "Status";

        public const string ColumnNameForJobGuid = "GuidOfSucceedJob";
        public const string ColumnDisplayNameForJobGuid = "Guid Of Succeed Job";

        public const string ExtendedProperty = "Type";
        public const string TableNameDetailTable = "DetailTable";
        public const string TableNameMasterTable = "MasterTable";

        /// <summary>
        /// Filled by the static constructor; readonly fixes only the list reference, so callers can
        /// still add or remove entries.
        /// </summary>
        public static readonly List<BuiltInFunction> CmostFunctions = new List<BuiltInFunction>();
        public static readonly List<string> ReservedWords = new List<string>();

        public const int DefaultInt = -99999;

        /// <summary>
        /// The "Global\" prefix puts the named mutex in the machine-wide kernel namespace, visible
        /// from every session.
        /// </summary>
        public const string NestMutex = @"Global\CmostNestServiceByCMGL";

        public const string Time = "Time";
        public const string Undefined = "Undefined";

        /// <summary>
        /// 1.235E-321 is a subnormal double, far below the smallest normal double of about
        /// 2.2E-308.
        /// </summary>
        public const double SmallDouble = 1.235E-321;

        public const double FieldDataTimeResolutionSeconds = 0.5;
        public const double FieldDataTimeResolutionPercent = 0.001;//0.01% * 10 = 0.1%
        public const float FieldDataDepthResolutionPercent = 0.05f;

        public const int MaxStringLengthToShowParameter = 50;
        public const string CMOSTModifiedLineIndicator = "CMOST$MODIFIED$LINE";

        //special Gocad scripting indication
        public const string GocadScriptOutputFileNameIndication = "write_sgrid_as_SYVOLIA_ascii_file";
        public const string GocadMacroScriptIndication = "macro::";
        public const string GocadMacroScriptOutputFileNameIndication = "cmostincludeparameters";
        public const string GocadOutputPoroIndication = "POR";
        public const string GocadOutputPermiIndication = "PERMI";
        public const string GocadOutputPermjIndication = "PERMJ";
        public const string GocadOutputPermkIndication = "PERMK";
        public const string GocadOutputGridIndication = "GRID";
        public const string GocadOutputTransfIndication = "TRANSF";
        public const string GocadOutputSconnectIndication = "SCONNECT";
        public const string GocadParameterFormulaPrefix = "ExperimentName + ";

        public const string LocalScheduleName = "Local";

        public const int MajorVersion2016 = 2016; //we use 2016 as the start of multiple task project
    }
}
