/*
 * Runs each kind of pre-simulation command processor on derived case Case1 inside a fresh
 * temporary project: the builder, two geological modelling tools, a workflow tool and a generic
 * program. The programs come from the Out folder. Each test instance builds its own project,
 * dataset and parameter values in the constructor, and Dispose deletes the project. The Run helper
 * calls the processor steps in a caller's order, always cleans up, and then checks that nothing
 * temporary is left in the study folder. The shared collection keeps these tests from overlapping
 * others that set the same home environment variable.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using cmostx.connections.legacy;
using cmostx.connections.shared;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using Xunit;

namespace CForce2.Tests.PreSim;

/// <summary>
/// Pre-simulation commands run as a caller runs them on a derived case written here
/// (&lt;project&gt;/Case1/Case1.dat), against the stand-in programs the build installs in stubs/out.
/// The builder is found under SYVOLIA_HOME, which the reservoir tests also set.
/// </summary>
[Collection("SYVOLIA_HOME")]
public class PreSimTests : IDisposable
{
    /// <summary>
    /// The path is resolved from this source file's path at compile time, so it does not depend on
    /// the working directory. The first .. drops the file name, and the other three climb PreSim,
    /// CForce2.Tests and tests to the repository root.
    /// </summary>
    static readonly string Out = FindOut();
    /// <summary>
    /// xUnit creates a new instance per test, so every test gets its own project folder; study and
    /// dat are set in the constructor.
    /// </summary>
    readonly string project = Directory.CreateTempSubdirectory("presim").FullName, study, dat;
    /// <summary>
    /// Formulas are evaluated as Python, which the well event test needs for str(rate * 2).
    /// </summary>
    readonly DerivedCaseInstructions case1 = new("Case1") { PathVariablesDictionary = new(), ParFormulaLanguage = FormulaLanguages.Python };

    public PreSimTests()
    {
        study = Directory.CreateDirectory(Path.Combine(project, "Case1")).FullName;
        dat = Path.Combine(study, "Case1.dat");
        // The include path is relative to the study folder, so grid.inc is written under
        // <project>/include.
        File.WriteAllText(dat, "INCLUDE '../include/grid.inc'\nDATE 2020 1 1\n");
        Write("include/grid.inc", "GRID VARI 2 2 1\n");
        // Values pair with parameters by position: por 0.25, porFile a quoted file name, tstart 40
        // and rate 50. Both lookups, by Guid and by name, are filled.
        case1.Parameters = new[] { "por", "porFile", "tstart", "rate" }.Select(Parameter.CreateNew).ToList();
        string[] values = { "0.25", "\"Case1_por.inc\"", "40", "50" };
        case1.ParGuidParValueDictionary = case1.Parameters.Select((p, i) => (p.Guid, values[i])).ToDictionary();
        case1.ParNameParValueDictionary = case1.Parameters.Select((p, i) => (p.Name, values[i])).ToDictionary();
    }

    public void Dispose() => Directory.Delete(project, true);

    static string FindOut([CallerFilePath] string here = "") => Path.GetFullPath(Path.Combine(here, "../../../../stubs/out"));

    string Write(string relative, string text)
    {
        string path = Path.Combine(project, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>A shell script written under the project, as a program to start.</summary>
    string Script(string relative, string text)
    {
        // SetUnixFileMode is not supported on Windows, so tests that start scripts need a
        // Unix-like host.
        string path = Write(relative, "#!/bin/sh\n" + text);
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    /// <summary>
    /// Single throws unless exactly one parameter has the name.
    /// </summary>
    Guid Guid(string name) => case1.Parameters.Single(p => p.Name == name).Guid;

    /// <summary>The caller's sequence; the program has ended when RunEmbededMode returns, so the wait looks once.</summary>
    void Run(PreSimCommandProcessor processor)
    {
        try
        {
            processor.prepareTmpParFilesForPreEXE();
            processor.PrepareFiles();
            Assert.True(processor.RunEmbededMode());
            processor.WaitToWriteGeneratedFiles(new CancellationToken(true));
            processor.CheckFilesIntendToGenerate();
            processor.PostprocessFiles();
            processor.CheckFinalDataset();
        }
        finally
        {
            // Cleanup is in finally, so the temporary folder is removed even when a step throws;
            // the checks below run only when every step passed.
            processor.Cleanup();
        }
        Assert.False(Directory.Exists(Path.Combine(study, PreSimCommandProcessor.TempFolderNameForPreSimCommand)));
        // The pattern Case1.* needs a dot right after the name, so Case1_*.inc outputs may remain,
        // while any other Case1 leftover such as Case1.tmp fails the test.
        Assert.DoesNotContain(Directory.GetFiles(study, "Case1.*"), f => !f.EndsWith(".dat"));
    }

    [Fact]
    public void BuilderRebuildsTheDatasetInTheTempFolderAndRestoresIncludePaths()
    {
        // The builder is looked up under the home folder inside Out, and CreateNew resolves its
        // path from that variable.
        Environment.SetEnvironmentVariable("SYVOLIA_HOME", Path.Combine(Out, "home"));
        var command = RunBuilderSilently.CreateNew("build");
        Assert.EndsWith("Builder.exe", command.ExecutablePath);
        // A commented-out include of a file that is gone, and an include the builder rewrites.
        File.WriteAllText(dat, "INCLUDE '../include/grid.inc'\n**INCLUDE 'old.inc'\nINCLUDE 'rock.inc'\nDATE 2020 1 1\n");
        Write("Case1/rock.inc", "por con 0.25\n");
        Run(new RunBuilderProcessor(command, case1, dat));
        // The builder's copy of rock.inc lands one folder up as Case1_rock.inc. Path.Combine gives
        // the expected include this platform's separator.
        string rock = Path.Combine("..", "Case1_rock.inc");
        // The header names Case1.tmp, the commented include of the missing file stays as written,
        // and the other lines are unchanged apart from the rewritten include.
        Assert.Equal(new[] { "** Dataset written by Builder from Case1.tmp", "INCLUDE '../include/grid.inc'", "**INCLUDE 'old.inc'", $"INCLUDE '{rock}'", "DATE 2020 1 1" },
            File.ReadAllLines(dat));
        // The builder's copy of the include is upper-cased.
        Assert.Equal("POR CON 0.25\n", File.ReadAllText(Path.Combine(study, rock)));
    }

    [Fact]
    public void BuilderTakesAPathThatIsBothIncludeAndBinaryData()
    {
        Environment.SetEnvironmentVariable("SYVOLIA_HOME", Path.Combine(Out, "home"));
        // The same file named by both INCLUDE and FILENAME BINDATA-IN must come back unchanged,
        // with only the header added.
        string[] lines = { "INCLUDE '../include/grid.inc'", "FILENAME BINDATA-IN '../include/grid.inc'", "DATE 2020 1 1" };
        File.WriteAllLines(dat, lines);
        Run(new RunBuilderProcessor(RunBuilderSilently.CreateNew("build"), case1, dat));
        Assert.Equal(lines.Prepend("** Dataset written by Builder from Case1.tmp"), File.ReadAllLines(dat));
    }

    RunGocadSilently Gocad(string executable)
    {
        // The grid is 2 × 2 × 1, which gives four cells.
        Write("model.gp", "SGrid grid 2 2 1\n");
        Write("model.prj/settings", "x");
        // The <cmost> expression is filled with the parameter value, 0.25 × 0.8 = 0.2, and the
        // grid is written for all four cells as 4*0.2 into Case1_grid.inc.
        Write("master.script", "gocad on SGrid grid set_property PORO <cmost>por*0.8</cmost>\n" +
                               "gocad on SGrid grid write_sgrid_as_SYVOLIA_ascii_file File_name \"Case1_grid.inc\"\n");
        var command = RunGocadSilently.CreateNew("gocad");
        command.ExecutablePath = executable;
        command.GocadProjectFileRelativePath = "model.gp";
        command.GocadMasterScriptFileRelativePath = "master.script";
        return command;
    }

    [Fact]
    public void GocadRunsTheMasterScriptWithValuesAndItsGridFileIsFixedAndCopied()
    {
        Run(new RunGocadProcessor(Gocad(Path.Combine(Out, "gocad", "gocad_run")), case1, dat));
        Assert.Equal(new[] { "** SGrid grid written by gocad_run from model.gp", "PORO ALL", "4*0.2" },
            File.ReadAllLines(Path.Combine(study, "Case1_grid.inc")));
    }

    [Fact]
    public void GocadAfterAFailedStartWaitsForTheRunItsLauncherStartsBesideAnOlderRun()
    {
        // A missing executable makes the process start throw Win32Exception; files are prepared
        // first, as a caller would.
        var failed = new RunGocadProcessor(Gocad(Path.Combine(project, "no_gocad")), case1, dat);
        failed.PrepareFiles();
        Assert.Throws<Win32Exception>(() => failed.RunEmbededMode());
        // An older gocad_run still runs while the launcher starts this run's gocad_run seconds later.
        using var older = Process.Start(new ProcessStartInfo(Script("old/gocad_run", "read line\n")) { RedirectStandardInput = true });
        try
        {
            // The launcher sleeps 5 s before replacing itself with the real program, so the run
            // only appears after the start has returned; the one-minute limit bounds the wait.
            var command = Gocad(Script("gocad", $"sleep 5\nexec '{Path.Combine(Out, "gocad", "gocad_run")}' \"$@\"\n"));
            command.MaxExecutionTimeMinutes = 1;
            Run(new RunGocadProcessor(command, case1, dat));
            Assert.Equal("4*0.2", File.ReadAllLines(Path.Combine(study, "Case1_grid.inc"))[^1]);
        }
        finally { older.Kill(); }
    }

    RunPetrelSilently Petrel(string workflow, string switches)
    {
        var command = RunPetrelSilently.CreateNew("petrel");
        command.ExecutablePath = Path.Combine(Out, "petrel", "petrel");
        // The model file has workflow make_por export porFile. Filling $por with 0.25 gives the
        // four values 0.25 0.3 0.3 0.4 for the 2 × 2 grid.
        command.PetrelProjectFileAbsolutePath = Write("model.pet", "workflow make_por\nexport porFile\n" +
                                                                   "Property name in Petrel: PORO\n$por 2*0.3 0.4\n/\n");
        command.WorkflowName = workflow;
        command.AdditionalExecutableSwitches = switches;
        command.WorkflowInputParameters.Add(PetrelWorkflowParam.CreateNew(Guid("por")));
        // porFile's value "Case1_por.inc" names the file the workflow writes.
        command.WorkflowOutputParameters.Add(PetrelWorkflowParam.CreateNew(Guid("porFile")));
        command.IMax = command.JMax = 2;
        return command;
    }

    [Fact]
    public void PetrelWritesTheWorkflowOutputWhichIsReorderedForReversedJ()
    {
        Run(new RunPetrelProcessor(Petrel("make_por", ""), case1, dat));
        var lines = File.ReadAllLines(Path.Combine(study, "Case1_por.inc"));
        Assert.Equal("** Property name in Petrel: PORO", lines[0]);
        // Rows j=1 (0.25 0.3) and j=2 (0.3 0.4) swap places, which gives 0.3 0.4 0.25 0.3.
        Assert.Equal("0.3 0.4 0.25 0.3", lines[1].Trim());
    }

    [Fact]
    public void APetrelRunThatStallsIsStoppedAtItsTimeLimit()
    {
        var command = Petrel("make_por", "");
        // The script writes its process id to petrel.pid in the study folder, and exec keeps that
        // id for sleep 150, which outlasts the one-minute limit.
        command.ExecutablePath = Script("stall/petrel", "echo $$ > petrel.pid\nexec sleep 150\n");
        command.MaxExecutionTimeMinutes = 1;
        var petrel = new RunPetrelProcessor(command, case1, dat);
        petrel.PrepareFiles();
        // RunEmbededMode returns false when the time limit ended the run.
        Assert.False(petrel.RunEmbededMode());
        string stat = $"/proc/{File.ReadAllText(Path.Combine(study, "petrel.pid")).Trim()}/stat";
        // The process has ended when /proc shows it as a zombie (state Z after the closing
        // parenthesis), or when its entry is gone, which reading reports as an IOException.
        static bool Ended(string stat) { try { return File.ReadAllText(stat).Contains(") Z "); } catch (IOException) { return true; } }
        Assert.True(SpinWait.SpinUntil(() => Ended(stat), 5000));
    }

    [Theory]
    [InlineData("no_such_workflow", "", "didn't create the required file")]
    [InlineData("make_por", "-nosuch", "Invalid switch in Petrel command line")]
    public void APetrelRunThatWritesNothingGivesTheProcessorsError(string workflow, string switches, string error)
    {
        // An unknown workflow writes no file and an invalid switch makes the program fail; either
        // way Run throws the engine exception carrying the processor's message.
        var e = Assert.Throws<SYVOLIACmostEngineException>(() => Run(new RunPetrelProcessor(Petrel(workflow, switches), case1, dat)));
        Assert.Contains(error, e.Message);
    }

    [Fact]
    public void GenericCommandRunsTheGivenProgramWithItsArgumentsAndFiles()
    {
        var command = GenericPreSimulationCommand.CreateNew("fill");
        // The executable is given relative to the project folder.
        command.ExecutablePath = Path.GetRelativePath(project, Path.Combine(Out, "parfill", "parfill"));
        // -p receives the parameter file, -t a template whose $por is filled, and -o the dataset
        // path.
        command.PreSimFileArguments.Add(new PreSimExeFileArgument("-p", PreSimFileTypes.ParameterFile));
        command.PreSimFileArguments.Add(new PreSimExeFileArgument("-t", PreSimFileTypes.UserFile) { UserSpecifiedFilePath = Write("t.dat", "POR ALL\n2*$por\n") });
        command.PreSimFileArguments.Add(new PreSimExeFileArgument("-o", PreSimFileTypes.SyvoliaDatFile));
        // Deleting the dataset first shows that the program wrote it: 2*$por becomes 2*0.25.
        File.Delete(dat);
        Run(new GenericCommandProcessor(command, case1, dat));
        Assert.Equal("POR ALL\n2*0.25\n", File.ReadAllText(dat));
    }

    [Fact]
    public void WellEventsArePreviewedAndInsertedBeforeTheNextDate()
    {
        var shut = WellRecurrentEvent.CreateNew("shut");
        shut.IsOneTime = false;
        // The event recurs every 30 days from day 10: days 10, 40 and 70 fall before the 91-day
        // end, and day 100 does not.
        shut.StartTimeDoubleValue = 10;
        shut.FrequencyDayOrMin = 30;
        shut.Content = "SHUTIN 'P1'";
        var alter = WellRecurrentEvent.CreateNew("alter");
        // The event starts at parameter tstart (40), and its formula with rate 50 gives "ALTER
        // 'I1' 100".
        alter.IsStartUseParameter = true;
        alter.StartParameterGuid = Guid("tstart");
        alter.IsUseFormula = true;
        alter.Formula = "\"ALTER 'I1' \" + str(rate * 2)";
        case1.WellEvents = new() { shut, alter };
        // 2020-01-01 to 2020-04-01 is 91 days, so day 10 is Jan 11, day 40 is Feb 10 and day 70 is
        // Mar 11.
        case1.SimulationStart = new DateTime(2020, 1, 1);
        case1.SimulationEnd = new DateTime(2020, 4, 1);
        var events = new WellRecurrentEventProcessor(case1);
        string[] cards = { "DATE 2020 1 11 **TIME = 10", "SHUTIN 'P1'", "DATE 2020 2 1 **TIME = 31",
            "DATE 2020 2 10 **TIME = 40", "SHUTIN 'P1'", "ALTER 'I1' 100", "DATE 2020 3 11 **TIME = 70", "SHUTIN 'P1'" };
        // Blank lines and ** comment lines are dropped, so only cards are compared.
        static string[] Plain(IEnumerable<string> lines) => lines.Where(l => l != "" && !l.StartsWith("**")).ToArray();
        // The preview lists only the event dates, without the dataset's own Feb 1 date.
        Assert.Equal(cards.Where(c => !c.StartsWith("DATE 2020 2 1 ")), Plain(events.PreviewTimeCards().Split(Environment.NewLine)));
        // Each event is inserted before the next later dataset date. The *DATE line comes out as
        // DATE with its day count, and the first and last dates get TIME 0 and 91.
        Assert.Equal(cards.Prepend("DATE 2020 1 1 **TIME = 0").Prepend("RUN").Append("DATE 2020 4 1 **TIME = 91").Append("STOP"),
            Plain(events.GenerateAndAddNewTimeTablesToDataset(new[] { "RUN", "DATE 2020 1 1", "*DATE 2020 2 1", "DATE 2020 4 1", "STOP" })));
    }
}
