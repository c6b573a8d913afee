/*
 * Builds simulated series from a record of day offsets and float values with
 * TimeSeriesData.Create, then checks point reduction, lookup by date, interpolation and the base64
 * round trip. It also builds user-defined series from a formula and a transformation option. Each
 * expected number comes from the inputs: a start of 20200101.0, daily offsets, and either the line
 * y = 2d or the formula t * t.
 */
using System;
using System.Linq;
using cmostx.connections.shared;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Shared
{
    public class TimeSeriesTests
    {
        /// <summary>
        /// Each call makes a fresh record, so a test can change the values array and build again.
        /// The start 20200101.0 reads as midnight on 1 January 2020, and Times are day offsets from
        /// that start.
        /// </summary>
        private static TsRecordEntity record(double[] days, float[] values)
        {
            return new TsRecordEntity("run1", new SrTimeSeries(DataSource.Reservoir, OriginTypes.WELLS, "INJ1", "Oil Rate SC"))
            {
                StartTime = 20200101.0, Times = days, Values = values, PropertyStringUnit = "m3/day", PropertyUnitDims = new() { 11, -13 }
            };
        }

        [Fact]
        public void SeriesIsBuiltReducedAndReadBackFromItsCompressedForm()
        {
            // 100 points on a straight line reduce to its two ends when filtering is on.
            double[] days = Enumerable.Range(0, 100).Select(i => (double)i).ToArray();
            // y = 2d, so the last point, day 99, is 198.
            float[] line = days.Select(d => (float)(2 * d)).ToArray();
            var reduced = TimeSeriesData.Create(record(days, line), WorkingUnits.SI, true);
            Assert.Equal(new[] { 0f, 198f }, reduced.TsPoints.Select(p => p.Y));
            Assert.Equal(100, TimeSeriesData.Create(record(days, line), WorkingUnits.SI, false).TsPoints.Count);

            // The spike breaks the line, so reduction keeps it and its neighbours at days 49 and
            // 51 (98 and 102), as well as the two ends.
            line[50] = 500;
            var ts = TimeSeriesData.Create(record(days, line), WorkingUnits.SI, true);
            Assert.Equal(new DateTime(2020, 1, 1), ts.FirstTsPoint.Time);
            // 20 February 2020 is day 50 (the 31 days of January plus 19), which is the spike.
            Assert.Equal(500f, ts.GetTsPoint(new DateTime(2020, 2, 20)).Y);
            Assert.Equal(new[] { 0f, 98f, 500f, 102f, 198f }, ts.TsPoints.Select(p => p.Y));
            // Day 49.5 lies halfway between 98 and 500, so linear interpolation gives (98 + 500) /
            // 2 = 299.
            Assert.Equal(299.0, ts.GetYValueAt(new DateTime(2020, 1, 1).AddDays(49.5)), 3);

            // The copy gets only the reference time and the two base64 strings. The equality below
            // therefore shows that these three values carry every time and value of the reduced
            // points.
            ts.PrepareForSerialization();
            var back = new TimeSeriesData { ReferenceTime = ts.ReferenceTime, DaysOffsetBase64 = ts.DaysOffsetBase64, YValuesBase64 = ts.YValuesBase64 };
            back.DoCompleteDeserialization();
            Assert.Equal(ts.TsPoints.Select(p => (p.Time, p.Y)), back.TsPoints.Select(p => (p.Time, p.Y)));

            // Three values for 100 times are refused with the data exception.
            Assert.Throws<SYVOLIA.CmostPlus.Exceptions.SYVOLIASr3FhfDataException>(() => TimeSeriesData.Create(record(days, new float[3]), WorkingUnits.SI, false));

            // A hit on a late point, then a shorter list: a time with no point finds none.
            var start = new DateTime(2020, 1, 1);
            Assert.Equal(198f, ts.GetTsPoint(start.AddDays(99)).Y);
            // Removes the points at days 50, 51 and 99, which leaves only days 0 and 49.
            ts.TsPoints.RemoveRange(2, 3);
            Assert.Null(ts.GetTsPoint(start.AddDays(10)));
        }

        /// <summary>
        /// Sampling t * t daily gives 0, 1, 4, 9, 16. Trapezoidal integration adds (y[i-1] + y[i])
        /// / 2 each step: 0, 0.5, 3, 9.5, 22. Central difference gives (y[i+1] - y[i-1]) / 2
        /// inside, e.g. (9 - 1) / 2 = 4, with one-sided steps at the ends: 1 and 16 - 9 = 7. A
        /// two-point moving average keeps the first value, then averages neighbours, e.g. (4 + 9) /
        /// 2 = 6.5.
        /// </summary>
        [Theory]
        [InlineData(TransformationOptions.None, new float[] { 0, 1, 4, 9, 16 })]
        [InlineData(TransformationOptions.NumericalIntegration, new float[] { 0, 0.5f, 3f, 9.5f, 22f })]
        [InlineData(TransformationOptions.NumericalDifferentiation, new float[] { 1, 2, 4, 6, 7 })]
        [InlineData(TransformationOptions.MovingAverage, new float[] { 0, 0.5f, 2.5f, 6.5f, 12.5f })]
        public void UserDefinedSeriesAppliesItsTransformation(TransformationOptions option, float[] expected)
        {
            var start = new DateTime(2021, 3, 1);
            // Start to stop spans four days, so daily calculation yields five points, day 0
            // through day 4.
            var meta = new SimulationMetadata("run1.sr3") { StartDateTime = start, StopDateTime = start.AddDays(4) };
            var uts = UserDefinedTimeSeries.CreateNew("SQ", meta);
            uts.Formula = "t * t";
            uts.CalculationFrequency = CalculationFrequencies.EveryDay;
            uts.ElapsedTimeVariables.Add(ElapsedTimeVariable.CreateNew("t", start));
            // Settings for all three transformations are set whatever the option. The casts fix
            // which settings type sits at indices 1, 2 and 3.
            uts.TransformationOption = option;
            ((NumericalIntegrationSettings)uts.AllTransformationSettings[1]).IntegrationOption = NumericalIntegrationOptions.TrapezoidalRule;
            ((NumericalDifferentiationSettings)uts.AllTransformationSettings[2]).FiniteDifferenceOption = FiniteDifferenceOptions.CentralDifference;
            ((MovingAverageSettings)uts.AllTransformationSettings[3]).MovingAverageWindowPoints = 2;

            // No record is passed. The series name takes only the file name of the vdr path,
            // case.vdr, and not its folder.
            var ts = TimeSeriesData.Create(null, FormulaLanguages.Python, WorkingUnits.SI, uts, "/tmp/case.vdr");
            Assert.Equal(Enumerable.Range(0, 5).Select(d => start.AddDays(d)), ts.TsPoints.Select(p => p.Time));
            Assert.Equal(expected, ts.TsPoints.Select(p => p.Y));
            Assert.Equal("case.vdr_Reservoir_WELLS_User Defined_SQ", ts.SeriesName);
        }

        [Fact]
        public void UserDefinedSeriesGivesNaNForASeriesMissingFromTheStore()
        {
            var start = new DateTime(2021, 3, 1);
            var uts = UserDefinedTimeSeries.CreateNew("SQ", new SimulationMetadata("run1.sr3") { StartDateTime = start, StopDateTime = start.AddDays(4) });
            var q = SrTimeSeriesVariable.CreateNew("q");
            q.OriginType = OriginTypes.WELLS;
            q.OriginName = "INJ1";
            q.PropertyName = "Oil Rate SC";
            uts.SrTsVariables.Add(q);
            // The store is empty, so q, which refers to the INJ1 oil rate, finds no series and is
            // passed on as the text NaN.
            Assert.Equal("NaN", uts.GetRunModeDataTransferVars(new CmostVectorDataStore(), start, WorkingUnits.SI)["q"]);
        }
    }
}
