/*
 * Reads a simulation dataset as text and answers questions about it: the input time unit, the
 * simulation start and stop dates, the files it depends on, and the DATE/TIME schedule around WSRF
 * GRID output keywords. A reader is built only through the static factories, which load the lines
 * (optionally inlining INCLUDE files), keep a raw copy, make a cleaned copy and then detect the
 * time unit; every keyword scan relies on that order having run. Keyword scans over the cleaned
 * lines feed the file-name queries, while the <cmost> parameter scan and the schedule parser read
 * the raw copy. The schedule parser fills lists that stay on the instance and are exposed through
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;

using cmostx.connections.shared;

namespace cmostx.connections.legacy
{
	/// <summary>
	/// Holds the lines of one dataset plus the results of the last schedule parse, so one instance
	/// is meant to be queried after a factory has prepared it.
	/// </summary>
	public class DatasetReader
	{
		/// <summary>
		/// Cleaned lines, produced by processAllLines: trimmed, with everything from the first "**"
		/// removed and one leading '*' dropped.
		/// </summary>
		private string[] lines;
		/// <summary>
		/// Untouched copy of the lines as loaded; used by the &lt;cmost&gt; parameter scan and the
		/// schedule parser, which do their own comment handling.
		/// </summary>
		private string[] originalLines;
		/// <summary>
		/// Last index the keyword scans visit; -1 until processAllLines runs, so a scan before that
		/// sees no lines.
		/// </summary>
		private int stopLineIndex;
		/// <summary>
		/// Used only to resolve relative file names and to locate the dataset's directory;
		/// CreateFromDatLines stores a path here without reading it.
		/// </summary>
		private string datOrCmmFullPath;
		/// <summary>
		/// Set by getInputTimeUnit and used to turn a trailing TIME value into a stop date.
		/// </summary>
		private DatasetTimeUnits inputTimeUnit;
		/// <summary>
		/// Mode flags that survive between lines of the schedule parse: which WSRF GRID mode was
		/// seen last, and thus which list later DATE/TIME lines go to.
		/// </summary>
		private bool flagForAllWsrfGridTime;
		private bool flagForAllWsrfGrid0;
		private bool flagForAllWsrfGridTnext;
		/// <summary>
		/// Value of the first DATE line seen by the schedule parser; TIME values are added to it as
		/// days to form dates.
		/// </summary>
		private DateTime minimumDateInCmmFile;
		/// <summary>
		/// Include files that ReadAllLinesPlusIncludes inlined, recorded as written in the dataset;
		/// empty when includes were not read.
		/// </summary>
		private List<string> preLoadedIncludeFiles = new List<string>();
		/// <summary>
		/// Groups of dates collected between WSRF GRID lines; each inner list holds ISO dates, and
		/// for TIME lines a date followed by the day count.
		/// </summary>
		private List<List<string>> cmostDatesOrTimes = new List<List<string>>();
		/// <summary>
		/// Working group being filled; it is copied into cmostDatesOrTimes whenever a WSRF GRID
		/// line, STOP or the end of input closes it.
		/// </summary>
		private List<string> dateOrTimeSubList = new List<string>();
		private List<string> cmostDatesOrTimesWithTnext = new List<string>();
		private List<string> allDatesOrTimesInWsrfGrid0 = new List<string>();
		private List<string> allDatesOrTimesInWsrfGridTime = new List<string>();
		private List<string> allDatesOrTimesInWsrfGridTnext = new List<string>();
		/// <summary>
		/// Stay true until the first DATE or TIME line is met; they are set once per instance and
		/// GetPvdDatesAndTimes does not reset them.
		/// </summary>
		private bool isMinDateTime = true;
		private bool isMinTime = true;

		/// <summary>
		/// Stores only the path, so a factory must fill lines and call processAllLines before any
		/// keyword scan can see data.
		/// </summary>
		private DatasetReader(string theAbsolutePath)
		{
			datOrCmmFullPath = theAbsolutePath;
			lines = null;
			stopLineIndex = -1;
		}

		/// <param name="parametersDict">A null value passed to this method will be ignored if there is an include file with the same name.</param>
		public static DatasetReader CreateFromFile(string theAbsoluteFilePath, bool readIncludeFiles, bool processCmostInclude, Dictionary<string, string> parametersDict) {
			DatasetReader datasetReader = new DatasetReader(theAbsoluteFilePath);
			datasetReader.readAllLines(readIncludeFiles, processCmostInclude, parametersDict);
			datasetReader.processAllLines();
			datasetReader.getInputTimeUnit();
			return datasetReader;
		}

		/// <summary>
		/// Works from lines already in memory, so INCLUDE lines are not expanded and
		/// preLoadedIncludeFiles stays empty; the path is only used to resolve relative names.
		/// </summary>
		public static DatasetReader CreateFromDatLines(string pretendedAbsoluteFilePath, string[] datLines)
		{
			DatasetReader datasetReader = new DatasetReader(pretendedAbsoluteFilePath);
			// Copies the caller's array because processAllLines rewrites lines in place.
			string[] localLines = new string[datLines.Length];
			for (int i = 0; i < datLines.Length; i++)
			{
				localLines[i] = datLines[i];
			}
			datasetReader.lines = localLines;
			datasetReader.processAllLines();
			datasetReader.getInputTimeUnit();
			return datasetReader;
		}

		/// <summary>
		/// Setters replace the list instance; the schedule parser then clears and fills whichever
		/// instance is current at call time.
		/// </summary>
		public List<List<string>> CmostDatesOrTimes
		{
			get { return cmostDatesOrTimes; }
			set { cmostDatesOrTimes = value; }
		}
		/// <summary>
		/// One entry per TNEXT line: the next DATE as an ISO date, or the next TIME as an ISO date
		/// followed by its day count.
		/// </summary>
		public List<string> CmostDatesOrTimesWithTnext
		{
			get { return cmostDatesOrTimesWithTnext; }
			set { cmostDatesOrTimesWithTnext = value; }
		}
		public List<string> AllDatesOrTimesInWsrfGridTime
		{
			get { return allDatesOrTimesInWsrfGridTime; }
			set { allDatesOrTimesInWsrfGridTime = value; }
		}
		public List<string> AllDatesOrTimesInWsrfGrid0
		{
			get { return allDatesOrTimesInWsrfGrid0; }
			set { allDatesOrTimesInWsrfGrid0 = value; }
		}
		public List<string> AllDatesOrTimesInWsrfGridTnext
		{
			get { return allDatesOrTimesInWsrfGridTnext; }
			set { allDatesOrTimesInWsrfGridTnext = value; }
		}
		/// <summary>
		/// Set by the schedule parser to tell which WSRF GRID mode was last in force.
		/// </summary>
		public bool FlagForAllWsrfGridTime
		{
			get { return flagForAllWsrfGridTime; }
			set { flagForAllWsrfGridTime = value; }
		}
		public bool FlagForAllWsrfGrid0
		{
			get { return flagForAllWsrfGrid0; }
			set { flagForAllWsrfGrid0 = value; }
		}
		public bool FlagForAllWsrfGridTnext
		{
			get { return flagForAllWsrfGridTnext; }
			set { flagForAllWsrfGridTnext = value; }
		}
		/// <summary>
		/// Stays default(DateTime) until GetPvdDatesAndTimes meets a DATE line.
		/// </summary>
		public DateTime MinimumDateInCmmFile 
		{
			get { return minimumDateInCmmFile; }
			set { minimumDateInCmmFile = value; }
		}

		/// <summary>
		/// Uses the raw lines, so &lt;cmost&gt; tags inside ** comments are found too.
		/// </summary>
		public List<Parameter> GetCmostParameters()
		{
			return GetCmostParameters(originalLines);
		}

		/// <summary>
		/// Walks the cleaned lines: the first DATE/TIME line is the start and the last one before a
		/// STOP outside a TRIGGER...END_TRIGGER block is the stop. The start must be a DATE; a TIME
		/// stop is an offset from it in inputTimeUnit. Example: DATE 2000 01 01 then TIME 10 with
		/// day units gives 2000-01-11. If there is no DATE line first, both outputs are
		/// Constants.VeryOldDateTime.
		/// </summary>
		public void GetSimulationStartStopDateTime(out DateTime startDateTime, out DateTime stopDateTime)
		{
			bool insideTrigger = false;
			int startDateTimeLineNumber = -1;
			int stopDateTimeLineNumber = -1;
			string startDateTimeString = null;
			string stopDateTimeString = null;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].ToUpper(CultureInfo.InvariantCulture);
				if (!string.IsNullOrEmpty(line))
				{
					// An empty separator array splits on any whitespace.
					string[] tokens = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					if (tokens.Length >= 1)
					{
						if (tokens[0] == "DATE" || tokens[0] == "TIME")
						{
							if (startDateTimeString == null)
							{
								startDateTimeLineNumber = i;
								startDateTimeString = line;
							}
							stopDateTimeLineNumber = i;
							stopDateTimeString = line;
						}
						// A TRIGGER line opens a block in which STOP is ignored until END_TRIGGER;
						// DATE and TIME lines inside the block still count.
						if (tokens[0] == "TRIGGER")
						{
							insideTrigger = true;
						}
						if (insideTrigger)
						{
							if (tokens[0] == "END_TRIGGER")
							{
								insideTrigger = false;
							}
						}
						else
						{
							if (tokens[0] == "STOP")
							{
								break;
							}
						}
					}
				}
			}
			// Both strings are set together, so a non-null start means the stop string is also
			// set.
			if (startDateTimeString != null && startDateTimeString.StartsWith("DATE"))
			{
				// GetDateValue overwrites this argument, so it only fills the parameter slot.
				DateTime dtForRef = default(DateTime);

				startDateTime = GetDateValue(startDateTimeString, startDateTimeLineNumber, dtForRef);
				if (stopDateTimeString.StartsWith("DATE"))
				{
					stopDateTime = GetDateValue(stopDateTimeString, stopDateTimeLineNumber, dtForRef);
				}
				else //if time
				{
					double timeValue = GetTimeValue(stopDateTimeString, stopDateTimeLineNumber);
					switch (inputTimeUnit)
					{
						case DatasetTimeUnits.day:
							stopDateTime = startDateTime.AddDays(timeValue);
							break;
						case DatasetTimeUnits.hr:
							stopDateTime = startDateTime.AddHours(timeValue);
							break;
						case DatasetTimeUnits.min:
							stopDateTime = startDateTime.AddMinutes(timeValue);
							break;
						case DatasetTimeUnits.yr:
							// A year is taken as 365.2 days here, e.g. TIME 2 adds 730.4 days.
							stopDateTime = startDateTime.AddDays(timeValue * 365.2);
							break;
						default:
							stopDateTime = startDateTime.AddDays(timeValue);
							break;
					}
				}
			}
			else
			{
				startDateTime = Constants.VeryOldDateTime;
				stopDateTime = Constants.VeryOldDateTime;
			}
		}

		/// <summary>
		/// Parses the raw lines, so comment text and leading asterisks are handled by the parser
		/// itself.
		/// </summary>
		public void GetPvdDatesAndTimes()
		{
			GetPvdDatesAndTimes(originalLines);
		}

		/// <summary>
		/// Union of parent-run files, include names and binary data names, plus the bare name of
		/// each .cmgmseis file in the dataset's folder. Entries keep the form written in the
		/// dataset, and duplicates differing only by case are collapsed.
		/// </summary>
		public List<string> GetDependentFileNames()
		{
			//Warning: these two methods (GetCmostParameters and GetDependentFileNames) would yield unpredictable results if the SR3 file contains <cmost> statements
			List<string> allFiles = new List<string>();
			allFiles.AddRange(this.GetParentCaseFileNames());
			allFiles.AddRange(this.GetIncludeFileNames());
			allFiles.AddRange(this.GetBinaryDataFileNames());

			// Any error while listing the folder is swallowed, so the seismic files are simply
			// left out.
			try
			{
				string[] foundFiles = Directory.GetFiles(Path.GetDirectoryName(datOrCmmFullPath), "*.cmgmseis", SearchOption.TopDirectoryOnly);
				foreach (string foundFile in foundFiles)
				{
					allFiles.Add(Path.GetFileName(foundFile));
				}
			}
			catch
			{
			}

			return allFiles.CmostGetUniqueStringsIgnoreCase();
		}

		/// <summary>
		/// When includes were inlined at load time, only the INCLUDE lines that could not be read
		/// remain in the cleaned lines, so only those are returned here.
		/// </summary>
		public List<string> GetIncludeFileNames() {
			List<string> targetStrings = new List<string>();
			foreach (string includeString in this.getIncludeStrings()) {
				//Exclude includes which are also parameter files
				if (includeString.IndexOf("<cmost>", StringComparison.OrdinalIgnoreCase) < 0) {
					targetStrings.Add(includeString);
				}
			}
			return targetStrings.CmostGetUniqueStringsIgnoreCase();
		}

		/// <summary>
		/// Returns an empty string when no restart line exists or when its name holds a
		/// &lt;cmost&gt; expression that cannot be resolved without parameters.
		/// </summary>
		public string GetParentRestartString()
		{
			string restartString = this.getRestartString();
			if (!string.IsNullOrEmpty(restartString) && restartString.IndexOf("<cmost>", StringComparison.OrdinalIgnoreCase) < 0)
			{
				return restartString;
			}
			return string.Empty;
		}

		/// <summary>
		/// Gives an empty list when the restart string fails CmostIsValidPath, including the empty
		/// case returned for missing restarts.
		/// </summary>
		public List<string> GetParentCaseFileNames()
		{
			string parentPath = this.GetParentRestartString();
			if (parentPath.CmostIsValidPath())
			{
				return getAllParentFileNames(parentPath);
			}
			return new List<string>();
		}

		/// <summary>
		/// Names holding &lt;cmost&gt; expressions are dropped; whether a keyword had no file name
		/// is discarded here.
		/// </summary>
		public List<string> GetBinaryDataFileNames()
		{
			List<string> targetStrings = new List<string>();
			foreach (string binaryDataString in this.getBinaryDataStrings(out bool hasBinaryDataWithoutFileName))
			{
				//Exclude the parameter files
				if (binaryDataString.IndexOf("<cmost>", StringComparison.OrdinalIgnoreCase) < 0)
				{
					targetStrings.Add(binaryDataString);
				}
			}
			return targetStrings.CmostGetUniqueStringsIgnoreCase();
		}

		/// <summary>
		/// Unlike the plain queries, names written as &lt;cmost&gt; references are expanded through
		/// the design-table values in parameters, restart names are turned into absolute sr3 paths,
		/// and inlined include files are added back. hasBinaryDataWithoutFileName reports a binary
		/// data keyword with no quoted file name.
		/// </summary>
		public List<string> GetCmmDependentFileNames(BindingList<Parameter> parameters, out bool hasBinaryDataWithoutFileName)
		{
			List<string> targetStrings = new List<string>();

			// One restart string can expand into several names, one per design-table value.
			foreach (string realFileName in GetFileNamesFromString(getRestartString(), parameters))
			{
				if (realFileName.CmostIsValidPath())
				{
					//Getting the sr3 file name from rstr file names
					targetStrings.Add(getRealParentSr3Path(realFileName));
				}
			}

			foreach (string binaryDataString in this.getBinaryDataStrings(out hasBinaryDataWithoutFileName))
			{
				List<string> allStrings = DatasetReader.GetFileNamesFromString(binaryDataString, parameters);
				targetStrings.AddRange(allStrings);
			}

			foreach (string includeString in this.getIncludeStrings())
			{
				List<string> allStrings = DatasetReader.GetFileNamesFromString(includeString, parameters);
				targetStrings.AddRange(allStrings);
			}

			// Inlined include lines are no longer in lines, so their names come from the list
			// recorded at load time.
			targetStrings.AddRange(preLoadedIncludeFiles);

			return targetStrings.CmostGetUniqueStringsIgnoreCase();
		}

		/// <summary>
		/// Must run before processAllLines; with readIncludeFiles each readable INCLUDE line is
		/// replaced by the included file's lines.
		/// </summary>
		private void readAllLines(bool readIncludeFiles, bool processCmostInclude, Dictionary<string, string> parametersDict) {
			if(!readIncludeFiles) {
				lines = File.ReadAllLines(datOrCmmFullPath, Encoding.Default);
			}
			else {
				lines = ReadAllLinesPlusIncludes(datOrCmmFullPath, out preLoadedIncludeFiles, processCmostInclude, parametersDict);
			}
		}

		/// <summary>
		/// Backs up the lines before cleaning, then cleans each one. Example: "  *DATE 2000 1 1 **
		/// start" becomes "DATE 2000 1 1", and a line of only asterisks becomes empty.
		/// </summary>
		private void processAllLines() {
			//Backup all lines
			originalLines = new string[lines.Length];
			for (int i = 0; i < lines.Length; i++) {
				originalLines[i] = lines[i];
			}

			//Remove unnecessary text and find the stopLine
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = lines[i].Trim();

				//Remove text starting by **
				int asteriskIndex = lines[i].IndexOf("**");
				if (asteriskIndex >= 0)
				{
					lines[i] = lines[i].Remove(asteriskIndex);
					lines[i] = lines[i].Trim();
				}

				//remove * or ******
				if (lines[i].Length >= 1)
				{
					// Drops one leading '*' so "*INCLUDE" and "INCLUDE" match the same keyword
					// checks.
					if (lines[i][0] == '*')
					{
						lines[i] = lines[i].Remove(0, 1);
					}
				}

			}
			// The scans run to the last line; STOP does not limit them.
			stopLineIndex = lines.Length - 1;
		}

		/// <summary>
		/// Starts from days; INUNIT LAB switches to minutes, and a line with EXCEPT 1 n casts n
		/// straight to DatasetTimeUnits. Later lines override earlier ones, and the scan ends at
		/// the first OUTUNIT line that has an argument. Parse errors in the EXCEPT numbers are
		/// ignored.
		/// </summary>
		private void getInputTimeUnit()
		{
			inputTimeUnit = DatasetTimeUnits.day;

			for (int i = 0; i <= stopLineIndex; i++)
			{
				//Check if INUNIT presents
				if (lines[i].StartsWith("INUNIT", StringComparison.OrdinalIgnoreCase))
				{
					string[] tokens = lines[i].Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					tokens[0] = tokens[0].ToUpperInvariant();
					if (tokens[0] == "INUNIT" && tokens.Length >= 2)
					{
						tokens[1] = tokens[1].ToUpperInvariant();
						// Strips a leading '*' from the argument so "*LAB" is accepted.
						if (tokens[1][0] == '*')
						{
							tokens[1] = tokens[1].Remove(0, 1);
						}
						if (tokens[1] == "LAB")
						{
							inputTimeUnit = DatasetTimeUnits.min;
						}
					}
				}

				//Check if OUTUNIT presents, break
				if (lines[i].StartsWith("OUTUNIT", StringComparison.OrdinalIgnoreCase))
				{
					string[] tokens = lines[i].Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					tokens[0] = tokens[0].ToUpperInvariant();
					if (tokens[0] == "OUTUNIT" && tokens.Length >= 2)
					{
						break;
					}
				}

				//Check if EXCEPT presents
				int exceptHeaderIndex = lines[i].IndexOf("EXCEPT", StringComparison.OrdinalIgnoreCase);
				if (exceptHeaderIndex < 0)
				{
					exceptHeaderIndex = lines[i].IndexOf("*EXCEPT", StringComparison.OrdinalIgnoreCase);
				}
				if (exceptHeaderIndex >= 0)
				{
					// Starts the tokens at the EXCEPT keyword, which may sit mid-line, so
					// tokens[1] must be the number 1 and tokens[2] gives the unit; e.g. "INUNIT SI
					// EXCEPT 1 1" yields (DatasetTimeUnits)1.
					string[] tokens = lines[i].Substring(exceptHeaderIndex).Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					if (tokens.Length >= 1)
					{
						if (tokens[0][0] == '*')
						{
							tokens[0] = tokens[0].Substring(1);
						}
					}
					if (tokens[0].ToUpperInvariant() == "EXCEPT" && tokens.Length >= 3)
					{
						try
						{
							if (int.Parse(tokens[1], CultureInfo.InvariantCulture.NumberFormat) == 1)
							{
								int inputTimeUnitInt = int.Parse(tokens[2], CultureInfo.InvariantCulture.NumberFormat);
								inputTimeUnit = (DatasetTimeUnits)inputTimeUnitInt;
							}
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the quoted name from the first FILENAME(S) line whose middle tokens, excluding
		/// the first and last, hold INDEX-IN or SR3-IN; empty when none is found.
		/// </summary>
		private string getRestartString() {
			string restartString = string.Empty;
			for (int i = 0; i <= stopLineIndex; i++) {
				if (lines[i].StartsWith("FILENAME", StringComparison.OrdinalIgnoreCase)) {
					string[] tokens = lines[i].Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					tokens = Array.ConvertAll(tokens, token => token.ToUpperInvariant());
					if (tokens[0] == "FILENAME" || tokens[0] == "FILENAMES") {
						bool isRestart = false;
						for (int j = 1; j <= tokens.Length - 2; j++) {
							if (tokens[j] == "INDEX-IN" || tokens[j] == "*INDEX-IN" || tokens[j] == "SR3-IN" || tokens[j] == "*SR3-IN") {
								isRestart = true;
								break;
							}
						}
						if (isRestart) {
							restartString = GetFirstQuotedString(lines[i]);
							break;
						}
					}
				}
			}
			return restartString;
		}

		/// <summary>
		/// Collects the quoted name of each INCLUDE line, keeping &lt;cmost&gt; expressions; lines
		/// without a name are skipped.
		/// </summary>
		private List<string> getIncludeStrings() {
			List<string> list = new List<string>();
			for (int i = 0; i <= stopLineIndex; i++) {
				if (lines[i].StartsWith("INCLUDE", StringComparison.OrdinalIgnoreCase)) {
					string[] tokens = lines[i].Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					tokens[0] = tokens[0].ToUpperInvariant();
					if (tokens[0] == "INCLUDE") {
						string includeString = DatasetReader.GetFirstQuotedString(lines[i]);
						if (!string.IsNullOrEmpty(includeString)) {
							list.Add(includeString);
						}
					}
				}
			}
			return list;
		}
		
		/// <summary>
		/// Two passes: first any line containing BINARY_DATA or FLXB-IN, read from that keyword on;
		/// then FILENAME(S) lines whose second token is BINDATA-IN or SIPDATA-IN. A matching
		/// keyword with no name sets the out flag instead of adding an entry.
		/// </summary>
		private List<string> getBinaryDataStrings(out bool hasBinaryDataWithoutFileName) {
			hasBinaryDataWithoutFileName = false;
			List<string> list = new List<string>();
			for (int i = 0; i <= stopLineIndex; i++) {
				string line = lines[i];
				int binDataIndex = line.IndexOf("BINARY_DATA", StringComparison.OrdinalIgnoreCase);
				int flxbIndex = line.IndexOf("FLXB-IN", StringComparison.OrdinalIgnoreCase);
				if (binDataIndex >= 0 || flxbIndex >= 0) {
					// IndexOf returns -1 for the absent keyword, so Math.Max picks the one found,
					// or the later one when both occur; e.g. "FILENAMES FLXB-IN 'a.flxb'" yields
					// the fragment "FLXB-IN 'a.flxb'".
					string lineFragment = line.Substring(Math.Max(binDataIndex, flxbIndex));
					string[] tokens = lineFragment.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					string potentialKeyword = tokens[0].ToUpperInvariant();
					if (potentialKeyword == "BINARY_DATA" || potentialKeyword == "FLXB-IN") {
						string inputFileName = DatasetReader.GetFirstQuotedString(lineFragment);
						if (string.IsNullOrEmpty(inputFileName)) {
							hasBinaryDataWithoutFileName = true;
						}
						else {
							list.Add(inputFileName);
						}
					}
				}
			}
			for (int i = 0; i <= stopLineIndex; i++) {
				if (lines[i].StartsWith("FILENAME", StringComparison.OrdinalIgnoreCase)) {
					string[] tokens = lines[i].Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
					string potentialKeyword = tokens[0].ToUpperInvariant();
					// Only the token right after FILENAME is taken as the input type; a FILENAME
					// line with one token has none.
					string inputType = tokens.Length > 1 ? tokens[1].ToUpperInvariant() : string.Empty;
					if (potentialKeyword == "FILENAME" || potentialKeyword == "FILENAMES") {
						if (inputType == "BINDATA-IN" || inputType == "*BINDATA-IN" || inputType == "SIPDATA-IN" || inputType == "*SIPDATA-IN") {
							string inputFileName = DatasetReader.GetFirstQuotedString(lines[i]);
							if (string.IsNullOrEmpty(inputFileName)) {
								hasBinaryDataWithoutFileName = true;
							}
							else {
								list.Add(inputFileName);
							}
						}
					}
				}
			}
			return list;
		}
		
		/// <summary>
		/// Resolves the parent against the dataset folder and asks IoUtilities for the related
		/// simulation files that exist, then puts each file's extension back onto the name as
		/// written, keeping it relative. The name itself is always included. For a .RSTR name, the
		/// stripped name and its .sr3 form are added too. Example: "base.rstr.irf" adds "base.irf",
		/// "base.sr3" and "base.mrf".
		/// </summary>
		private List<string> getAllParentFileNames(string parentSr)
		{
			string pathForDat = Path.GetDirectoryName(datOrCmmFullPath);
			List<string> allSyvoliaFiles = IoUtilities.GetAllSyvoliaSimulationFiles(Path.GetFullPath(parentSr, pathForDat));

			List<string> allParentFileNames = new List<string>();
			foreach (string syvoliaFile in allSyvoliaFiles)
			{
				string extension = Path.GetExtension(syvoliaFile);
				allParentFileNames.Add(Path.ChangeExtension(parentSr, extension));
			}
			if(!allParentFileNames.Contains(parentSr))
			{
				allParentFileNames.Add(parentSr);
			}
			//If the file input to "RESTART" input is "***.RSTR", the parent sr3 is named "***.sr3", IRF and MRF are named "***.irf", "***.mrf"
			if (parentSr.ToUpper().Contains(".RSTR"))
			{
				// The pattern is a regular expression with IgnoreCase, so ".rstr" in any case is
				// removed.
				Regex rstrFinder = new Regex(".RSTR", RegexOptions.IgnoreCase);
				string withoutRstr = rstrFinder.Replace(parentSr, string.Empty);
				string withoutRstrSr3 = Path.ChangeExtension(withoutRstr, ".sr3");
				allParentFileNames.Add(withoutRstr);
				allParentFileNames.Add(withoutRstrSr3);

				string inputLowerCaseExtension = Path.GetExtension(parentSr);
				if (!string.IsNullOrWhiteSpace(inputLowerCaseExtension) && inputLowerCaseExtension.Equals(".irf", StringComparison.OrdinalIgnoreCase))
				{
					string withoutRstrIrf = Path.ChangeExtension(withoutRstr, ".irf");
					string withoutRstrMrf = Path.ChangeExtension(withoutRstr, ".mrf");
					if (!allParentFileNames.Contains(withoutRstrIrf))
					{
						allParentFileNames.Add(withoutRstrIrf);
					}
					if(!allParentFileNames.Contains(withoutRstrMrf))
					{
						allParentFileNames.Add(withoutRstrMrf);
					}
				}
			}
			return allParentFileNames;
		}

		/// <summary>
		/// A .rstr extension gets ".sr3" appended ("base.rstr" gives "base.rstr.sr3"); any other
		/// extension is replaced ("base.irf" gives "base.sr3"). The result is made absolute against
		/// the dataset folder.
		/// </summary>
		private string getRealParentSr3Path(string parentWhatever)
		{
			//If the file input to "RESTART" input is "***.RSTR", the parent sr3 is named "***.sr3", IRF and MRF are named "***.irf", "***.mrf"
			string parentSr3;
			if (Path.GetExtension(parentWhatever).ToUpper() == ".RSTR")
			{
				parentSr3 = parentWhatever + ".sr3";
			}
			else
			{
				parentSr3 = Path.ChangeExtension(parentWhatever, ".sr3");
			}
			string pathForDat = Path.GetDirectoryName(datOrCmmFullPath);
			return Path.GetFullPath(parentSr3, pathForDat);
		}

		/// <summary>
		/// Makes one pass over raw lines and checks their format. Each DATE, TIME or WSRF GRID line
		/// sets per-line flags, and a WSRF GRID line also picks the mode that decides which list
		/// later dates join. TIME values become dates by adding them as days to the first DATE,
		/// stored as an ISO date followed by the day count with seven decimals. Dates are grouped
		/// between WSRF GRID lines. Parsing ends at a bare STOP or at the last line, and throws
		/// FormatException if no DATE exists or a TIME comes before the first DATE.
		/// </summary>
		public void GetPvdDatesAndTimes(string[] cmmLines)
		{
			cmostDatesOrTimes.Clear();
			cmostDatesOrTimesWithTnext.Clear();
			allDatesOrTimesInWsrfGrid0.Clear();
			allDatesOrTimesInWsrfGridTime.Clear();
			allDatesOrTimesInWsrfGridTnext.Clear();
			dateOrTimeSubList.Clear();

			DateTime minDtAll = new DateTime();

			bool flagTimeLine = false;
			bool flagDateLine = false;
			bool flagWsrfGridTime = false;
			bool flagWsrfGridTnext = false;
			bool flagWsrfGrid0 = false;
			bool flagWsrfGridFrequency = false;

			int lineOfDate = -1;
			int lineOfTime = -1;
			for (int i = 0; i < cmmLines.Length; i++)
			{
				// Skips blank lines and lines starting with "**"; trailing comments are removed
				// later by TokenizeCmmLine.
				if (!string.IsNullOrWhiteSpace(cmmLines[i]) && !cmmLines[i].StartsWith("**") && !string.IsNullOrEmpty(cmmLines[i]))
				{
					// Any line mentioning WSRF, GRID and NEVER (but not GRIDDEFORM) must be
					// exactly three tokens. "WSRF GRID NEVER" with optional asterisks is rejected
					// because the values must be written out, and any other token count is
					// rejected as malformed.
					if (cmmLines[i].IndexOf("WSRF", StringComparison.OrdinalIgnoreCase) >= 0 && cmmLines[i].IndexOf("GRID", StringComparison.OrdinalIgnoreCase) >= 0 && cmmLines[i].IndexOf("NEVER", StringComparison.OrdinalIgnoreCase) >= 0 && cmmLines[i].IndexOf("GRIDDEFORM", StringComparison.OrdinalIgnoreCase) < 0)
					{
						string[] tokens = TokenizeCmmLine(cmmLines[i]);

						if (tokens.Length == 3)
						{
							if (((tokens[0].StartsWith("WSRF", true, null) || tokens[0].StartsWith("*WSRF", true, null)) &&
								  (tokens[1].StartsWith("GRID", true, null) || tokens[1].StartsWith("*GRID", true, null)) &&
								  (tokens[2].StartsWith("NEVER", true, null) || tokens[2].StartsWith("*NEVER", true, null))))
							{
								throw new FormatException($"'{cmmLines[i]}' cannot be used since Property vs. Distance Series [Reservoir Data Source] should be written to the SR3 file (Line Number: {i + 1}).\n");
							}
						}
						else
						{
							throw new FormatException($"'{cmmLines[i]}' format is not correct (Line Number: {i + 1}).\n");
						}
					}

					// Only a line whose single token is four characters long, e.g. "STOP", ends
					// the parse; the open group is flushed first.
					if (cmmLines[i].IndexOf("STOP", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						if (cmmLines[i].StartsWith("STOP", true, null) || cmmLines[i].StartsWith("*STOP", true, null))
						{
							string[] tokens = TokenizeCmmLine(cmmLines[i]);

							if (tokens.Length == 1 && tokens[0].Length == 4)
							{
								cmostDatesOrTimes = AddEachDatesOrTimesGroup(cmostDatesOrTimes, dateOrTimeSubList);
								dateOrTimeSubList.Clear();

								if (isMinDateTime)
								{
									throw new FormatException("At least one 'DATE' keyword should exist.\n");
								}
								if (lineOfDate <= lineOfTime || isMinTime)
								{
									break;
								}
								else
								{
									throw new FormatException("'TIME' keyword cannot be used before the first 'DATE' keyword.\n");
								}
							}
						}
					}

					if (cmmLines[i].IndexOf("DATE", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						if (cmmLines[i].StartsWith("DATE", true, null) || cmmLines[i].StartsWith("*DATE", true, null))
						{
							// Only the first DATE line is parsed here; it becomes the base for
							// converting every TIME value.
							if (isMinDateTime)
							{
								minimumDateInCmmFile = GetDateValue(cmmLines[i], i, minDtAll);
								lineOfDate = i;
								isMinDateTime = false;
							}
						}
					}
					if (cmmLines[i].IndexOf("TIME", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						if (cmmLines[i].StartsWith("TIME", true, null) || cmmLines[i].StartsWith("*TIME", true, null))
						{
							if (isMinTime)
							{
								lineOfTime = i;
								isMinTime = false;
							}
						}
					}

					// Lines starting with WSRF that mention GRID (not GRIDDEFORM), or starting
					// with TIME or DATE, are classified below; any other line clears the per-line
					// flags.
					if (((cmmLines[i].IndexOf("WSRF", StringComparison.OrdinalIgnoreCase) >= 0) &&	//this means contains 'wsrf'
													((cmmLines[i].StartsWith("WSRF", true, null) ||
														 cmmLines[i].StartsWith("*WSRF", true, null)) &&
													 (cmmLines[i].IndexOf("GRID", StringComparison.OrdinalIgnoreCase) >= 0 &&
													 cmmLines[i].IndexOf("GRIDDEFORM", StringComparison.OrdinalIgnoreCase) < 0)))
													
						|| ((cmmLines[i].IndexOf("TIME", StringComparison.OrdinalIgnoreCase) >= 0)	&& //this means contains 'time'
																((cmmLines[i].StartsWith("TIME", true, null) ||
																  cmmLines[i].StartsWith("*TIME", true, null))))
						|| ((cmmLines[i].IndexOf("DATE", StringComparison.OrdinalIgnoreCase) >= 0)	&& //this means contains 'date'
																((cmmLines[i].StartsWith("DATE", true, null) ||
																  cmmLines[i].StartsWith("*DATE", true, null))) )
						)
					{
						string[] tokens = TokenizeCmmLine(cmmLines[i]);

						// Classification is by token count after comments are stripped: 4 is a
						// DATE, 2 must be TIME, 3 must be WSRF GRID with a mode, and 1 is an
						// error. A four-token line not starting with DATE, or five or more tokens,
						// leaves the flags unchanged.
						switch (tokens.Length)
						{
							case 4:
								if (!tokens[0].StartsWith("DATE", true, null) && !tokens[0].StartsWith("*DATE", true, null))
								{
									break;
								}
								flagDateLine = true;
								flagTimeLine = false;
								flagWsrfGridTime = false;
								flagWsrfGridTnext = false;
								flagWsrfGrid0 = false;
								flagWsrfGridFrequency = false;
								break;

							case 2:
								if (tokens[0].StartsWith("TIME", true, null) || tokens[0].StartsWith("*TIME", true, null))
								{
									flagDateLine = false;
									flagTimeLine = true;
									flagWsrfGridTime = false;
									flagWsrfGridTnext = false;
									flagWsrfGrid0 = false;
									flagWsrfGridFrequency = false;
								}
								else
								{
									throw new FormatException($"'{cmmLines[i]}' format is not correct (Line Number: {i + 1}).\n");
								}

								break;

							case 3:
								// end of block data
								if ((tokens[0].StartsWith("WSRF", true, null) || tokens[0].StartsWith("*WSRF", true, null)) &&
									(tokens[1].StartsWith("GRID", true, null) || tokens[1].StartsWith("*GRID", true, null)))
								{
									// A WSRF GRID line closes the group being collected before the
									// new mode takes effect.
									cmostDatesOrTimes = AddEachDatesOrTimesGroup(cmostDatesOrTimes, dateOrTimeSubList);
									dateOrTimeSubList.Clear();

									if (tokens[2].StartsWith("TIME", true, null) || tokens[2].StartsWith("*TIME", true, null))
									{
										flagDateLine = false;
										flagTimeLine = false;
										flagWsrfGridTime = true;
										flagWsrfGridTnext = false;
										flagWsrfGrid0 = false;
										flagWsrfGridFrequency = false;
									}
									else if (tokens[2].StartsWith("TNEXT", true, null) || tokens[2].StartsWith("*TNEXT", true, null))
									{
										flagDateLine = false;
										flagTimeLine = false;
										flagWsrfGridTime = false;
										flagWsrfGridTnext = true;
										flagWsrfGrid0 = false;
										flagWsrfGridFrequency = false;
									}
									else if ((tokens[2].StartsWith("0", true, null)))
									{
										flagDateLine = false;
										flagTimeLine = false;
										flagWsrfGridTime = false;
										flagWsrfGridTnext = false;
										flagWsrfGrid0 = true;
										flagWsrfGridFrequency = false;
									}
									else if (tokens[2].CmostIsDouble() && System.Convert.ToDouble(tokens[2], CultureInfo.InvariantCulture) > 0.0)
									{
										flagDateLine = false;
										flagTimeLine = false;
										flagWsrfGridTime = false;
										flagWsrfGridTnext = false;
										flagWsrfGrid0 = false;
										flagWsrfGridFrequency = true;
									}
									else
									{
										throw new FormatException($"'{cmmLines[i]}' format is not correct (Line Number: {i + 1}).\n");
									}
								}
								else
								{
									throw new FormatException($"'{cmmLines[i]}' format is not correct (Line Number: {i + 1}).\n");
								}

								break;

							case 1:
								throw new FormatException($"'{cmmLines[i]}' format is not correct (Line Number: {i + 1}).\n");
						}

						// this is at grid-time stuff - gathering (wsrf, grid, time)-type data
						if (flagWsrfGridTnext)
						{
							flagForAllWsrfGridTnext = true;
							flagForAllWsrfGridTime = false;
							flagForAllWsrfGrid0 = false;
							cmostDatesOrTimes = AddEachDatesOrTimesGroup(cmostDatesOrTimes, dateOrTimeSubList);
							dateOrTimeSubList.Clear();

							for (int j = i + 1; j < cmmLines.Length; j++)
							{
								string[] nextLineTokens = TokenizeCmmLine(cmmLines[j]);
								if (cmmLines[j].IndexOf("TIME", StringComparison.OrdinalIgnoreCase) >= 0)
								{
									if (cmmLines[j].StartsWith("TIME", true, null) || cmmLines[j].StartsWith("*TIME", true, null))
									{
										double dtn = GetTimeValue(cmmLines[j], j);
										cmostDatesOrTimesWithTnext.Add(minimumDateInCmmFile.AddDays(dtn).ToString("s")); cmostDatesOrTimesWithTnext.Add(string.Format("{0:0.0000000}", dtn));
										break;
									}
								}
								if (cmmLines[j].IndexOf("DATE", StringComparison.OrdinalIgnoreCase) >= 0)
								{
									if (cmmLines[j].StartsWith("DATE", true, null) || cmmLines[j].StartsWith("*DATE", true, null))
									{
										DateTime tempDate = GetDateValue(cmmLines[j], j, minDtAll);
										cmostDatesOrTimesWithTnext.Add(tempDate.ToString("s"));
										break;
									}
								}
								if (cmmLines[j].IndexOf("WSRF", StringComparison.OrdinalIgnoreCase) >= 0 && cmmLines[j].IndexOf("GRID", StringComparison.OrdinalIgnoreCase) >= 0 && cmmLines[j].IndexOf("GRIDDEFORM", StringComparison.OrdinalIgnoreCase) < 0 && nextLineTokens.Length == 3 && (nextLineTokens[2].StartsWith("TIME", true, null) || nextLineTokens[2].StartsWith("*TIME", true, null) || nextLineTokens[2].StartsWith("TNEXT", true, null) || nextLineTokens[2].StartsWith("*TNEXT", true, null) || nextLineTokens[2].CmostIsDouble() || nextLineTokens[2].StartsWith("0", true, null) || nextLineTokens[2].CmostIsDouble()))
								{
									break;
								}
							}
						}

						// While TNEXT mode is in force, every DATE/TIME line goes to the TNEXT
						// list and not into a group.
						if (flagTimeLine && flagForAllWsrfGridTnext)
						{
							double dtn = GetTimeValue(cmmLines[i], i);
							allDatesOrTimesInWsrfGridTnext.Add(minimumDateInCmmFile.AddDays(dtn).ToString("s")); allDatesOrTimesInWsrfGridTnext.Add(string.Format("{0:0.0000000}", dtn));
						}
						if (flagDateLine && flagForAllWsrfGridTnext)
						{
							allDatesOrTimesInWsrfGridTnext.Add(GetDateValue(cmmLines[i], i, minDtAll).ToString("s"));
						}

						// A positive frequency is handled like TIME mode: later dates go to the
						// grid-time list and also to the current group.
						if ((flagWsrfGridFrequency) || (flagWsrfGridTime))
						{
							flagForAllWsrfGridTime = true;
							flagForAllWsrfGridTnext = false;
							flagForAllWsrfGrid0 = false;
						}
						if (flagTimeLine && flagForAllWsrfGridTime)
						{
							double dt = GetTimeValue(cmmLines[i], i);
							allDatesOrTimesInWsrfGridTime.Add(minimumDateInCmmFile.AddDays(dt).ToString("s")); allDatesOrTimesInWsrfGridTime.Add(string.Format("{0:0.0000000}", dt));
							dateOrTimeSubList.Add(minimumDateInCmmFile.AddDays(dt).ToString("s")); dateOrTimeSubList.Add(string.Format("{0:0.0000000}", dt));
						}
						if (flagDateLine && flagForAllWsrfGridTime)
						{
							allDatesOrTimesInWsrfGridTime.Add(GetDateValue(cmmLines[i], i, minDtAll).ToString("s"));
							dateOrTimeSubList.Add(GetDateValue(cmmLines[i], i, minDtAll).ToString("s"));
						}

						// Mode 0 flushes the group; later dates go only to the grid-0 list.
						if (flagWsrfGrid0)
						{
							flagForAllWsrfGrid0 = true;
							flagForAllWsrfGridTnext = false;
							flagForAllWsrfGridTime = false;
							cmostDatesOrTimes = AddEachDatesOrTimesGroup(cmostDatesOrTimes, dateOrTimeSubList);
							dateOrTimeSubList.Clear();
						}
						if (flagTimeLine && flagForAllWsrfGrid0)
						{
							double dt = GetTimeValue(cmmLines[i], i);
							allDatesOrTimesInWsrfGrid0.Add(minimumDateInCmmFile.AddDays(dt).ToString("s")); allDatesOrTimesInWsrfGrid0.Add(string.Format("{0:0.0000000}", dt));
						}
						if (flagDateLine && flagForAllWsrfGrid0)
						{
							allDatesOrTimesInWsrfGrid0.Add(GetDateValue(cmmLines[i], i, minDtAll).ToString("s"));
						}

					}

					else
					{
						flagTimeLine = false;
						flagDateLine = false;
						flagWsrfGridTime = false;
						flagWsrfGridTnext = false;
						flagWsrfGrid0 = false;
						flagWsrfGridFrequency = false;
					}

					// Before any WSRF GRID mode is set, DATE and TIME lines are treated as
					// grid-time dates.
					if (!(flagForAllWsrfGridTime) && !(flagForAllWsrfGridTnext) && !(flagForAllWsrfGrid0))
					{
						if (flagTimeLine)
						{
							double dt = GetTimeValue(cmmLines[i], i);
							allDatesOrTimesInWsrfGridTime.Add(minimumDateInCmmFile.AddDays(dt).ToString("s")); allDatesOrTimesInWsrfGridTime.Add(string.Format("{0:0.0000000}", dt));
							dateOrTimeSubList.Add(minimumDateInCmmFile.AddDays(dt).ToString("s")); dateOrTimeSubList.Add(string.Format("{0:0.0000000}", dt));
						}
						if (flagDateLine)
						{
							allDatesOrTimesInWsrfGridTime.Add(GetDateValue(cmmLines[i], i, minDtAll).ToString("s"));
							dateOrTimeSubList.Add(GetDateValue(cmmLines[i], i, minDtAll).ToString("s"));
						}
					}
				}

				// Runs for the last line even when it is blank, so a file without a bare STOP
				// still gets its final group flushed and the same DATE and TIME checks.
				if (i == cmmLines.Length - 1)
				{
					cmostDatesOrTimes = AddEachDatesOrTimesGroup(cmostDatesOrTimes, dateOrTimeSubList);
					dateOrTimeSubList.Clear();

					if (isMinDateTime)
					{
						throw new FormatException("At least one 'DATE' keyword should exist.\n");
					}
					if (lineOfDate > lineOfTime && !isMinTime)
					{
						throw new FormatException("'TIME' keyword cannot be used before the first 'DATE' keyword.\n");
					}
				}
			}
		}

		/// <summary>
		/// Adds a copy of child so that clearing the working list later keeps the stored group.
		/// Empty groups and groups equal to the last stored one are skipped: [A,B],[A,B] stores
		/// one, but [A,B],[C],[A,B] stores three. Returns the same parent instance.
		/// </summary>
		public List<List<string>> AddEachDatesOrTimesGroup(List<List<string>> parent, List<string> child)
		{
			List<string> childCopy = new List<string>(child);
			if (childCopy.Count > 0)
			{
				if (parent.Count != 0)
				{
					if (!childCopy.SequenceEqual(parent[parent.Count - 1]))
					{
						parent.Add(childCopy);
					}
				}
				else
				{
					parent.Add(childCopy);
				}
			}
			return parent;
		}

		/// <summary>
		/// Reads the second space- or tab-separated token as an invariant-culture number, e.g.
		/// "TIME 12.5" gives 12.5; messages use 1-based line numbers.
		/// </summary>
		public static double GetTimeValue(string cmmLine, int lineIndex)
		{
			string[] tokens = cmmLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

			if (tokens.Length < 2)
			{
				throw new FormatException($"'{cmmLine}' format is not correct (Line Number: {lineIndex + 1}).\n");
			}

			if (!tokens[1].CmostIsDouble())
			{
				throw new FormatException($"'{cmmLine}' format is not correct (Line Number: {lineIndex + 1}).\n");
			}

			return Convert.ToDouble(tokens[1], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Tokens 1 to 3 are year, month and day, and the day may carry a fraction of a day: "DATE
		/// 2000 01 15.5" gives 2000-01-15 12:00 and "15." gives midnight. The dt argument is
		/// replaced, not used. Out-of-range calendar values fail in the DateTime constructor.
		/// </summary>
		public static DateTime GetDateValue(string cmmLine, int lineIndex, DateTime dt)
		{
			string[] tokens = cmmLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

			if (tokens.Length < 4)
			{
				throw new FormatException($"'{cmmLine}' format is not correct (Line Number: {lineIndex + 1}).\n");
			}

			if (!tokens[1].CmostIsDouble() || !tokens[2].CmostIsDouble() || !tokens[3].CmostIsDouble())
			{

				throw new FormatException($"'{cmmLine}' format is not correct (Line Number: {lineIndex + 1}).\n");
			}

			if (tokens[3].Contains("."))
			{
				string[] dayParts = tokens[3].Split('.');
				int year = Convert.ToInt32(tokens[1]);
				int month = Convert.ToInt32(tokens[2]);
				int day = Convert.ToInt32(dayParts[0]);

				if (string.IsNullOrWhiteSpace(dayParts[1]) || string.IsNullOrWhiteSpace(dayParts[1]))
				{
					double fraction = Convert.ToDouble("." + 0, CultureInfo.InvariantCulture);
					dt = new DateTime(year, month, day) + TimeSpan.FromDays(fraction);
				}
				else if (dayParts[1].CmostIsDouble())
				{
					double fraction = Convert.ToDouble("." + dayParts[1], CultureInfo.InvariantCulture);
					dt = new DateTime(year, month, day) + TimeSpan.FromDays(fraction);
				}
				else
				{
					throw new FormatException($"'{cmmLine}' format is not correct (Line Number: {lineIndex + 1}).\n");
				}
			}
			else
			{
				int year = Convert.ToInt32(tokens[1]);
				int month = Convert.ToInt32(tokens[2]);
				int day = Convert.ToInt32(tokens[3]);
				dt = new DateTime(year, month, day);
			}
			return dt;
		}

		/// <summary>
		/// Splits on spaces and tabs only, after cutting from the first "**"; e.g. "TIME 10 **
		/// note" gives ["TIME","10"].
		/// </summary>
		public string[] TokenizeCmmLine(string cmmLine) {
			string[] tokens = cmmLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (cmmLine.IndexOf("**", StringComparison.OrdinalIgnoreCase) >= 0) {
				tokens = cmmLine.Remove(cmmLine.IndexOf("**", StringComparison.OrdinalIgnoreCase)).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			}
			return tokens;
		}

		/// <summary>
		/// Drops one leading '*' but leaves "**" comment lines intact; e.g. "*INCLUDE" becomes
		/// "INCLUDE" and a lone "*" is unchanged.
		/// </summary>
		public static string TrimAndRemoveFirstKeywordIndicator(string originalLine)
		{
			string trimmedLine = originalLine.Trim();
			if (trimmedLine.Length >= 2 && trimmedLine[0] == '*' && trimmedLine[1] != '*')
			{
				trimmedLine = trimmedLine.Remove(0, 1);
			}
			return trimmedLine;
		}

		/// <param name="datFilePath">The full path to the DAT file that needs to be read.</param>
		/// <param name="loadedIncludeFiles">An output list of include files that were read.</param>
		public static string[] ReadAllLinesPlusIncludes(string datFilePath, out List<string> loadedIncludeFiles, bool processCmostInclude, Dictionary<string, string> parametersDict)
		{
			loadedIncludeFiles = new List<string>();
			List<string> allLines = new List<string>();
			using (StreamReader reader = new StreamReader(datFilePath, Encoding.Default))
			{
				string line = string.Empty;
				while (line != null)
				{
					line = reader.ReadLine();
					if (line != null)
					{
						line = DatasetReader.TrimAndRemoveFirstKeywordIndicator(line);
						if (line.StartsWith("INCLUDE", StringComparison.OrdinalIgnoreCase))
						{
							string[] lineParts = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
							lineParts[0] = lineParts[0].ToUpperInvariant();
							if (lineParts[0] == "INCLUDE")
							{
								string inputLine = line;
								if (
									processCmostInclude &&
									inputLine.IndexOf("<cmost>", StringComparison.OrdinalIgnoreCase) >= 0 //As evaluation is obviously expensive and involves evaluating "path includes", use this filter to make sure evaluation is really needed (there are "<cmost>" statements).
									)
								{
									// With processCmostInclude off, the quoted text is taken as
									// written, so a path holding <cmost> markup will usually not
									// exist and the INCLUDE line is kept.
									inputLine = CmostFormula.EvaluateStringWithCmostStatements(inputLine, parametersDict);
								}
								string includeFilePath = DatasetReader.GetFirstQuotedString(inputLine);

								bool hasIncludeBeenRead = false;
								if (!string.IsNullOrEmpty(includeFilePath))
								{
									// This overload resolves a relative path against the given
									// folder; an absolute path is returned unchanged.
									string includeFullPath = Path.GetFullPath(includeFilePath, Path.GetDirectoryName(datFilePath));
									if (File.Exists(includeFullPath))
									{
										loadedIncludeFiles.Add(includeFilePath);
										hasIncludeBeenRead = true;
										using (StreamReader includeReader = new StreamReader(includeFullPath, Encoding.Default))
										{
											string includeLine = string.Empty;
											while (includeLine != null)
											{
												includeLine = includeReader.ReadLine();
												if (includeLine != null)
												{
													includeLine = DatasetReader.TrimAndRemoveFirstKeywordIndicator(includeLine);
													allLines.Add(includeLine);
												}
											}
										}
									}
								}

								if (!hasIncludeBeenRead)
								{
									allLines.Add(line);
								}
							}
							else
							{
								allLines.Add(line);
							}
						}
						else
						{
							allLines.Add(line);
						}
					}
				}
			}
			string[] allLinesArr = new string[allLines.Count];
			for (int i = 0; i < allLinesArr.Length; i++)
			{
				allLinesArr[i] = allLines[i];
			}
			return allLinesArr;
		}

		/// <summary>
		/// First tries the span from the first quote of either kind to the last quote of either
		/// kind, which needs at least one character inside: "INCLUDE 'a b.inc'" gives "a b.inc".
		/// Otherwise it falls back to the token after an INCLUDE, BINARY_DATA or FLXB-IN keyword,
		/// or the third token when the second is a FILENAME input type, with one unpaired quote
		/// removed. For "INCLUDE 'data.inc" both indexes are 8, so the fallback gives "data.inc".
		/// Anything else gives an empty string.
		/// </summary>
		public static string GetFirstQuotedString(string inputString)
		{
			if (string.IsNullOrEmpty(inputString))
			{
				return string.Empty;
			}

			//Try to find symmetric quotations, i.e. it starts with " and ends with "
			int firstIndexOfDoubleQuotation = inputString.IndexOf("\"");
			int firstIndexOfSingleQuotation = inputString.IndexOf("'");
			// When both quote kinds occur, the earlier one wins; otherwise Math.Max gives the one
			// found, or -1.
			int firstIndex = firstIndexOfDoubleQuotation >= 0 && firstIndexOfSingleQuotation >= 0 ? Math.Min(firstIndexOfDoubleQuotation, firstIndexOfSingleQuotation) : Math.Max(firstIndexOfDoubleQuotation, firstIndexOfSingleQuotation);
			int lastIndexOfDoubleQuotation = inputString.LastIndexOf("\"");
			int lastIndexOfSingleQuotation = inputString.LastIndexOf("'");
			int lastIndex = Math.Max(lastIndexOfDoubleQuotation, lastIndexOfSingleQuotation);
			if (firstIndex >= 0 && lastIndex >= 0 && lastIndex > firstIndex + 1)
			{
				return inputString.Substring(firstIndex + 1, lastIndex - firstIndex - 1);
			}

			//Otherwise, treat unsymmetric quotations as escaped quotations
			//Removing the leading and ending unsymmetric quotation symbols, if any
			string[] restartKeywords = new string[] { "INCLUDE", "*INCLUDE", "BINARY_DATA", "*BINARY_DATA", "FLXB-IN", "*FLXB-IN" };
			string[] filenameKeywords = new string[] { "INDEX-IN", "*INDEX-IN", "SR3-IN", "*SR3-IN", "BINDATA-IN", "*BINDATA-IN", "SIPDATA-IN", "*SIPDATA-IN" };

			string[] tokens = inputString.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length >= 2)
			{
				tokens[0] = tokens[0].ToUpperInvariant();
				if (restartKeywords.Any(x => x == tokens[0]))
				{
					return RemoveUnpairedSingleQuotationMark(tokens[1]);
				}
				else if (filenameKeywords.Any(x => x == tokens[1].ToUpperInvariant()) && tokens.Length >= 3)
				{
					return RemoveUnpairedSingleQuotationMark(tokens[2]);
				}
				else
				{
					return string.Empty;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Removes at most one character, checked in order: leading ', trailing ', leading ",
		/// trailing "; e.g. "'a'" becomes "a'".
		/// </summary>
		public static string RemoveUnpairedSingleQuotationMark(string originalString)
		{
			if (originalString.StartsWith("'"))
			{
				return originalString.Substring(1);
			}
			else if (originalString.EndsWith("'"))
			{
				return originalString.Substring(0, originalString.Length - 1);
			}
			else if (originalString.StartsWith("\""))
			{
				return originalString.Substring(1);
			}
			else if (originalString.EndsWith("\""))
			{
				return originalString.Substring(0, originalString.Length - 1);
			}
			return originalString;
		}

		/// <summary>
		/// Parses the text of each non-greedy &lt;cmost&gt;...&lt;/cmost&gt; match into a
		/// CmostFormula and collects its parameters. Duplicates by exact Name keep the first
		/// object, which takes the first non-empty DefaultValue seen later; e.g. a (no default)
		/// then a = "5" leaves one a with "5". The list is sorted by name only when it has three or
		/// more entries.
		/// </summary>
		public static List<Parameter> GetCmostParameters(string[] cmmLines)
		{
			Regex rx = new Regex("<cmost>(.*?)</cmost>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			List<Parameter> parameterList = new List<Parameter>();
			for (int i = 0; i < cmmLines.Length; i++)
			{
				MatchCollection matches = rx.Matches(cmmLines[i]);
				foreach (Match match in matches)
				{
					List<Parameter> newParameters = DatasetHelper.GetCmostParameters(new CmostFormula(match.Groups[1].Value));
					parameterList.AddRange(newParameters);
				}
			}
			List<Parameter> uniqueParameterList = new List<Parameter>();
			foreach (Parameter newParameter in parameterList)
			{
				bool isAdded = true;
				foreach (Parameter uniqueParameter in uniqueParameterList)
				{
					if (uniqueParameter.Name == newParameter.Name)
					{
						isAdded = false;
						if (string.IsNullOrEmpty(uniqueParameter.DefaultValue) && !string.IsNullOrEmpty(newParameter.DefaultValue))
						{
							uniqueParameter.DefaultValue = newParameter.DefaultValue;
						}
						break;
					}
				}
				if (isAdded)
				{
					uniqueParameterList.Add(newParameter);
				}
			}
			if (uniqueParameterList.Count >= 3)
			{
				uniqueParameterList.Sort(Parameter.CompareParametersByName);
			}
			return uniqueParameterList;
		}

		public static List<Parameter> GetCmostParameters(string cmmFullPath)
		{
			// Include paths are not evaluated, so INCLUDE lines holding <cmost> markup usually
			// stay in the lines and their tags are still collected.
			return GetCmostParameters(ReadAllLinesPlusIncludes(cmmFullPath, out _, false, null));
		}

		/// <summary>
		/// A string that is one &lt;cmost&gt; tag is treated as a parameter reference: the tags and
		/// a leading "this[...]=" are removed, e.g. "&lt;cmost&gt;this[0]=Perm&lt;/cmost&gt;" looks
		/// up "Perm". An active design-table parameter gives one name per discrete value wrapped in
		/// double quotes, other parameters give none, and an unmatched name gives an empty list.
		/// Plain strings are returned as they are, so an empty input gives one empty string.
		/// Strings with &lt;cmost&gt; markup mixed into other text give nothing.
		/// </summary>
		public static List<string> GetFileNamesFromString(string inputString, BindingList<Parameter> parameters)
		{
			List<string> list = new List<string>();

			inputString = inputString.Trim();
			if (inputString.StartsWith("<cmost>", StringComparison.OrdinalIgnoreCase) && inputString.EndsWith("</cmost>", StringComparison.OrdinalIgnoreCase))
			{
				inputString = Regex.Replace(inputString, "<cmost>", string.Empty, RegexOptions.IgnoreCase);
				inputString = Regex.Replace(inputString, "</cmost>", string.Empty, RegexOptions.IgnoreCase);
				Regex rx = new Regex(@"this\[(.*?)\]=", RegexOptions.Compiled);
				Match matchThis = rx.Match(inputString);
				if (matchThis.Success)
				{
					inputString = inputString.Replace(matchThis.Groups[0].Value, string.Empty);
				}
				string parameterName = inputString.Trim();
				foreach (Parameter parameter in parameters)
				{
					if (parameter.Name == parameterName)
					{
						if ((parameter.Source == ParSource.DesignTable) && parameter.Active)
						{
							foreach (DiscreteText discreteText in parameter.Data.DiscreteTexts)
							{
								string textValue = discreteText.TextValue;
								// Needs at least one character between the quotes; "\"\"" is
								// skipped.
								if (textValue.Length >= 3 && textValue[0] == '"' && textValue[textValue.Length - 1] == '"')
								{
									textValue = textValue.Substring(1, textValue.Length - 2);
									list.Add(textValue);
								}
							}
						}
						break;
					}
				}
			}
			else
			{
				//Exclude the parameter files
				if (inputString.IndexOf("<cmost>", StringComparison.OrdinalIgnoreCase) < 0)
				{
					list.Add(inputString);
				}
			}

			return list;
		}

		/// <summary>
		/// Reads the file without inlining so every INCLUDE line is still present, then expands
		/// each name through the design-table values.
		/// </summary>
		public static List<string> GetCmmDependentIncludeFileNames(string cmmFullPath, BindingList<Parameter> parameters)
		{
			DatasetReader datasetReader = DatasetReader.CreateFromFile(cmmFullPath, false, false, null);
			List<string> targetStrings = new List<string>();
			foreach (string includeString in datasetReader.getIncludeStrings())
			{
				List<string> allStrings = DatasetReader.GetFileNamesFromString(includeString, parameters);
				targetStrings.AddRange(allStrings);
			}
			return targetStrings.CmostGetUniqueStringsIgnoreCase();
		}
	}
}
