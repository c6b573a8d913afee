/*
 * Writes a small results file with one origin and one variable, then opens it through Project and
 * reads a time series of it. Before Destroy the series gives INJ1 and the single variable; after
 * Destroy, both Origins and Variables throw ResultsException with code 2. The finally block
 * removes the temporary folder whatever fails.
 */
using ResultsApiCS;
using Xunit;

namespace CForce2.Tests.Results
{
    public class ResultsApiTests
    {
        [Fact]
        public void DestroyedSeriesIsNotReadAgain()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string path = Path.Combine(folder, "case.sr3");
                var writer = new ResultsFileWriter("GEM", "SI", new DateTime(2025, 1, 1), 1, 1, 1, 10, 10, 10, 1000);
                writer.Variable("Foundation_Property", "Gas Rate SC", "m3/day");
                writer.AddTime(0);
                writer.Set("Foundation_Property", "INJ1", "Gas Rate SC", 100);
                writer.Save(path);

                var project = new Project();
                TimeSeries ts = project.OpenFile(path).CreateTimeSeries(results_origin_type.Foundation_Property);
                Assert.Equal(new[] { "INJ1" }, ts.Origins);
                Assert.Equal("Gas Rate SC", Assert.Single(ts.Variables).Name);
                ts.Destroy();
                Assert.Equal(2, Assert.Throws<ResultsException>(() => ts.Origins).Code);
                Assert.Equal(2, Assert.Throws<ResultsException>(() => ts.Variables).Code);
                project.Close();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
