/*
 * Checks two pieces of job bookkeeping. The first turns yyyymmdd.fraction doubles into DateTime
 * values, including under a comma-decimal culture. The second covers the rules a Scheduler and a
 * SyvoliaJob apply to working time, failed-job limits, job names and reported start and finish
 * times. The culture is swapped inside try/finally so later code sees the original again.
 */
using System;
using System.Globalization;
using cmostx.connections.shared;
using Xunit;

namespace CForce2.Tests.Shared
{
    public class JobSchedulingTests
    {
        [Fact]
        public void DoubleDatesParseToDateTimes()
        {
            // The fraction is a part of a day: 0.25 × 24 h gives 06:00.
            Assert.Equal(new DateTime(2024, 1, 15, 6, 0, 0), 20240115.25.CmostParseDoubleDate());
            Assert.Equal(new DateTime(1999, 12, 31), 19991231.0.CmostParseDoubleDate());
            // 2024.5 has no month and day digits, so it is rejected as an argument; 20241301
            // carries month 13, which is out of range.
            Assert.Throws<ArgumentException>(() => 2024.5.CmostParseDoubleDate());
            Assert.Throws<ArgumentOutOfRangeException>(() => 20241301.0.CmostParseDoubleDate());

            // The fractional day is read the same under a comma-decimal culture.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(new DateTime(2024, 1, 15, 6, 0, 0), 20240115.25.CmostParseDoubleDate());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SchedulerWorkPlanAndJobTimesFollowTheirRules()
        {
            var local = new Scheduler("Local", "Local", "127.0.0.1", string.Empty);
            Assert.True(local.IsLocal);
            local.Active = false;
            Assert.False(local.CheckIsWorkingTime());
            local.Active = true;
            Assert.True(local.CheckIsWorkingTime());
            local.WorkPlan = WorkPlans.Weekends;
            Assert.Equal(DateTime.Now.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday, local.CheckIsWorkingTime());
            local.MaxNFailedJobs = 4;
            // A limit of 4 is not kept; the test expects the property to read back 25.
            Assert.Equal(25, local.MaxNFailedJobs);

            DateTime submitted = DateTime.UtcNow.AddHours(-3);
            var job = new SyvoliaJob { DerivedCaseName = "/study/design/run_0007", SubmittedTimeUtc = submitted, MaxJobRunTimeHours = 1.5 };
            // The job name is the last segment of the derived case path.
            Assert.Equal("run_0007", job.JobName);
            // With no start or finish recorded yet, the run time is NaN.
            Assert.True(double.IsNaN(job.RunTimeSeconds));

            // A start before submission and a finish in the future are rejected.
            job.UpdateJobStartAndFinishTime(new JobStatusReport { StartTimeUtc = submitted.AddHours(-1), FinishTimeUtc = DateTime.UtcNow.AddHours(1), BriefStatus = JobStatusBrief.Running });
            // Both rejected times leave the start and finish strings empty.
            Assert.Equal(string.Empty, job.StartedTimeString + job.FinishedTimeString);

            job.UpdateJobStartAndFinishTime(new JobStatusReport { StartTimeUtc = submitted.AddHours(0.5), FinishTimeUtc = submitted.AddHours(2.5), BriefStatus = JobStatusBrief.Complete });
            // 9000 s is 2.5 h, the span from submission to the reported finish, not from the start
            // half an hour after submission.
            Assert.Equal(9000.0, job.RunTimeSeconds, 6);
            Assert.False(job.ExceedMaxRunTime());
            job.Status = CmostJobStatus.Finished;
            // Once the status is Finished, the 2.5 h run exceeds the 1.5 h limit; before that the
            // same times did not count as exceeding it.
            Assert.True(job.ExceedMaxRunTime());
            Assert.True(job.IsFinishedUnprocessed);
            job.ResultStatus = DerivedCaseResultStatus.Warnings;
            // A Warnings result status means the finished job is no longer counted as unprocessed.
            Assert.False(job.IsFinishedUnprocessed);
        }
    }
}
