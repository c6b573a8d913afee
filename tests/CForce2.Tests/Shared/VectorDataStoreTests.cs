/*
 * Builds a store with one simulated pressure series and one temperature profile, saves it with and
 * without compression, and loads it back. Both are then read in SI and Field units. A second test
 * names weighted field data and finds it by identity. Lookups by exact time or distance return
 * null once that point is gone, while the simulated profile interpolates between points.
 */
using System;
using System.IO;
using System.Linq;
using cmostx.connections.shared;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Shared
{
    public class VectorDataStoreTests
    {
        [Theory]
        [InlineData(CompressionAlgorithm.None)]
        [InlineData(CompressionAlgorithm.Deflate)]
        public void StoreWithSeriesAndProfilesIsSavedAndLoaded(CompressionAlgorithm compression)
        {
            var its = new SrTimeSeries(DataSource.Reservoir, OriginTypes.WELLS, "PROD1", "Pressure");
            // A start of 20200101.5 is noon, so day 10 becomes 11 January 2020 at 12:00.
            var tsRecord = new TsRecordEntity("run1", its)
            {
                StartTime = 20200101.5, Times = new double[] { 0, 10, 20 }, Values = new float[] { 1000, 900, 850 },
                PropertyStringUnit = "kPa", PropertyUnitDims = new() { 3 }
            };
            var pvd = new SrPropertyVsDistance(DataSource.Reservoir, "PROD1", "Temperature", new DateTime(2020, 6, 1)) { AlongPath = PropVsDistType.AlongWellPath, TVDorMD = DistancePath.Md };
            // The two 100 m entries show how a repeated distance is handled once the data is
            // loaded.
            var pvdRecord = new PvdRecordEntity("run1", pvd)
            {
                Distances = new float[] { 200, 100, 100 }, Values = new float[] { 70, 50, 52 },
                DistanceUnitString = "m", PropertyUnitString = "C", PropertyDims = new() { 2 }
            };

            var store = new CmostVectorDataStore();
            store.AddSimulatedTsData(TimeSeriesData.Create(tsRecord, WorkingUnits.SI, false));
            store.AddSimulatedPvdData(PvdData.Create(pvdRecord, pvd, WorkingUnits.SI));
            // A series whose Creator is Field is refused when added as simulated data.
            Assert.Throws<ArgumentException>(() => store.AddSimulatedTsData(new TimeSeriesData { Creator = DataCreator.Field }));

            // Each run gets its own temporary folder, which the finally block removes even when an
            // assertion fails.
            string folder = Directory.CreateTempSubdirectory("vdr").FullName;
            try
            {
                string path = Path.Combine(folder, "case.vdr");
                store.SaveToFile(path, compression);
                // Uncompressed, the file is text that contains the DaysOffsetBase64 element;
                // deflated, that tag does not appear.
                Assert.Equal(compression == CompressionAlgorithm.None, File.ReadAllText(path).Contains("<DaysOffsetBase64>"));

                var loaded = CmostVectorDataStore.CreateFromFile(path);
                Assert.Equal(path, loaded.VdrFullPath);
                TimeSeriesData ts = loaded.GetTsData(its, WorkingUnits.SI);
                Assert.Equal(new DateTime(2020, 1, 11, 12, 0, 0), ts.TsPoints[1].Time);
                Assert.Equal(new[] { 1000f, 900f, 850f }, ts.TsPoints.Select(p => p.Y));
                // In Field units, 1000 kPa reads as 1000 / 6.894757 = 145.0377 psi.
                Assert.Equal(145.0377, loaded.GetTsData(its, WorkingUnits.Field).TsPoints[0].Y, 3);
                // A well with no stored series gives null rather than an exception.
                Assert.Null(loaded.GetTsData(new SrTimeSeries(DataSource.Reservoir, OriginTypes.WELLS, "PROD2", "Pressure"), WorkingUnits.SI));

                PvdData profile = loaded.GetSimulatedPvdData(pvd, WorkingUnits.SI);
                Assert.Equal(new DateTime(2020, 6, 1), profile.RecordDateTime);
                // The repeated distance below the first one is nudged down, then points are sorted.
                Assert.Equal(new[] { (99.9999f, 52f), (100f, 50f), (200f, 70f) }, profile.PvdPoints.Select(p => (p.ZValue, p.PValue)));
                // 150 m lies halfway between (100, 50) and (200, 70), so interpolation gives 60.
                Assert.Equal(60.0, profile.GetPropertyValueAt(150), 3);
                // In Field units, 150 m is 492.126 ft and 60 C is 140 F, so this reads the same
                // point of the profile.
                Assert.Equal(140.0, loaded.GetSimulatedPvdData(pvd, WorkingUnits.Field).GetPropertyValueAt(492.126), 2);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WeightedFieldDataIsNamedAndFoundByItsIdentity()
        {
            var its = new SrTimeSeries(DataSource.Geomechanics, OriginTypes.WELLS, "OBS1", "Stress");
            var tsRecord = new TsRecordEntity("field", its)
            {
                StartTime = 20200101.0, Times = new double[] { 0, 10, 20 }, Values = new float[] { 5, 6, 7 },
                PropertyStringUnit = "kPa", PropertyUnitDims = new() { 3 }
            };
            // The weighted series name joins the full data path with the source, origin type, well
            // and property.
            var wts = WeightedTimeSeriesData.Create("/data/field.fhf", WorkingUnits.SI, tsRecord);
            Assert.Equal("/data/field.fhf_Geomechanics_WELLS_OBS1_Stress", wts.SeriesName);

            var store = new CmostVectorDataStore();
            store.AddWeightedTsData(wts);
            var fdi = new FieldDataIdentification { Source = DataSource.Geomechanics, OriginType = OriginTypes.WELLS, OriginName = "OBS1", PropertyName = "Stress" };
            // An identity with the same four fields returns the very instance that was added.
            Assert.Same(wts, store.GetWeightedFieldTsData(fdi, WorkingUnits.SI));

            // A hit on the last point, then fewer points: a time with no point finds none.
            Assert.Equal(7f, wts.GetWeightedTsPoint(new DateTime(2020, 1, 21)).Y);
            // 21 January is day 20, the last point. Removing index 2 and then index 1 leaves only
            // the day 0 point, so 6 January (day 5) finds none.
            wts.WeightedTsPoints.RemoveAt(2);
            wts.WeightedTsPoints.RemoveAt(1);
            Assert.Null(wts.GetWeightedTsPoint(new DateTime(2020, 1, 6)));

            var pvd = new SrPropertyVsDistance(DataSource.Reservoir, "OBS1", "Temperature", new DateTime(2020, 6, 1));
            var pvdRecord = new PvdRecordEntity("log", pvd)
            {
                Distances = new float[] { 100, 200, 300 }, Values = new float[] { 50, 60, 70 },
                DistanceUnitString = "m", PropertyUnitString = "C", PropertyDims = new() { 2 }
            };
            var wpvd = WeightedPvdData.Create("/data/obs1.las", WorkingUnits.SI, pvdRecord);
            // A profile name has no origin type and ends with the record date in ISO 8601 form.
            Assert.Equal("/data/obs1.las_Reservoir_OBS1_Temperature_2020-06-01T00:00:00", wpvd.SeriesName);
            // Lookup is by exact distance; 300 is the third point.
            Assert.Equal(70f, wpvd.GetWeightedPvdPoint(300).PValue);
            // After both removals only the 100 m point is left, so 150, which the simulated
            // profile would interpolate, returns null here.
            wpvd.WeightedPvdPoints.RemoveAt(2);
            wpvd.WeightedPvdPoints.RemoveAt(1);
            Assert.Null(wpvd.GetWeightedPvdPoint(150));

            // A repeated profile follows the new well.
            Assert.Equal("OBS2", pvd.RepeatForAnotherOriginName("OBS2").WellName);
        }
    }
}
