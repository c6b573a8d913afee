/*
 * Covers pre-simulation commands and well recurrent events. Each command kind turns a dataset path
 * into its command line and validation results, and recurrent events merge timed keyword cards
 * into a dataset's existing DATE and TIME cards. Derived paths come from the dataset run1.dat
 * under /study/design by swapping its extension. The decimal test switches to a comma-decimal
 * culture and restores the old one in finally. The zero-frequency case runs on a task with a
 * timeout, so a loop that never ends fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using cmostx.connections.legacy;
using cmostx.connections.shared;
using SYVOLIA.CmostPlus.Validation;
using Xunit;

namespace CForce2.Tests.Shared
{
    public class PreSimulationCommandTests
    {
        private static readonly string dat = Path.Combine("/study", "design", "run1.dat");

        [Fact]
        public void CommandsBuildTheirCommandLinesAndValidate()
        {
            // A fresh generic command has no executable, so it starts with errors.
            var generic = GenericPreSimulationCommand.CreateNew("prep");
            Assert.NotEmpty(generic.GetValidationResults().Errors);
            var changes = new List<string>();
            generic.PropertyChanged += (o, e) => changes.Add(e.PropertyName);
            // The padded relative path is trimmed and, for this dataset, resolved to
            // /study/tools/prep.sh in the preview.
            generic.ExecutablePath = " tools/prep.sh ";
            generic.ExecutableSwitches = "-v";
            generic.PreSimFileArguments.Add(new PreSimExeFileArgument("-p", PreSimFileTypes.ParameterFile));
            generic.PreSimFileArguments.Add(new PreSimExeFileArgument("-u", PreSimFileTypes.UserFile) { UserSpecifiedFilePath = "a b.txt" });
            Assert.Empty(generic.GetValidationResults().Errors);
            Assert.Contains("PreSimFileArguments", changes);
            // Only the -p argument is a parameter file, so a parameter values file is needed but
            // no temporary dataset.
            Assert.Equal((true, false), (generic.NeedParameterValuesFile, generic.NeedTmpDatasetFile));
            Assert.Equal(generic.PreSimFileArguments, generic.GetAllCmostObjects());
            // The parameter file is run1.par beside the dataset, and the user file, which contains
            // a space, is quoted.
            Assert.Equal("\"/study/tools/prep.sh\" -v -p \"/study/design/run1.par\" -u \"a b.txt\"", generic.GetCommandLinePreview(null, dat));

            var builder = RunBuilderSilently.CreateNew("builder");
            builder.ExecutablePath = "/opt/sim/Resgb.exe";
            // A new silent builder already owns two child objects.
            Assert.Equal(2, builder.GetAllCmostObjects().Count);
            // The builder reads run1.tmp and writes run1.dat, both derived from the dataset path.
            Assert.Equal("-g -s -SilentExec -f \"/study/design/run1.tmp\" -o \"/study/design/run1.dat\"", builder.GetProcessStartInfoArguments(dat));

            var gocad = RunGocadSilently.CreateNew("gocad");
            gocad.GocadProjectFileRelativePath = "model.prj";
            Assert.Single(gocad.GetAllCmostObjects());
            // Argument spacing is asserted exactly, and the script path is run1.script beside the
            // dataset.
            Assert.Equal("  --no-ui   \"model.prj\"   -run-script   \"/study/design/run1.script\"", gocad.GetProcessStartInfoArguments(dat));

            var petrel = RunPetrelSilently.CreateNew("petrel");
            petrel.ExecutablePath = "/opt/petrel";
            petrel.PetrelProjectFileAbsolutePath = "/study/model.pet";
            // Without a workflow name and input and output parameters, the Petrel command has
            // three errors, plus a warning about missing grid dimensions.
            Assert.Equal(new[] { "Petrel workflow name is missing.", "No input parameters defined for Petrel workflow.", "No output parameters defined for Petrel workflow." },
                petrel.GetValidationResults().Errors.Select(r => r.Message));
            Assert.Equal("Grid dimensions are needed for reversing J/K indexing orders.", petrel.GetValidationResults().Warnings.Single().Message);
            Assert.Empty(petrel.GetAllCmostObjects());
        }

        [Fact]
        public void WellRecurrentEventKeepsItsTimesAndVariables()
        {
            var ev = WellRecurrentEvent.CreateNew("acid job");
            var start = new DateTime(2022, 1, 1);
            ev.ElapsedTimeVariables.Add(ElapsedTimeVariable.CreateNew("t", start));
            ev.ElapsedTimeVariables.Add(ElapsedTimeVariable.CreateNew("t", start.AddDays(1)));
            ev.ElapsedTimeVariables.Add(ElapsedTimeVariable.CreateNew("t2", start.AddDays(-2)));
            Assert.Equal(ev.ElapsedTimeVariables, ev.GetAllCmostObjects());
            // t is taken, so the suffix _1 is added.
            Assert.Equal("t_1", ev.GetNextUniqueLocalVariableName("t"));
            // Both t variables map to one key: the value 10 is days since the first t's start, not
            // the second's 9, and t2, started two days earlier, gives 12.
            Assert.Equal(new Dictionary<string, string> { ["t"] = "10", ["t2"] = "12" }, ev.GetElapsedTimeVarsValues(start.AddDays(10)));

            ev.StartTimeDoubleValue = 5;
            // A negative start is not kept, so the start stays 5; a zero frequency reads back as
            // 1.
            ev.StartTimeDoubleValue = -1;
            ev.FrequencyDayOrMin = 0;
            // Two days from start to end, with the flag set, give 2880, that is 2 × 1440 minutes.
            ev.EndTimeDoubleValue = ev.GetEndTimeDoubleValue(start, start.AddDays(2), true);
            Assert.Equal((5.0, 1.0, 2880.0), (ev.StartTimeDoubleValue, ev.FrequencyDayOrMin, ev.EndTimeDoubleValue));
            Assert.Equal("Well & Recurrent Event: acid job", ev.ToString());
            Assert.Empty(ev.GetValidationResults().Errors);
        }

        [Fact]
        public void WellEventCardsKeepTheirTimesUnderACommaCultureAndAZeroFrequencyEnds()
        {
            // tstart and freq are referenced by Guid; their values 10.5 and 0 come from the
            // name-value dictionary.
            var parameters = new[] { "tstart", "freq" }.Select(Parameter.CreateNew).ToList();
            var shut = WellRecurrentEvent.CreateNew("shut");
            shut.IsOneTime = false;
            shut.IsStartUseParameter = true;
            shut.StartParameterGuid = parameters[0].Guid;
            shut.FrequencyDayOrMin = 30;
            shut.Content = "SHUTIN 'P1'";
            var instructions = new DerivedCaseInstructions("Case1")
            {
                Parameters = parameters, ParNameParValueDictionary = new() { ["tstart"] = "10.5", ["freq"] = "0" }, PathVariablesDictionary = new(),
                WellEvents = new() { shut }, SimulationStart = new DateTime(2020, 1, 1), SimulationEnd = new DateTime(2020, 4, 1)
            };
            // Blank lines and ** comment lines are dropped so only cards are compared.
            static string[] Plain(IEnumerable<string> lines) => lines.Where(l => l != "" && !l.StartsWith("**")).ToArray();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Events start at day 10.5 and repeat every 30 days: 10.5, 40.5, 70.5. Day 100.5
                // is past the day-91 end (2020 is a leap year: 31+29+31), so three SHUTIN cards
                // appear. TIME 20.5 becomes a DATE card, days keep a dot under de-DE, and each
                // card carries its elapsed time.
                Assert.Equal(new[] { "DATE 2020 1 1 **TIME = 0", "DATE 2020 1 11.5 **TIME = 10.5", "SHUTIN 'P1'", "DATE 2020 1 21.5 **TIME = 20.5",
                    "DATE 2020 2 1.5 **TIME = 31.5", "DATE 2020 2 10.5 **TIME = 40.5", "SHUTIN 'P1'", "DATE 2020 3 11.5 **TIME = 70.5", "SHUTIN 'P1'",
                    "DATE 2020 4 1 **TIME = 91", "STOP" },
                    Plain(new WellRecurrentEventProcessor(instructions).GenerateAndAddNewTimeTablesToDataset(new[] { "DATE 2020 1 1", "TIME 20.5", "DATE 2020 2 1.5", "DATE 2020 4 1", "STOP" })));
            }
            finally { CultureInfo.CurrentCulture = culture; }

            // Now the frequency comes from freq, whose value is 0.
            shut.IsFreqUseParameter = true;
            shut.FreqParameterGuid = parameters[1].Guid;
            var preview = Task.Run(() => new WellRecurrentEventProcessor(instructions).PreviewTimeCards());
            // Ten seconds bound the preview, which must stop after the single event at 10.5.
            Assert.True(preview.Wait(TimeSpan.FromSeconds(10)), "a zero frequency never ends");
            Assert.Equal(new[] { "DATE 2020 1 11.5 **TIME = 10.5", "SHUTIN 'P1'" }, Plain(preview.Result.Split(Environment.NewLine)));
        }
    }
}
