/*
 * Exercises how a Parameter validates its data and draws sample strings. The data is either a
 * continuous range, sampled at predefined levels or from a prior distribution, or a list of
 * discrete text, integer or double values. Fixed Random seeds keep the draws repeatable, and
 * statistical checks use tolerances sized to the sample counts. Invalid data shows up both as a
 * validation error message and as an empty sample string.
 */
using System;
using System.Linq;
using cmostx.connections.shared;
using SYVOLIA.CmostPlus.MathPlus;
using Xunit;

namespace CForce2.Tests.Shared
{
    public class ParameterTests
    {
        [Fact]
        public void ContinuousParameterSamplesEachPriorAndReportsABadRange()
        {
            var par = Parameter.CreateNew("PERM");
            par.Source = ParSource.ContinuousDouble;
            ContinuousDoubleData data = par.Data.ContinuousDouble;
            data.MarkAttachedToViewModel();
            data.LowerLimit = 20;
            data.UpperLimit = 10;
            // Limits 20..10 are reversed, so validation yields exactly one error and sampling
            // returns an empty string instead of a value.
            Assert.Equal("Lower limit must be less than upper limit for parameter (PERM)", par.GetValidationResults().Errors.Single().Message);
            Assert.Equal(string.Empty, par.GenerateSample(ContinuousParSampling.ContinuousUniform, DiscreteParSampling.EqualProbable, new Random(1)));

            data.LowerLimit = 0;
            data.UpperLimit = 10;
            var random = new Random(7);
            // Eleven predefined levels, each drawn equally often.
            string[] levels = par.GetSampleStringValuesForLhd(ContinuousParSampling.PredefinedLevels, DiscreteParSampling.EqualProbable, 22, random);
            Assert.All(levels.GroupBy(s => s), g => Assert.Equal(2, g.Count()));
            Assert.Equal(11, levels.Distinct().Count());

            // Each standard prior follows the data range 0..10 and is centred on 5.
            Assert.False(data.PriorDistribution.IsValidDistribution(out string message));
            Assert.Equal("No prior distribution is defined", message);
            // The first standard entry is skipped; each remaining prior is set in turn and sampled
            // 4000 times.
            foreach (ProbabilityDistribution prior in data.StandardDistributions.Skip(1))
            {
                if (prior is CustomDistributionContinuous custom)
                {
                    // A custom prior needs points: this triangle rising from 0 to a peak at 5 and
                    // back to 0 at 10 is symmetric, so its mean and median are both 5.
                    custom.XValues = new double[] { 0, 5, 10 };
                    custom.PdfValues = new double[] { 0, 1, 0 };
                }
                data.PriorDistribution = prior;
                double[] samples = data.GenerateSamples(ContinuousParSampling.ContinuousPriorDistribution, 4000, random);
                Assert.True(Math.Abs(samples.Average() - 5) < 0.15, prior + " mean " + samples.Average());
                // The lognormal's median lies below its mean: mean / sqrt(1 + (sd / mean)^2).
                Assert.Equal(prior is LognormalDistribution ? 5 / Math.Sqrt(1 + 1 / 9.0) : 5.0, prior.GetXValueForCumP(0.5), 6);
            }

            // Index 4 of the standard list is the normal prior.
            data.PriorDistribution = data.StandardDistributions[4];
            Assert.Equal("Normal", data.PriorDistribution.ToString());
            // Its sd is the range over six, 10/6, so the density at the mean 5 is 1 /
            // (sd·sqrt(2π)) ≈ 0.2394.
            Assert.Equal(1 / (10 / 6.0 * Math.Sqrt(2 * Math.PI)), par.CalculatePriorPdf(5), 6);
            ((NormalDistribution)data.PriorDistribution).StandardDeviation = -1;
            Assert.Equal("Mean must be defined and standard deviation must be positive for parameter (PERM)", par.GetValidationResults().Errors.Single().Message);
            Assert.Equal(string.Empty, par.GenerateSample(ContinuousParSampling.ContinuousPriorDistribution, DiscreteParSampling.EqualProbable, random));
        }

        [Fact]
        public void DiscreteParametersFollowTheSamplingRules()
        {
            var par = Parameter.CreateNew("FACIES");
            par.Source = ParSource.DiscreteText;
            // Each text's numerical value and prior probability are set to the same number, so
            // sand has prior 0.
            foreach (var (text, prior) in new[] { ("sand", 0.0), ("shale", 1.0), ("silt", 3.0) })
                par.Data.DiscreteTexts.Add(new DiscreteText { TextValue = text, NumericalValue = prior, PriorProbability = prior });
            var random = new Random(3);

            // Nine equal-probable draws over three texts give three of each.
            string[] equal = par.GetSampleStringValuesForLhd(ContinuousParSampling.PredefinedLevels, DiscreteParSampling.EqualProbable, 9, random);
            Assert.All(equal.GroupBy(s => s), g => Assert.Equal(3, g.Count()));
            // Honouring priors 0, 1 and 3 (total 4), sand is never drawn and silt's expected share
            // is 3/4 of 400 = 300, checked within ±40. Text samples come back wrapped in double
            // quotes.
            string[] honour = par.GetSampleStringValuesForLhd(ContinuousParSampling.PredefinedLevels, DiscreteParSampling.HonorPriorDistribution, 400, random);
            Assert.DoesNotContain("\"sand\"", honour);
            Assert.InRange(honour.Count(s => s == "\"silt\""), 260, 340);

            var ints = Parameter.CreateNew("NLAYERS");
            ints.Source = ParSource.DiscreteInteger;
            ints.Data.DiscreteIntegers.Add(new DiscreteInteger { IntegerValue = 4 });
            ints.Data.DiscreteIntegers.Add(new DiscreteInteger { IntegerValue = 8 });
            Assert.Contains(ints.GenerateSample(ContinuousParSampling.PredefinedLevels, DiscreteParSampling.EqualProbable, random), new[] { "4", "8" });
            // No prior probabilities are set on the integers, so honouring priors is invalid and
            // sampling that way returns an empty string.
            Assert.False(ints.Data.DiscreteIntegers.CmostIsValidDiscreteDistribution(DiscreteParSampling.HonorPriorDistribution, out string message));
            Assert.Equal("Prior probability should not be NaN", message);
            Assert.Equal(string.Empty, ints.GenerateSample(ContinuousParSampling.PredefinedLevels, DiscreteParSampling.HonorPriorDistribution, random));

            var reals = Parameter.CreateNew("PORO");
            reals.Source = ParSource.DiscreteDouble;
            reals.Data.DiscreteDoubles.Add(new DiscreteDouble { DoubleValue = 0.1 });
            reals.Data.DiscreteDoubles.Add(new DiscreteDouble { DoubleValue = 0.1 });
            // Two equal values of 0.1 make the discrete list invalid.
            Assert.Equal("Discrete values are not unique for parameter (PORO)", reals.GetValidationResults().Errors.Single().Message);
            // The type converter turns ParSource values into their display text.
            Assert.Equal(new[] { "Text Box", "Design Table" }, new[] { ParSource.Textbox, ParSource.DesignTable }.Select(s => System.ComponentModel.TypeDescriptor.GetConverter(s).ConvertToString(s)));
        }
    }
}
