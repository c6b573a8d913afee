/*
 * Connects the coupling engine to a reservoir simulator. It finds installed executables under the
 * directory named by an environment variable, and it reads the latest value of well and field time
 * series from result files through one shared reader-settings object. It drives a run in one of
 * two ways: March appends keyword lines to the dataset and then launches the executable, while
 * OBMarch overwrites a control data file and then creates a signal file, so the signal only
 * appears once the data is complete. Both launch paths scan the dataset header and add restart
 * arguments when it names a parent file.
 */
using cmostx.connections.legacy;
using cmostx.connections.shared;
using SYVOLIA.CmostPlus.Basics;
using CForce2.Engine.Controller;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using static CForce2.Engine.Controller.CONSTS;

namespace CForce2.Engine
{
    public class SyvoliaAdapter : ReactiveObject
    {
        /// <summary>
        /// Used only to vary the sleep between write retries in OBMarch.
        /// </summary>
        private static readonly Random random = new();
        public static readonly string syvoliaLayerIPR = "-layer_ipr";
        public static readonly string ENVVAR_SYVOLIA_HOME = "SYVOLIA_HOME";

        /// <summary>
        /// Built once in the constructor and passed to every time-series read, so all reads share
        /// the same source and unit choice.
        /// </summary>
        private readonly ReadSrSettings settings;

        [Reactive] public string ImexVersion { get; set; }

        [Reactive] public string MinGemVersion { get; set; }

        [Reactive] public string StarsVersion { get; set; }

        [Reactive] public string ExePathName { get; set; }

        /// <summary>
        /// CreateGEMExeArgs adds parallel options only when this is above 1; RunGem ignores it.
        /// </summary>
        [Reactive] public int NumThreads { get; set; }

        /// <summary>
        /// Appended verbatim by CreateGEMExeArgs. If its text contains "-wd" or "-parasol", the
        /// matching default option is left out.
        /// </summary>
        [Reactive] public string StrOtherOptions { get; set; }

        public SyvoliaAdapter()
        {
            settings = new ReadSrSettings(DataSource.SR3,
                                          WorkingUnits.Field);
            settings.ConvertConnectionToPreferred = true;

            ImexVersion = "2021.10";

            MinGemVersion = "2022.12";

            StarsVersion = "2021.10";

            ExePathName = "";

            NumThreads = 1;

            StrOtherOptions = "";
        }

        /// <summary>
        /// Takes the file name of the path and, if it matches letters followed by six
        /// digits and ".exe", returns characters 2-5 as the major and 6-7 as the minor version.
        /// Example: "gm202210.exe" gives "2022" and "10". Both outputs are empty when false is
        /// returned.
        /// </summary>
        public static bool getSimulatorVersions(in string fullPath, out string sMajor, out string sMinor)
        {
            sMajor = sMinor = "";
            if (fullPath == null) return false;

            string strName = Path.GetFileName(fullPath);
            // The pattern has no end anchor and \w also matches digits and underscores. The
            // Substring offsets below treat the first two characters as the prefix before the six
            // digits.
            const string strRegularExp = @"^[\w]+\d{6}\.exe";
            if (Regex.IsMatch(strName, strRegularExp))
            {
                sMajor = strName.Substring(2, 4);
                sMinor = strName.Substring(6, 2);
                return true;
            }
            return false;
        }

        public void getMinMajorMinor(out int minMajor, out int minMinor)
        {
            // Example: "2022.12" gives 2022 and 12, "2022" gives 2022 and 0, and null gives 0 and
            // 0. A non-numeric token makes int.Parse throw FormatException.
            string[] tokens = MinGemVersion?.Split('.');
            minMajor = tokens?.Length > 0 ? int.Parse(tokens[0]) : 0;
            minMinor = tokens?.Length > 1 ? int.Parse(tokens[1]) : 0;
        }

        /// <summary>
        /// Returns null, not an empty array, when SYVOLIA_HOME is unset; callers must check for null.
        /// </summary>
        public static string[] getInstalledSYVOLIAExes(string strExeName)
        {
            string SYVOLIA_HOME = Environment.GetEnvironmentVariable(ENVVAR_SYVOLIA_HOME);
            // The search covers the directory and all of its subdirectories, and the argument is a
            // file pattern such as "gm*.exe".
            if (SYVOLIA_HOME is not null)
                return Directory.GetFiles(SYVOLIA_HOME, strExeName, SearchOption.AllDirectories);
            else
                return null;
        }

        public static string[] getInstalledGEMs()
        {
            return getInstalledSYVOLIAExes("gm*.exe");
        }

