/*
 * Runs datasets written per test through the reservoir simulator found under the home folder,
 * exchanging data with it through signal and data files as the controller does. ReservoirRun owns
 * a temporary folder, a model and a coupling: Start prepares and launches the run, Next polls for
 * the next signal and reads the well data, March sends rates and the next time, and Dispose
 * releases the task. ReservoirTests shares one finished run through FinishedRun for its viewer and
 * results-file checks, while the other tests start their own. The home environment variable is
 * process-wide, which is why the tests share a collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CForce2.Engine;
using Xunit;

namespace CForce2.Tests.Reservoir
{
    /// <summary>
    /// A dataset written here, run by the reservoir simulator stand-in installed under
    /// stubs/out/home (SYVOLIA_HOME), as SyvoliaModel, SyvoliaAdapter and CForceCase join it.
    /// </summary>
    public sealed class ReservoirRun : IDisposable
    {
        /// <summary>
        /// The home folder is taken from the repository root, so it does not depend on the working
        /// directory.
        /// </summary>
        public static readonly string Home = Path.Combine(Root(), "stubs", "out", "home");
        public readonly string Dir = Directory.CreateTempSubdirectory("reservoir").FullName;
        public readonly SyvoliaAdapter Adapter = new SyvoliaAdapter();
        public SyvoliaModel Model;
        public WellCoupling Coupling;
        /// <summary>
        /// Days since the dataset's first date, advanced 10 by each March.
        /// </summary>
        private double time;

        public ReservoirRun()
        {
            // The variable is set for the whole process, not just this run.
            Environment.SetEnvironmentVariable(SyvoliaAdapter.ENVVAR_SYVOLIA_HOME, Home);
        }

        /// <summary>The repository folder, three folders above this source file's folder.</summary>
        private static string Root([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(source, "../../../.."));

        /// <summary>
        /// The default outboard block asks for well and layer IPR tables. Passing "" removes the
        /// block, and units can be swapped to test refusals.
        /// </summary>
        public string Dataset(string name, string outboard = "*OUTBOARD 'LedaFlow'\n*OB-IPR *WELL *LAYER\n*OB-IPR-TABLE 5 500\n*END-OUTBOARD",
                              string units = "*INUNIT *SI *OUTUNIT *SI")
        {
            string path = Path.Combine(Dir, name + ".dat");
            File.WriteAllText(path, $"{units}\n*COMPNAME 'CO2' 'C1' *MW 44.01 16.043\n*DATE 2030 01 01\n" +
                "*STANDIN-RES *PINIT 15000 *TINIT 60 *CT 1e-6 *ZRES 0.6\n*WELL 'INJ1'\n" +
                "*PERF 'INJ1'  ** MD TVD J pore-volume\n  1510 1500 50 2e6\n  1530 1520 40 2e6\n" +
                $"*DATE 2030 02 01\n{outboard}\n*STOP\n");
            return path;
        }

        /// <summary>Prepares and starts a model of a new dataset; returns its first outboard signal.</summary>
        public int Start(string name)
        {
            Model = SyvoliaAdapter.GetSyvoliaModel(Dataset(name));
            Coupling = new WellCoupling { SyvoliaDatPath = Model.SyvoliaDatPath, SyvoliaWellName = "INJ1", LedaFlowWellName = "INJ1" };
            Assert.True(Model.GetReadyForCforceRun(Dir));
            // 2030-01-01 to 2030-02-01 is 31 days, so the first march targets day 41.
            time = (Model.CouplingStartDateTime - Model.DateTimeZero).TotalDays;
            // The last installed executable is used, and it must report version 2024.20.
            string[] exes = SyvoliaAdapter.getInstalledGEMs();
            Assert.True(SyvoliaAdapter.getSimulatorVersions(exes[^1], out string major, out string minor));
            Assert.Equal(("2024", "20"), (major, minor));
            Model.StartGEMThread(exes[^1], Adapter.CreateGEMExeArgs(Model.CforceDatFullPath));
            Assert.True(SyvoliaModel.validHandler(Model.myTaskHandle));
            return Next();
        }

        /// <summary>Waits for the next signal and reads its data as the controller's wait does.</summary>
        public int Next()
        {
            // Polls every 10 ms for up to 60 s. A signal counts only when its first number is one
            // past the last one taken, so a signal file that was already read is never read twice.
            for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < 60; Thread.Sleep(10))
            {
                if (Model.isOutboardSgnlReady(out int s1, out int s2) == GemOBStatus.OKWithSig && s1 == Model.CforceOBSignalInt1 + 1)
                {
                    // Int2 is stored before the data is read, and Int1 only after the read
                    // succeeded.
                    Model.CforceOBSignalInt2 = s2;
                    Assert.True(Model.readUnitCompMW() && Model.readOutboardData(new List<WellCoupling> { Coupling }));
                    Model.CforceOBSignalInt1 = s1;
                    return s2;
                }
            }
            // A signal that never arrives fails the test instead of hanging it.
            throw new TimeoutException();
        }

        /// <summary>Marches the model 10 days, injecting 500000 standard m3/day at 20 C.</summary>
        public void March(bool last = false)
        {
            var wod = new SyvoliaWellOperateData();
            wod.RateDict["INJ1"] = 500000;
            wod.TempDict["INJ1"] = 20;
            wod.BHPDict["INJ1"] = 0;
            // time is advanced before the call, so each march asks for the next 10 days; last
            // marks the final step.
            Adapter.OBMarch(Model, wod, time += 10, last);
        }

        public void Dispose()
        {
            // Model is null when Start was never called.
            Model?.releaseTask();
            Directory.Delete(Dir, true);
        }
    }

    [Collection("SYVOLIA_HOME")]
    public class ReservoirTests : IClassFixture<ReservoirTests.FinishedRun>
    {
        /// <summary>A run marched once and ended by its last step.</summary>
        public sealed class FinishedRun : IDisposable
        {
            public readonly ReservoirRun Run = new ReservoirRun();

            /// <summary>
            /// The whole class shares this single run; its last march makes the simulator answer
            /// -100.
            /// </summary>
            public FinishedRun()
            {
                Run.Start("done");
                Run.March(true);
                Assert.Equal(-100, Run.Next());
            }

            public void Dispose() => Run.Dispose();
        }

        private readonly ReservoirRun done;

        public ReservoirTests(FinishedRun f)
        {
            done = f.Run;
        }

        [Fact]
        public void AddingADatasetReadsItAndRefusesWhatTheModelsViewRefuses()
        {
            using var r = new ReservoirRun();
            var m = SyvoliaAdapter.GetSyvoliaModel(r.Dataset("res1"));
            Assert.Equal("res1", m.ModelName);
            Assert.Equal(new[] { "INJ1" }, m.WellNames);
            Assert.Equal(new[] { "CO2", "C1" }, m.ComponentNames);
            // Index 1 of each unit array gives the SI units read from the dataset.
            Assert.Equal(new[] { "kPa", "C", "m" }, new[] { m.PressureUnits_GEM[1], m.TemperatureUnits_GEM[1], m.LengthUnits_GEM[1] });
            Assert.Equal(new List<double> { 1510, 1530 }, m.llstWellPerfMDs["INJ1"]);
            // The dataset's two perforations.
            Assert.Equal(2, m.getSyvoliaPERFs("INJ1"));
            Assert.Equal((new DateTime(2030, 1, 1), new DateTime(2030, 2, 1)), (m.DateTimeZero, m.CouplingStartDateTime));
            // 2030-01-01 is the dataset's first date, and 2030-02-01 is the date of the outboard
            // block.
            Assert.Equal("1  0", m.InjGasCompositionsDisplay);
            // The dataset is valid and asks for both well and layer IPR.
            Assert.True(m.isValid() && m.obWellIPR() && m.obLayerIPR());

            // A dataset without an outboard block is refused, and so is one whose output units
            // differ from its input units.
            Assert.False(SyvoliaAdapter.GetSyvoliaModel(r.Dataset("noob", "")).isValid());
            Assert.False(SyvoliaAdapter.GetSyvoliaModel(r.Dataset("units", units: "*INUNIT *SI *OUTUNIT *FIELD")).isValid());
            // A layer-only IPR request is accepted but gives no well IPR.
            var layerOnly = SyvoliaAdapter.GetSyvoliaModel(r.Dataset("layer", "*OUTBOARD 'LedaFlow'\n*OB-IPR *LAYER\n*END-OUTBOARD"));
            Assert.True(layerOnly.isValid());
            Assert.False(layerOnly.obWellIPR());
            var cfc = new CForceCase();
            cfc.SyvoliaModels.Add(m);
            // Reading the same file again gives the same path, so a case can find a dataset it
            // already holds by path.
            string again = SyvoliaAdapter.GetSyvoliaModel(m.SyvoliaDatPath).SyvoliaDatPath;
            Assert.Contains(cfc.SyvoliaModels, x => x.SyvoliaDatPath == again);
        }

        [Fact]
        public void OneModelExchangesWithTheSimulatorUntilItCompletesOrIsStopped()
        {
            using var r = new ReservoirRun();
            // The first signal after the start is 1.
            Assert.Equal(1, r.Start("res2"));
            var m = r.Model;
            var d = r.Coupling.syvoliaWellData;
            Assert.Equal(("kPa", "m3", "day"), (m.PressureUnits_GEM[1], m.Well_Gas_VolumeUnits_GEM[1], m.Well_Rate_TimeUnits_GEM[1]));
            Assert.Equal(new[] { "CO2", "C1" }, m.ComponentNames);
            // 15000 kPa and 60 C are the dataset's initial pressure and temperature.
            Assert.Equal((3, 15000.0, 60.0), (d.llstWProps.Count, d.lstWProps[2], d.lstWProps[13]));
            // 90 is the sum of the perforation J values 50 and 40.
            Assert.Equal(90, d.dbl_II);
            Assert.Equal(44.01 / 28.97 * 1.2232, d.getSCDensity(), 1e-9);
            // The well's perforation count.
            Assert.Equal(2, m.getSyvoliaPerfIPRTableNum("INJ1"));
            // LedaFlow zone 0 is the far perforation (2, J = 40 kg/day/kPa): 5 rows up to 500 kPa above 150 bar.
            List<double> rates = new(), bhps = new();
            Assert.True(m.getSyvoliaIPRTable("INJ1", ref rates, ref bhps, m.zoneIndexToPerfID(0, "INJ1"), true));
            Assert.Equal(0, rates[0]);
            Assert.Equal(150, bhps[0], 1e-9);
            Assert.Equal(155, bhps[4], 1e-9);
            // The last row is J 40 × 500 kPa = 20000 kg/day, divided by 86400 to give per-second.
            Assert.Equal(40 * 500 / 86400.0, rates[4], 1e-9);

            r.March();
            Assert.Equal(1, r.Next());
            d = r.Coupling.syvoliaWellData;
            Assert.Equal(500000, d.lstWProps[6]);
            // The reported mass rate is the 500000 standard m3/day times the standard density.
            Assert.Equal(500000 * d.getSCDensity(), d.lstWProps[8], 1e-6); // the mass the controller delivered
            // After injection both perforations are above 15000 kPa, and the first is higher than
            // the second.
            Assert.True(d.llstWProps[1][2] > d.llstWProps[2][2] && d.llstWProps[2][2] > 15000);
            Assert.Equal(20, d.llstWProps[0][0]);

            r.March(true);
            // The last march is answered with -100, and pressure has risen again.
            Assert.Equal(-100, r.Next());
            Assert.True(r.Coupling.syvoliaWellData.lstWProps[2] > d.lstWProps[2]);
            // Waits up to 30 s for the simulator to report it is no longer running; the task
            // handle stays valid until it is released.
            for (var sw = Stopwatch.StartNew(); m.isOutboardSgnlReady(out _, out _) != GemOBStatus.NotRunning; Thread.Sleep(10))
                Assert.True(sw.Elapsed.TotalSeconds < 30);
            Assert.True(SyvoliaModel.validHandler(m.myTaskHandle));
            m.releaseTask();
            Assert.True(m.myTaskHandle.Wait(5000));

            r.Start("res3");
            // Clears the old exchange data and writes the controller's signal with the NotRunning
            // code, after which the simulator is seen to end.
            r.Model.removeLedaFlowSgnlData();
            r.Model.CreateLFSignalFile((int)GemOBStatus.NotRunning);
            for (var sw = Stopwatch.StartNew(); r.Model.isOutboardSgnlReady(out _, out _) != GemOBStatus.NotRunning; Thread.Sleep(10))
                Assert.True(sw.Elapsed.TotalSeconds < 30);
        }

        [Fact]
        public void GemArgumentsNameTheParentOfARestartDataset()
        {
            using var r = new ReservoirRun();
            string dat = r.Dataset("restart");
            string body = File.ReadAllText(dat);
            // the keyword alone on its line, its arguments on the next
            File.WriteAllText(dat, "*FILENAMES\n   *OUTPUT *INDEX-OUT\n" + body);
            Assert.DoesNotContain("-parent", r.Adapter.CreateGEMExeArgs(dat));
            File.WriteAllText(dat, "*FILENAMES\n*FILENAME *INDEX-IN 'parent.irf'\n" + body);
            // An INDEX-IN file gives -r with its full path in the run folder and -parent with the
            // name as written.
            Assert.EndsWith($" -r \"{Path.Combine(r.Dir, "parent.irf")}\" -parent \"parent.irf\"", r.Adapter.CreateGEMExeArgs(dat));
        }

        [Fact]
        public async Task AnExchangeFileThatCannotBeWrittenFailsTheMarch()
        {
            using var r = new ReservoirRun();
            var m = SyvoliaAdapter.GetSyvoliaModel(r.Dataset("nowrite"));
            Assert.True(m.GetReadyForCforceRun(r.Dir));
            var wod = new SyvoliaWellOperateData();
            wod.RateDict["INJ1"] = wod.TempDict["INJ1"] = wod.BHPDict["INJ1"] = 1;
            // A folder at the exchange file's path makes writing it fail with
            // UnauthorizedAccessException.
            Directory.CreateDirectory(m.CforceLFData);    // access denied
            // WaitAsync bounds a hang to 20 s, after which it throws TimeoutException instead of
            // the expected exception.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Task.Run(() => r.Adapter.OBMarch(m, wod, 10)).WaitAsync(TimeSpan.FromSeconds(20)));
            // With its parent folder deleted, the write fails with DirectoryNotFoundException.
            Directory.Delete(Path.GetDirectoryName(m.CforceLFData), true);    // the folder is missing
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Task.Run(() => r.Adapter.OBMarch(m, wod, 10)).WaitAsync(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void TheResultsViewerShowsTheRunOrSaysNoneIsInstalled()
        {
            var saved = new CForceCase();
            saved.SyvoliaModels.Add(done.Model);
            // The case is saved beside the finished run and unlocked, so it can be reopened from
            // file.
            saved.Save(Path.Combine(done.Dir, "viewer.cfc"));
            saved.ReleaseFileLock();
            var cfc = CForceCase.CreateFromFile(saved.CfcPath); // reopened: the run is behind it
            cfc.ReleaseFileLock();
            // The viewer writes its session beside the run's dataset with a .results extension.
            string session = Path.ChangeExtension(done.Model.CforceDatFullPath, ".results");
            Assert.True(cfc.startSYVOLIAResultGraph(out string msg), msg);
            string view = "";
            // Polls every 20 ms for up to 30 s until the session lists the average temperature.
            for (var sw = Stopwatch.StartNew(); !view.Contains("Average Temperature SCTR"); Thread.Sleep(20))
            {
                Assert.True(sw.Elapsed.TotalSeconds < 30);
                view = File.Exists(session) ? File.ReadAllText(session) : "";
            }
            Assert.Contains("  INJ1\n", view);
            Assert.Contains("Well Block Pressure (psi): 2 values", view);

            // A home folder with no viewer in it makes the start fail with a message; finally
            // restores the variable for later tests.
            Environment.SetEnvironmentVariable(SyvoliaAdapter.ENVVAR_SYVOLIA_HOME, done.Dir);
            try
            {
                Assert.False(cfc.startSYVOLIAResultGraph(out msg));
                Assert.Contains("No SYVOLIA results viewer", msg);
            }
            finally
            {
                Environment.SetEnvironmentVariable(SyvoliaAdapter.ENVVAR_SYVOLIA_HOME, ReservoirRun.Home);
            }
        }

        [Fact]
        public void TheAdapterReadsTheRunsResultsFile()
        {
            // The results file is written beside the run's dataset.
            string sr3 = Path.ChangeExtension(done.Model.CforceDatFullPath, ".sr3");
            var d = done.Coupling.syvoliaWellData;
            var a = done.Adapter;
            // Results are in field units: kPa divided by 6.894757 gives psi.
            Assert.Equal(d.lstWProps[2] / 6.894757, a.GetWellBlockPressure(sr3, "INJ1"), 0.01);
            // m3 times 35.3146667 gives ft3.
            Assert.Equal(d.lstWProps[6] * 35.3146667, a.GetGasRateSC(sr3, "INJ1"), 10.0);
            // 68 F is the 20 C injected temperature.
            Assert.Equal(68, a.GetWellBlockTemperature(sr3, "INJ1"), 0.001);
            Assert.Equal(d.dbl_II / d.getSCDensity() * 35.3146667 * 6.894757, a.GetInjectivity(sr3, "INJ1"), 0.1);
            double t = a.GetAverageTemperature(sr3);
            // The average temperature lies between 68 F (20 C injected) and 140 F (the 60 C
            // initial temperature).
            Assert.True(t < 140 && t > 68, t.ToString());
        }
    }
}
