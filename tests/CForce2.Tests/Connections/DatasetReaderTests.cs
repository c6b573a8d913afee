/*
 * Checks that the dataset reader, given dataset text on disk or as lines, follows include files
 * and turns schedule TIME values into points in time using the first DATE and the input time unit.
 * It also checks that the reader collects the points where grid output is requested and turns
 * <cmost> markers into parameters with a default and a range. A reader is built first by
 * CreateFromFile or CreateFromDatLines. GetPvdDatesAndTimes must run before FlagForAllWsrfGridTime
 * and AllDatesOrTimesInWsrfGridTime are read, and the comment-marker handling is checked on its
 * own through DatasetHelper.
 */
using System.ComponentModel;
using System.Globalization;
using cmostx.connections.legacy;
using cmostx.connections.shared;
using Xunit;

namespace CForce2.Tests.Connections
{
    public class DatasetReaderTests
    {
        [Fact]
        public void ReadsDatesTimeUnitIncludesOutputAndCmostParameters()
        {
            // Each run gets its own temporary folder so the relative include path resolves next to
            // case.dat; the finally block deletes it even when an assertion fails.
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // The include holds a <cmost> marker, so PermI can only be found if the include's
                // lines are read into the dataset.
                File.WriteAllLines(Path.Combine(dir, "grid.inc"), new[] { "GRID VARI 3 1 4", "PERMI CON <cmost>this[200]=PermI</cmost>" });
                string dat = Path.Combine(dir, "case.dat");
                File.WriteAllLines(dat, new[] {
                    "RESULTS SIMULATOR GEM",
                    "INUNIT FIELD EXCEPT 1 1",
                    "*INCLUDE 'grid.inc'",
                    "*INCLUDE 'missing.inc'   ** broken: no such file",
                    "POR CON <cmost>this[0.2]=Porosity</cmost>",
                    "DATE 2025 01 01",
                    "WSRF GRID TIME",
                    "TIME 10",
                    "DATE 2025 02 01",
                    "TIME 48",
                    "STOP" });

                var reader = DatasetReader.CreateFromFile(dat, true, false, null);
                // EXCEPT 1 1 makes the input time unit hours, so the stop TIME 48 is two days.
                reader.GetSimulationStartStopDateTime(out DateTime start, out DateTime stop);
                Assert.Equal(new DateTime(2025, 1, 1), start);
                Assert.Equal(new DateTime(2025, 1, 3), stop);
                // The found include is read in; the broken one stays an include to be resolved.
                Assert.Equal(new[] { "missing.inc" }, reader.GetIncludeFileNames());
                // grid.inc is read into the dataset yet is still listed as a file the dataset
                // depends on.
                Assert.Contains("grid.inc", reader.GetCmmDependentFileNames(new BindingList<Parameter>(), out _));

                // Fills the flag and the list read below; they are not set until this call runs.
                reader.GetPvdDatesAndTimes();
                Assert.True(reader.FlagForAllWsrfGridTime);
                Assert.Contains("2025-01-11T00:00:00", reader.AllDatesOrTimesInWsrfGridTime);
                Assert.Contains("2025-02-01T00:00:00", reader.AllDatesOrTimesInWsrfGridTime);

                var pars = reader.GetCmostParameters();
                Assert.Equal(new[] { "PermI", "Porosity" }, pars.Select(p => p.Name).OrderBy(n => n));
                var perm = pars.Single(p => p.Name == "PermI");
                // The default is the number inside this[...]; the expected range is a quarter
                // either side, so 200 gives 150 to 250.
                Assert.Equal("200", perm.DefaultValue);
                Assert.Equal(150, perm.Data.ContinuousDouble.LowerLimit);
                Assert.Equal(250, perm.Data.ContinuousDouble.UpperLimit);

                // WSRF GRID NEVER asks for no grid output, which GetPvdDatesAndTimes rejects with
                // a FormatException naming the SR3 file.
                var never = DatasetReader.CreateFromDatLines(dat, new[] { "DATE 2025 01 01", "WSRF GRID NEVER", "STOP" });
                Assert.Contains("should be written to the SR3 file", Assert.Throws<FormatException>(() => never.GetPvdDatesAndTimes()).Message);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void StarredScheduleKeywordsAreRead()
        {
            // Every keyword carries the leading asterisk; the results must match the unstarred
            // schedule of the first test.
            var reader = DatasetReader.CreateFromDatLines("/study/case.dat", new[] { "*DATE 2025 01 01", "*WSRF GRID TIME", "*TIME 10", "*DATE 2025 02 01", "*STOP" });
            reader.GetPvdDatesAndTimes();
            Assert.True(reader.FlagForAllWsrfGridTime);
            // With no unit exception TIME counts days, so TIME 10 lands ten days after the first
            // DATE, and the next DATE is kept as it stands.
            Assert.Contains("2025-01-11T00:00:00", reader.AllDatesOrTimesInWsrfGridTime);
            Assert.Contains("2025-02-01T00:00:00", reader.AllDatesOrTimesInWsrfGridTime);
        }

        [Fact]
        public void DecimalsAreReadAlikeUnderACommaCulture()
        {
            // The current culture is saved so the finally block can put it back for later tests on
            // this thread.
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, so culture-dependent parsing would misread
            // 10.5, 01.25 and 0.2.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var reader = DatasetReader.CreateFromDatLines("/study/case.dat", new[] { "DATE 2025 01 01", "TIME 10.5", "DATE 2025 02 01.25", "STOP" });
                reader.GetPvdDatesAndTimes();
                // TIME 10.5 adds ten days and twelve hours; a day field of 01.25 adds a quarter
                // day, six hours, to its date.
                Assert.Contains("2025-01-11T12:00:00", reader.AllDatesOrTimesInWsrfGridTime);
                Assert.Contains("2025-02-01T06:00:00", reader.AllDatesOrTimesInWsrfGridTime);

                // The static overload reads parameters straight from lines without building a
                // reader.
                var porosity = Assert.Single(DatasetReader.GetCmostParameters(new[] { "POR CON <cmost>this[0.2]=Porosity</cmost>" }));
                // 0.2 gives 0.15 to 0.25, a quarter either side, only if the default is parsed the
                // same in every culture.
                Assert.Equal((0.15, 0.25), (porosity.Data.ContinuousDouble.LowerLimit, porosity.Data.ContinuousDouble.UpperLimit));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void CommentMarkerLinesAreConvertedAndOtherLinesKept()
        {
            // *COMMENT '//' switches the comment marker, so the following '// note' is rewritten
            // with the dataset's ** marker; the directive itself is commented out with a tag, and
            // the bare COMMENT keyword is left untouched.
            string[] lines = { "COMMENT", "*COMMENT '//'", "// note", "DATE 2025 01 01" };
            var processed = new string[lines.Length];
            // The output array is sized to the input beforehand and filled in place, line for
            // line; the call is expected to return true.
            Assert.True(DatasetHelper.ProcessCommentAndResultCmostKeywords(lines, processed, "case.dat", out _));
            Assert.Equal(new[] { "COMMENT", "**Commented_out_by_CMOST *COMMENT '//'", "** note", "DATE 2025 01 01" }, processed);
        }
    }
}