        public static SyvoliaModel GetSyvoliaModel(string datFullPath)
        {
            // Both time fields start at the current time. The dataset is parsed only if the file
            // exists, but setPureCO2Injection runs in either case.
            SyvoliaModel model = new()
            {
                SyvoliaDatPath = datFullPath,
                Simulator = Simulator.GEM,
                DateTimeZero = DateTime.Now,
                CouplingStartDateTime = DateTime.Now
            };

            if (File.Exists(datFullPath))
                model.getModelDataFromDataset();

            model.setPureCO2Injection();
            return model;
        }

        /// <summary>
        /// The property name must match a series name in the result file; the settings object
        /// decides source and units.
        /// </summary>
        public TsRecordEntity ReadTsRecord(string sr3FullPath, string wellName, string propertyName)
        {
            var record = new SrTimeSeries(DataSource.SR3,
                                          OriginTypes.WELL,
                                          wellName,
                                          propertyName);

            return CmostSr3Reader.ReadTsRecord(sr3FullPath, settings, record);
        }

        /// <summary>
        /// Like the other Get methods below, this returns only the latest sample, widened from
        /// float to double. An empty series throws IndexOutOfRangeException.
        /// </summary>
        public double GetInjectivity(string sr3FullPath, string wellName)
        {
            float[] indices = ReadTsRecord(sr3FullPath,
                                           wellName,
                                           "Gas phase well index SC").Values;

            return indices[^1];
        }

        public double GetWellBlockPressure(string sr3FullPath, string wellName)
        {
            float[] pressures = ReadTsRecord(sr3FullPath,
                                             wellName,
                                             "Well Block Pressure").Values;

            return pressures[^1];
        }

        public double GetAverageTemperature(string sr3FullPath)
        {
            // The series belongs to the field rather than a well, so the record is built here with
            // the FIELD origin instead of going through ReadTsRecord.
            var record = new SrTimeSeries(DataSource.SR3,
                                          OriginTypes.FIELD,
                                          "FIELD",
                                          "Average Temperature SCTR");

            float[] temperatures = CmostSr3Reader.ReadTsRecord(sr3FullPath,
                                                               settings,
                                                               record).Values;

            return temperatures[^1];
        }

        public double GetWellBlockTemperature(string sr3FullPath, string wellName)
        {
            float[] temperatures = ReadTsRecord(sr3FullPath,
                                                wellName,
                                                "Well bottom hole temperature").Values;

            return temperatures[^1];
        }

        public double GetGasRateSC(string sr3FullPath, string wellName)
        {
            float[] rateSCs = ReadTsRecord(sr3FullPath,
                                                 wellName,
                                                 "Gas Rate SC").Values;

            return rateSCs[^1];
        }

        /// <summary>
        /// Values are matched to names only by position. TempDict must therefore hold the same
        /// wells in the same insertion order as RateDict. Example: RateDict {A: 1000, B: 250.5}
        /// gives "ALTER  'A'  'B'" followed by "       1000  250.5".
        /// </summary>
        private string[] createGEMDatasetModLines(SyvoliaWellOperateData wod, double time)
        {
            string strNames = string.Join("  ", wod.RateDict.Keys.Select(x => $"\'{x}\'"));
            string strRates = string.Join("  ", wod.RateDict.Values.Select(x => $"{x:G8}"));
            string strTemps = string.Join("  ", wod.TempDict.Values.Select(x => $"{x:G8}"));

            string alterLine = "ALTER  " + strNames;
            string rateLine = "       " + strRates;
            string injTempLine = "INJ-TEMP  " + strNames;
            string tempLine = "          " + strTemps;
            // G13 keeps up to 13 significant digits, so step times do not lose precision in the
            // dataset.
            string timeLine = $"TIME   {time:G13}";

            return new string[]
            {
                alterLine,
                rateLine,
                injTempLine,
                tempLine,
                timeLine
            };
        }

        /// <summary>
        /// Each call appends to the dataset, so the file grows by five lines per step. The
        /// simulator is then launched on the whole file.
        /// </summary>
        public void March(string datFullPath, SyvoliaWellOperateData wod, double time)
        {
            string[] strLines = createGEMDatasetModLines(wod, time);

            File.AppendAllLines(datFullPath,
                                strLines,
                                Encoding.Default);

            RunGem(datFullPath);
        }

