using ResultsApiCS;
using Xunit;

namespace CForce2.Tests.Results
{
    public class ResultsApiTests
    {
        [Fact]
        public void DestroyedSeriesAndReplacedProjectsAreNotUsedAgain()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string path = Path.Combine(folder, "case.sr3");
                var w = new ResultsFileWriter("GEM", "SI", new DateTime(2025, 1, 1), 1, 1, 1, 10, 10, 10, 1000);
                w.Variable("Foundation_Property", "Gas Rate SC", "m3/day");
                w.AddTime(0);
                w.Set("Foundation_Property", "INJ1", "Gas Rate SC", 100);
                w.Save(path);
                string projectFile = Path.Combine(folder, "case.rwd");
                File.WriteAllText(projectFile, path + Environment.NewLine);

                var project = new Project();
                SWIGTYPE_p_project fresh = project.Handle;
                project.Create("", "");
                SWIGTYPE_p_project created = project.Handle;
                project.Open(projectFile, "", false);
                // A replaced project is released: the library no longer knows its handle.
                Assert.Equal(1u, ResultsAPI.results_get_application_version(project.Handle, path, new Error()));
                Assert.Equal(4, Assert.Throws<ResultsException>(() => ResultsAPI.results_get_application_version(fresh, path, new Error())).Code);
                Assert.Equal(4, Assert.Throws<ResultsException>(() => ResultsAPI.results_get_application_version(created, path, new Error())).Code);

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
