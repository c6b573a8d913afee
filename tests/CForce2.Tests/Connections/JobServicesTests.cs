/*
 * Runs jobs end to end through LegacyJobServices in job-service-only mode. Each test points
 * SYVOLIA_HOME at a fresh temporary home, and Install places a symbolic link to a prebuilt
 * simulator program in the versioned folder layout the lookup searches. Dataset writes a small
 * input whose OB-WAIT value sets how long a run lasts, and jobs are submitted, polled through
 * WaitFor until a status predicate holds, killed and cleared. Other tests cover simulator version
 * discovery under the home and the results-project and file-deletion helpers. The collection
 * attribute keeps the tests that change SYVOLIA_HOME from running in parallel.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using cmostx.connections.legacy;
using cmostx.connections.shared;
using SYVOLIA.JobService.Interfaces;
using Xunit;

namespace CForce2.Tests.Connections
{
    /// <summary>
    /// Jobs submitted through LegacyJobServices to the scheduler stand-in that NestAgent starts, run by
    /// the reservoir simulator stand-in installed in the layout NestAgent assumes.
    /// </summary>
    [Collection("SYVOLIA_HOME")]
    public sealed class JobServicesTests : IDisposable
    {
        /// <summary>
        /// Path of the built program that every installed version links to, located from the
        /// repository root.
        /// </summary>
        static readonly string StandIn = Path.Combine(Root(), "stubs", "out", "home", "GEM", "2024.20", "Win_x64", "EXE", "gm202420.exe");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own home.
        /// </summary>
        readonly string home = Directory.CreateTempSubdirectory("home").FullName;
        /// <summary>
        /// Kept so Dispose can restore the variable for other tests.
        /// </summary>
        readonly string old = Environment.GetEnvironmentVariable("SYVOLIA_HOME");
        const CmostSchedulerMode Mode = CmostSchedulerMode.JobServiceOnly;

        /// <summary>
        /// CallerFilePath gives this source file's path at compile time; the first '..' drops the
        /// file name and the other three climb from Connections to the test project, the tests
        /// folder and the repository root.
        /// </summary>
        static string Root([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(source, "../../../.."));

        public JobServicesTests() => Environment.SetEnvironmentVariable("SYVOLIA_HOME", home);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SYVOLIA_HOME", old);
            // Service processes started by a test outlive it, so any dotnet process whose command
            // line names the service assembly is killed with its child processes; reading /proc
            // ties this cleanup to Linux.
            foreach (var p in Process.GetProcessesByName("dotnet"))
                if (File.ReadAllText($"/proc/{p.Id}/cmdline").Contains("cmostx.connections.bees.dll")) p.Kill(true);
            Directory.Delete(home, true);
        }

        string Install(string version, string folder = "Win_x64/EXE")
        {
            // The program name is gm plus the version without dots, so 2024.20 gives gm202420.exe,
            // the name submitted in the tests.
            string exe = Path.Combine(home, "GEM", version, folder, "gm" + version.Replace(".", "") + ".exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            // A symbolic link rather than a copy, so every installed version runs the same built
            // program.
            File.CreateSymbolicLink(exe, StandIn);
            return exe;
        }

        string Dataset(string name, int waitSeconds)
        {
            string dat = Path.Combine(home, name + ".dat");
            File.WriteAllText(dat, "*INUNIT *SI *OUTUNIT *SI\n*COMPNAME 'CO2' *MW 44.01\n*DATE 2030 01 01\n*WELL 'INJ1'\n" +
                "*PERF 'INJ1'\n  1510 1500 50 2e6\n*DATE 2030 02 01\n*OUTBOARD 'LedaFlow'\n*OB-IPR *WELL\n" +
                $"*OB-WAIT {waitSeconds}\n*END-OUTBOARD\n*STOP\n");
            return dat;
        }

        JobStatusInfo WaitFor(int id, Func<JobStatusInfo, bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                // Each poll must return a status; a null result fails the test with the service's
                // error text as the message.
                var info = LegacyJobServices.GetJobStatusInfo(Mode, id, out string error);
                Assert.True(info != null, error);
                // Returns once the predicate holds or after 60 seconds, so the caller's status
                // assertion reports a timeout instead of hanging; otherwise it polls every 200 ms.
                if (done(info) || watch.Elapsed.TotalSeconds > 60) return info;
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void JobsRunThroughTheSchedulerService()
        {
            Install("2024.20");
            // Local mode offers exactly one scheduler.
            var scheduler = Assert.Single(LegacyJobServices.GetSchedulers(Mode));
            Assert.Equal(("Local", "Local Nest"), (scheduler.SchedulerName, scheduler.SchedulerType));
            Assert.True(scheduler.IsLocal);
            Assert.Equal("(SYVOLIA Nest)", LegacyJobServices.GetJobServiceName(Mode));

            var submit = new JobSubmitInfo { ExeFile = "gm202420.exe", InputFile = Dataset("quick", 1), ProcessorsRequired = 1, AddlCmdLineSwitches = "" };
            int id = -1;
            string error = "";
            // Retries every 200 ms for up to 30 seconds while SubmitJob returns a negative id.
            for (var watch = Stopwatch.StartNew(); id < 0 && watch.Elapsed.TotalSeconds < 30; Thread.Sleep(200))
                id = LegacyJobServices.SubmitJob(Mode, submit, out error); // the service may still be starting
            Assert.True(id > 0, error);
            // Queued and Running are the only in-progress states; any other status ends the wait.
            var finished = WaitFor(id, s => s.Status != JobStatus.Running && s.Status != JobStatus.Queued);
            Assert.Equal(JobStatus.Finished, finished.Status);
            Assert.True(finished.ZuluTimeFinished >= finished.ZuluTimeStarted);
            // The run writes its results beside the dataset, named after it.
            Assert.True(File.Exists(Path.Combine(home, "quick.sr3")));

            // An OB-WAIT of 600 seconds keeps this run going long enough to be killed.
            submit.InputFile = Dataset("slow", 600);
            int running = LegacyJobServices.SubmitJob(Mode, submit, out error);
            // A predicate that accepts anything returns the first status read, and the job is
            // expected to be running by then.
            Assert.Equal(JobStatus.Running, WaitFor(running, s => true).Status);
            LegacyJobServices.KillImmediately(Mode, running, out error);
            Assert.Equal("", error);
            var killed = WaitFor(running, s => s.Status != JobStatus.Running);
            // A kill is reported as an error status with a fixed message, not as a finished job.
            Assert.Equal((JobStatus.Error, "Killed on request"), (killed.Status, killed.StatusMessage));

            // Clearing removes the record, so a later query returns null with an error that names
            // no job.
            LegacyJobServices.ClearJobRecord(Mode, id, out error);
            Assert.Equal("", error);
            Assert.Null(LegacyJobServices.GetJobStatusInfo(Mode, id, out error));
            Assert.Contains("No job", error);

            // An input file that does not exist is refused at submit time with -1 and an error
            // naming the file.
            Assert.Equal(-1, LegacyJobServices.SubmitJob(Mode, new JobSubmitInfo { ExeFile = "gm202420.exe", InputFile = Path.Combine(home, "missing.dat") }, out error));
            Assert.Contains("missing.dat", error);
            string names = Dataset("names", 1);
            // A *FILENAMES block naming the output file is put in front of the dataset, and the
            // submit must still succeed.
            File.WriteAllText(names, "*FILENAMES\n*OUTPUT 'names.out'\n" + File.ReadAllText(names));
            Assert.True(LegacyJobServices.SubmitJob(Mode, new JobSubmitInfo { ExeFile = "gm202420.exe", InputFile = names, AddlCmdLineSwitches = "" }, out error) > 0, error);
            // No gm203010.exe is installed, so the job is accepted but ends with a launcher status
            // naming that program.
            var noExe = LegacyJobServices.SubmitJob(Mode, new JobSubmitInfo { ExeFile = "gm203010.exe", InputFile = submit.InputFile, AddlCmdLineSwitches = "" }, out error);
            var failed = WaitFor(noExe, s => true);
            Assert.Equal(JobStatus.LauncherDatabaseError, failed.Status);
            Assert.Contains("gm203010.exe", failed.StatusMessage);
        }

        [Fact]
        public void SimulatorVersionsAreFoundUnderTheHome()
        {
            // Before any install the home holds no versions, and the latest version is an empty
            // string.
            Assert.Empty(LegacyHelper.GetSimulatorVersionsInLocalMachine(Simulator.GEM));
            Assert.Equal("", LegacyHelper.GetLatestSimulatorVersionInLocalMachine(Simulator.GEM));
            Install("2023.10");
            // Installed directly under EXE instead of Win_x64/EXE; it must still be found.
            string exe = Install("2024.20", "EXE");
            // Versions are listed newest first, and only under the simulator's own folder.
            Assert.Equal(new[] { "2024.20", "2023.10" }, LegacyHelper.GetSimulatorVersionsInLocalMachine(Simulator.GEM));
            Assert.Empty(LegacyHelper.GetSimulatorVersionsInLocalMachine(Simulator.IMEX));
            Assert.Equal("2024.20", LegacyHelper.GetLatestSimulatorVersionInLocalMachine(Simulator.GEM));
            // Spaces around the version are ignored when the program name is built.
            Assert.Equal("gm202420.exe", LegacyHelper.GetSimulatorExeFileFromVersion(Simulator.GEM, " 2024.20 "));
            // An empty version gives the unversioned program name.
            Assert.Equal("st.exe", LegacyHelper.GetSimulatorExeFileFromVersion(Simulator.STARS, ""));
            // The stand-in program carries the product version of the simulator it stands in for.
            Assert.Equal("2024.20", LegacyHelper.GetSimulatorVersionFromExeFile(Path.Combine(Root(), "stubs", "ReservoirSimulator", "bin", "Debug", "net10.0", "ReservoirSimulator.dll")));
            Assert.Equal(exe, LegacyHelper.GetSimulatorVersionFromExeFile(exe)); // a launcher script has no version
        }

        [Fact]
        public void ResultsProjectPointsAtTheExperimentAndRunFilesAreKeptOrDeleted()
        {
            string project = Path.Combine(home, "study.rwd");
            string baseCase = Path.Combine(home, "base.sr3"), experiment = Path.Combine(home, "exp1.sr3");
            File.WriteAllLines(project, new[] { "# results project", baseCase });
            // A project that lists only the base case after a comment line is rewritten to list
            // only the experiment.
            CmostResultsHelper.PrepareResultsForExperiment(project, baseCase, experiment);
            Assert.Equal(new[] { experiment }, File.ReadAllLines(project));

            File.WriteAllLines(project, new[] { baseCase, Path.Combine(home, "old.sr3") });
            CmostResultsHelper.PrepareResultsForExperiment(project, baseCase, experiment);
            // When other results follow the base case, the base case stays and the rest gives way
            // to the experiment.
            Assert.Equal(new[] { baseCase, experiment }, File.ReadAllLines(project));
            CmostResultsHelper.PrepareResultsForExperiment(project, baseCase, experiment); // already there: kept as it is
            Assert.Equal(new[] { baseCase, experiment }, File.ReadAllLines(project));

            var finished = DerivedCaseResultStatus.NormalTermination;
            // After normal termination the dataset and other files are deleted and the log is
            // kept; after a failure all three are deleted; a killed case keeps its other files.
            Assert.Equal((true, false, true), (DeleteFileInstruction.GetDeleteDat(finished), DeleteFileInstruction.GetDeleteLog(finished), DeleteFileInstruction.GetDeleteOtherFiles(finished)));
            var failed = DerivedCaseResultStatus.Failed;
            Assert.Equal((true, true, true), (DeleteFileInstruction.GetDeleteDat(failed), DeleteFileInstruction.GetDeleteLog(failed), DeleteFileInstruction.GetDeleteOtherFiles(failed)));
            Assert.False(DeleteFileInstruction.GetDeleteOtherFiles(DerivedCaseResultStatus.Killed));
        }
    }
}
