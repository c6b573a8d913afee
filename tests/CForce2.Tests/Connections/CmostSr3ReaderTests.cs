using cmostx.connections.legacy;
using cmostx.connections.shared;
using ResultsApiCS;
using Xunit;

namespace CForce2.Tests.Connections
{
    public class CmostSr3ReaderTests
    {
        [Fact]
        public void ReadsMetadataWellAndFieldSeriesAndPropertyVsDistance()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "case.sr3");
            try
            {
                // Three steps of a 2x1x3 grid with one vertical well through column (1,1).
                var w = new ResultsFileWriter("GEM", "FIELD", new DateTime(2025, 1, 1), 2, 1, 3, 100, 100, 10, 5000);
                w.Variable("Foundation_Property", "Gas Rate SC", "ft3/day", new[] { 1 });
                w.Variable("Foundation_Property", "Cumulative Water SC", "bbl");
                w.Variable("Foundation_Property", "Mole Fraction($C)", "", null, new[] { "CO2", "CH4" });
                w.Well("INJ1", (1, 1, 1), (1, 1, 2), (1, 1, 3));
                w.SpatialProperty("Pressure", "psi", new[] { 3 });
                foreach (int day in new[] { 0, 10, 30 })
                {
                    int step = w.AddTime(day);
                    w.Set("Foundation_Property", "INJ1", "Gas Rate SC", 1000 * step);
                    w.Set("Foundation_Property", "FIELD", "Mole Fraction($C)", 0.1 * step, "CO2");
                    w.GridValues("Pressure", step, new double[] { 1, 2, 3, 4, 5, 6 }.Select(p => 2000 + 10 * step + p).ToArray());
                }
                w.Save(path);

                var meta = CmostSr3Reader.ReadSimulationMetadata(path);
                Assert.Equal(Simulator.GEM, meta.Simulator);
                Assert.Equal(new DateTime(2025, 1, 31), meta.StopDateTime);
                Assert.Equal("bbl", meta.WellLiquidVolumeOutUnitSpecifiedBySimulator);
                Assert.Equal(new[] { "CO2", "CH4" }, meta.ComponentNames);
                Assert.Equal(new[] { "INJ1", "FIELD" }, meta.Origins2018.Single(o => o.Type == OriginTypes.FoundationProperty).OriginNames);

                var settings = new ReadSrSettings(DataSource.SR3, WorkingUnits.Field);
                var well = CmostSr3Reader.ReadTsRecord(path, settings, new SrTimeSeries(DataSource.SR3, OriginTypes.WELL, "INJ1", "Gas Rate SC"));
                Assert.Equal(new double[] { 0, 10, 30 }, well.Times);
                Assert.Equal(new float[] { 1000, 2000, 3000 }, well.Values);
                Assert.Equal("ft3/day", well.PropertyStringUnit);
                var field = CmostSr3Reader.ReadTsRecord(path, settings, new SrTimeSeries(DataSource.SR3, OriginTypes.FIELD, "FIELD", "Mole Fraction(CO2)"));
                Assert.Equal(0.3f, field.Values[^1], 5);

                Assert.Throws<ResultsException>(() => CmostSr3Reader.ReadTsRecord(path, settings, new SrTimeSeries(DataSource.SR3, OriginTypes.WELL, "PROD9", "Gas Rate SC")));

                var pvd = CmostSr3Reader.ReadPvdRecord(path, settings, new SrPropertyVsDistance(DataSource.SR3, "INJ1", "Pressure", new DateTime(2025, 1, 11))
                    { AlongPath = PropVsDistType.AlongWellPath, TVDorMD = DistancePath.Tvd, UseBlockCenter = true });
                Assert.Equal(new float[] { 5005, 5015, 5025 }, pvd.Distances);
                Assert.Equal(new float[] { 2021, 2023, 2025 }, pvd.Values);

                // A linear path and a block series named in the project's own "{i, j, k}" form.
                var line = new LinearPathInfo { UbaFrom = "1 1 1", UbaTo = "2,1,3" };
                settings.LinearPathInfos.Add(line);
                settings.BlockUbaStrings.Add(line.UbaTo);
                var lpvd = CmostSr3Reader.ReadPvdRecord(path, settings, new SrPropertyVsDistance(DataSource.SR3, line.OriginName, "Pressure", new DateTime(2025, 1, 11))
                    { AlongPath = PropVsDistType.AlongLinearPath, TVDorMD = DistancePath.Tvd, UseBlockCenter = true });
                Assert.Equal(new float[] { 2021, 2023, 2024, 2026 }, lpvd.Values);
                var block = CmostSr3Reader.ReadTsRecord(path, settings, new SrTimeSeries(DataSource.SR3, OriginTypes.GridTimeProperty, "{2, 1, 3}", "Pressure"));
                Assert.Equal(new float[] { 2016, 2026, 2036 }, block.Values);

                // In a batch, a linear path that no LinearPathInfo names gives no record and the rest is read.
                var batch = CmostSr3Reader.ReadPvdRecords(path, settings, new List<SrPropertyVsDistance> {
                    new(DataSource.SR3, "INJ1", "Pressure", new DateTime(2025, 1, 11)) { AlongPath = PropVsDistType.AlongWellPath, TVDorMD = DistancePath.Tvd, UseBlockCenter = true },
                    new(DataSource.SR3, "NOPATH", "Pressure", new DateTime(2025, 1, 11)) { AlongPath = PropVsDistType.AlongLinearPath, TVDorMD = DistancePath.Tvd, UseBlockCenter = true } });
                Assert.Equal(new float[] { 2021, 2023, 2025 }, Assert.Single(batch).Values);
            }
            finally { Directory.Delete(Path.GetDirectoryName(path), true); }
        }
    }
}