        /// <summary>
        /// Unlike March, this leaves the dataset untouched. It overwrites the data file named by
        /// cm.CforceLFData for each step and then creates a signal file.
        /// </summary>
        public void OBMarch(SyvoliaModel cm, SyvoliaWellOperateData wod,
                            double time, bool bLastStep = false,
                            double onTime = 1.0)
        {
            string names = string.Join("  ", wod.RateDict.Keys.Select(x => $"\'{x}\'"));

            string bhps = string.Join("  ", wod.BHPDict.Values.Select(
                x => $"{singlePressureConversion(Math.Abs(x), cfPUnit, cm.PressureUnits_GEM[1]):G12}"));
            // Signs are dropped. Each rate is converted from m3 per day into the model's gas
            // volume unit and rate time unit, both taken at index 1.
            string rates = string.Join("  ", wod.RateDict.Values.Select(
                x => $"{vRateConversion(Math.Abs(x), "m3", "day", cm.Well_Gas_VolumeUnits_GEM[1], cm.Well_Rate_TimeUnits_GEM[1]):G12}"));
            // Temperatures keep their sign and are converted from cfTUnit into the model's
            // temperature unit at index 1.
            string temps = string.Join("  ", wod.TempDict.Values.Select(
                x => $"{singleTemperatureConversion(x, cfTUnit, cm.TemperatureUnits_GEM[1]):G10}"));

            // Each value line pairs with the keyword line above it by position, so all
            // dictionaries must list the wells in the same order.
            List<string> strList = new();
            strList.Add("*WCURRCN  ON");
            strList.Add("*INJ-TEMP  " + names);
            strList.Add("       " + temps);
            strList.Add("*TARGET STG " + names);
            strList.Add("       " + rates);
            strList.Add("*INCOMPWL  " + names);
            strList.Add("        " + cm.InjGasCompositionsDisplay);
            strList.Add("*ON-TIME  " + names);
            strList.Add($"        {onTime:G4}");
            strList.Add($"TIME   {time:G13}");


            // retry while the file is in use by another process; a path that stays unwritable
            // throws to the caller
            for (int n = 0; ; n++)
            {
                try
                {
                    // FileMode.Create truncates the previous step's data. FileShare.ReadWrite lets
                    // another process keep the file open while it is written.
                    using var fs = new FileStream(cm.CforceLFData, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    using (var sw = new StreamWriter(fs))
                    {
                        for (int i = 0; i < strList.Count; i++)
                        {
                            sw.WriteLine(strList[i]);
                        }
                    }
                    fs.Close();

                    // The signal value is 1 for ordinary steps and 9 when bLastStep is set. It is
                    // created only after the data file has been closed.
                    int nSignal = 1;
                    if (bLastStep) nSignal = 9;
                    cm.CreateLFSignalFile(nSignal);

                    break;
                }
                catch (IOException) when (n < 50)
                {
                    Thread.Sleep(random.Next(1, 5));
                }
            }
        }

        /// <summary>
        /// A missing ExePathName is replaced by a built-in default path and stored back, so later
        /// calls reuse it. The argument set is fixed here and does not use NumThreads or
        /// StrOtherOptions.
        /// </summary>
        public void RunGem(string datFullPath)
        {
            if (string.IsNullOrEmpty(ExePathName))
            {
                ExePathName = @"C:\Program Files (x86)\SYVOLIA\GEM\2022.10\Win_x64\EXE\gm202210.exe";
            }
            string quotedDatName = datFullPath.CmostAddDoubleQuotationMarks();
            string datDir = Path.GetDirectoryName(datFullPath);
            string quotedWdName = datDir.CmostAddDoubleQuotationMarks();

            string otherArgs = $"-f {quotedDatName} -wd {quotedWdName} -log -doms -parasol 4 -wait";

            // This opens the dataset for reading, so a missing file throws before the process
            // starts.
            var (paramod, fullParamod) = getParentArguments(datFullPath);
            if (!string.IsNullOrEmpty(paramod))
            {
                string quotedParamodName = fullParamod.CmostAddDoubleQuotationMarks();
                string quotedParentName = paramod.CmostAddDoubleQuotationMarks();
                otherArgs = $"{otherArgs} -r {quotedParamodName}" +
                    $" -parent {quotedParentName}";
            }

            CForceCase.startProcess(ExePathName, otherArgs, false);
        }

        /// <summary>
        /// Builds but does not launch the command line. Example: with NumThreads 4 and empty
        /// options it gives "-wd &lt;quoted dir&gt; -doms -parasol 4 -obup_debug -f &lt;quoted
        /// dat&gt;", plus restart arguments when the dataset names a parent file.
        /// </summary>
        public string CreateGEMExeArgs(string datFullPath)
        {
            string quotedDatName = datFullPath.CmostAddDoubleQuotationMarks();
            string datDir = Path.GetDirectoryName(datFullPath);
            string quotedWdName = datDir.CmostAddDoubleQuotationMarks();

            string otherArgs = string.Empty;
            if (StrOtherOptions is null || StrOtherOptions.Length == 0)
            {
                otherArgs += "-wd " + quotedWdName;

                if (NumThreads > 1)
                    otherArgs += " " + $"-doms -parasol {NumThreads}";
            }
            else
            {
                // Contains is a plain substring test, so any "-wd" text in the user options
                // suppresses the default. User options always come after the defaults.
                if (!StrOtherOptions.Contains("-wd"))
                {
                    otherArgs += "-wd " + quotedWdName;
                }
                if (!StrOtherOptions.Contains("-parasol") && NumThreads > 1)
                {
                    otherArgs += " " + $"-doms -parasol {NumThreads}";
                }
                otherArgs += " " + StrOtherOptions;
            }

            otherArgs += @" -obup_debug -f " + quotedDatName;

            var (paramod, fullParamod) = getParentArguments(datFullPath);
            if (!string.IsNullOrEmpty(paramod))
            {
                string quotedParamodName = fullParamod.CmostAddDoubleQuotationMarks();
                string quotedParentName = paramod.CmostAddDoubleQuotationMarks();
                otherArgs = $"{otherArgs} -r {quotedParamodName}" +
                    $" -parent {quotedParentName}";
            }

            return otherArgs;
        }

        /// <summary>
        /// Only the first 999 lines are scanned. The method returns two empty strings when no
        /// FILENAME or FILENAMES line carries an INDEX-IN or SR3-IN token. Example: "*FILENAMES
        /// *INDEX-IN 'base.sr3' ** restart" yields the first quoted string on that line, resolved
        /// against the dataset's directory.
        /// </summary>
        private static (string paraMod, string fullParaMod) getParentArguments(string datFullPath)
        {
            const int maxLines = 999;
            using var fs = new FileStream(datFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var sr = new StreamReader(fs);
            List<string> lines = new();
            for (int i = 0; i < maxLines; i++)
            {
                string newLine = sr.ReadLine();
                if (newLine is null)
                    break;
                lines.Add(newLine);
            }

            for (int i = 0; i < lines.Count; i++)
            {
                lines[i] = lines[i].Trim();
                // Text from "**" onward is removed, so keywords inside trailing remarks are
                // ignored.
                int nPos = lines[i].IndexOf("**");
                if (nPos >= 0)
                {
                    lines[i] = lines[i].Remove(nPos);
                    lines[i] = lines[i].Trim();
                }
                // Only the first star on the line is removed, so "*FILENAME" passes StartsWith.
                // Later tokens keep their stars, which is why both spellings are tested below.
                if ((lines[i].Length >= 1) && (lines[i][0] == '*'))
                    lines[i] = lines[i].Remove(0, 1);
            }

            string paraMod = string.Empty;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith("FILENAME", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tokens = lines[i].Split(Array.Empty<char>(),
                                               StringSplitOptions.RemoveEmptyEntries);
                    // Upper-casing makes the keyword tests case-insensitive. The file name is
                    // taken from the original line, so its case is kept.
                    tokens = Array.ConvertAll(tokens, x => x.ToUpperInvariant());
                    // StartsWith alone would also accept longer words, so the first token is
                    // checked exactly.
                    if (tokens[0] == "FILENAME" || tokens[0] == "FILENAMES")
                    {
                        bool bFound = false;
                        // The keyword must not be the last token, which leaves room for the file
                        // name after it.
                        for (int j = 1; j <= tokens.Length - 2; j++)
                        {
                            if (tokens[j] == "INDEX-IN" || tokens[j] == "*INDEX-IN" ||
                                tokens[j] == "SR3-IN" || tokens[j] == "*SR3-IN")
                            {
                                bFound = true;
                                break;
                            }
                        }
                        if (bFound)
                        {
                            paraMod = lines[i].GetFirstQuotedString();
                            // The first matching line wins, and later FILENAME lines are not
                            // examined.
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(paraMod))
                return (string.Empty, string.Empty);

            string dir = Path.GetDirectoryName(datFullPath);
            // A relative name is resolved against the dataset's folder, while an absolute name is
            // kept as it is.
            string fullParaMod = Path.GetFullPath(paraMod, dir);

            return (paraMod, fullParaMod);
        }
    }
}
