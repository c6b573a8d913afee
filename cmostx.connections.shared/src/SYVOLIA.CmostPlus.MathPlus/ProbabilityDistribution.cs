/*
 * Priors of a continuous parameter, each keeping its parameters in fields that start as NaN or as
 * empty arrays, so a new parameterless instance is invalid until set. GetXValueForCumP,
 * GetPdfValue and SuggestDataRangeSettings check the subclass's IsValidDistribution first and
 * return NaN instead of calling the protected inverseCdf, pdf or suggestDataRange, so those
 * overrides can assume valid parameters when reached that way. Property setters go through
 * setValue, which notifies only on an actual change. SuggestDataRangeSettings reads a range out of
 * the parameters, and FollowDataRangeSettings writes parameters from a range. The XmlInclude list
 * lets XmlSerializer handle each subclass through the base type.
 */
using MathNet.Numerics.Distributions;
using SYVOLIA.CmostPlus.Basics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SYVOLIA.CmostPlus.MathPlus
{
    /// <summary>
    /// A prior distribution of a continuous parameter. ToString gives the kind's name, which
    /// editors show and which matches a loaded prior to its standard instance.
    /// </summary>
    [XmlInclude(typeof(NullDistribution))]
    [XmlInclude(typeof(DeterministicDistribution))]
    [XmlInclude(typeof(UniformDistribution))]
    [XmlInclude(typeof(TriangleDistribution))]
    [XmlInclude(typeof(NormalDistribution))]
    [XmlInclude(typeof(LognormalDistribution))]
    [XmlInclude(typeof(CustomDistributionContinuous))]
    public abstract class ProbabilityDistribution : CmostRootObject
    {
        public bool IsValidDistribution()
        {
            // Discards the message; the guards below only need the yes or no answer.
            return IsValidDistribution(out _);
        }

        public abstract bool IsValidDistribution(out string validationMessage);

        /// <summary>
        /// Inverse of the cumulative distribution; NaN while the distribution is invalid.
        /// </summary>
        public double GetXValueForCumP(double p)
        {
            // p is a cumulative probability in 0..1. Example: a UniformDistribution with limits 2
            // and 1 fails validation, so any p gives NaN and MathNet is never called with those
            // parameters.
            return IsValidDistribution() ? inverseCdf(p) : double.NaN;
        }

        /// <summary>
        /// NaN while the distribution is invalid.
        /// </summary>
        public double GetPdfValue(double x)
        {
            return IsValidDistribution() ? pdf(x) : double.NaN;
        }

        /// <summary>
        /// Inverse-transform sampling of one uniform draw.
        /// </summary>
        public double GenerateSample(Random random)
        {
            // NextDouble gives a value in [0, 1), which the inverse CDF maps to a draw distributed
            // as this prior; an invalid prior gives NaN for every sample.
            return GetXValueForCumP(random.NextDouble());
        }

        /// <summary>
        /// The data range the distribution covers; NaN for a limit it does not suggest, and for
        /// both while the distribution is invalid.
        /// </summary>
        public void SuggestDataRangeSettings(out double lower, out double upper)
        {
            // Both out values must be assigned on every path, and NaN is also the answer that
            // stays when the prior is invalid.
            lower = upper = double.NaN;
            if (IsValidDistribution()) suggestDataRange(out lower, out upper);
        }

        protected abstract void suggestDataRange(out double lower, out double upper);

        /// <summary>
        /// Moves the distribution's parameters to fit the given data range.
        /// </summary>
        public abstract void FollowDataRangeSettings(double lower, double upper);

        protected abstract double inverseCdf(double p);

        protected abstract double pdf(double x);

        /// <summary>
        /// EqualityComparer&lt;double&gt;.Default treats NaN as equal to NaN, so writing NaN over
        /// NaN raises no notification. CallerMemberName fills name with the calling property's
        /// name, such as "Mean", which is what notifyPropertyChanged receives.
        /// </summary>
        protected void setValue<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            notifyPropertyChanged(name);
        }
    }

    /// <summary>
    /// No prior chosen; never valid.
    /// </summary>
    public class NullDistribution : ProbabilityDistribution
    {
        public override bool IsValidDistribution(out string validationMessage)
        {
            // Every query through the guarded base methods stops here, so the overrides below are
            // not reached through them.
            validationMessage = "No prior distribution is defined";
            return false;
        }

        protected override double inverseCdf(double p) => double.NaN;
        protected override double pdf(double x) => double.NaN;

        protected override void suggestDataRange(out double lower, out double upper)
        {
            lower = upper = double.NaN;
        }

        public override void FollowDataRangeSettings(double lower, double upper)
        {
        }

        public override string ToString() => "Null";
    }

    public class DeterministicDistribution : ProbabilityDistribution
    {
        private double fixedValue = double.NaN;

        public double FixedValue { get => fixedValue; set => setValue(ref fixedValue, value); }

        public override bool IsValidDistribution(out string validationMessage)
        {
            // Any non-NaN value passes, infinities included.
            validationMessage = double.IsNaN(fixedValue) ? "Fixed value can not be NaN" : string.Empty;
            return !double.IsNaN(fixedValue);
        }

        protected override double inverseCdf(double p) => fixedValue;
        /// <summary>
        /// A point mass shown as density 1 at exactly the fixed value, compared with ==, and 0
        /// elsewhere.
        /// </summary>
        protected override double pdf(double x) => x == fixedValue ? 1 : 0;

        /// <summary>
        /// A single value suggests no range.
        /// </summary>
        protected override void suggestDataRange(out double lower, out double upper)
        {
            lower = upper = double.NaN;
        }

        public override void FollowDataRangeSettings(double lower, double upper)
        {
            // Midpoint, e.g. a range of 10 to 20 gives 15.
            FixedValue = 0.5 * (lower + upper);
        }

        public override string ToString() => "Deterministic";
    }

    public class UniformDistribution : ProbabilityDistribution
    {
        /// <summary>
        /// Comparisons with NaN are false, so the prior stays invalid until both limits are set.
        /// </summary>
        private double lowerLimit = double.NaN;
        private double upperLimit = double.NaN;

        public UniformDistribution()
        {
        }

        /// <summary>
        /// Writes the fields directly, so no change notification is raised here.
        /// </summary>
        public UniformDistribution(double lower, double upper)
        {
            lowerLimit = lower;
            upperLimit = upper;
        }

        public double LowerLimit { get => lowerLimit; set => setValue(ref lowerLimit, value); }
        public double UpperLimit { get => upperLimit; set => setValue(ref upperLimit, value); }

        public override bool IsValidDistribution(out string validationMessage)
        {
            // Equal limits fail too, e.g. 5 and 5.
            validationMessage = lowerLimit < upperLimit ? string.Empty : "Lower limit must be less than upper limit";
            return lowerLimit < upperLimit;
        }

        protected override double inverseCdf(double p) => ContinuousUniform.InvCDF(lowerLimit, upperLimit, p);
        protected override double pdf(double x) => ContinuousUniform.PDF(lowerLimit, upperLimit, x);

        protected override void suggestDataRange(out double lower, out double upper)
        {
            lower = lowerLimit;
            upper = upperLimit;
        }

        public override void FollowDataRangeSettings(double lower, double upper)
        {
            LowerLimit = lower;
            UpperLimit = upper;
        }

        public override string ToString() => "Uniform";
    }

    public class TriangleDistribution : ProbabilityDistribution
    {
        private double minimum = double.NaN;
        private double mostLikely = double.NaN;
        private double maximum = double.NaN;

        public double Minimum { get => minimum; set => setValue(ref minimum, value); }
        public double MostLikely { get => mostLikely; set => setValue(ref mostLikely, value); }
        public double Maximum { get => maximum; set => setValue(ref maximum, value); }

        public override bool IsValidDistribution(out string validationMessage)
        {
            // The mode may sit on either end, e.g. 0, 0, 1 is valid, but the ends must differ, so
            // 1, 1, 1 is not; any NaN fails every comparison.
            bool valid = minimum <= mostLikely && mostLikely <= maximum && minimum < maximum;
            validationMessage = valid ? string.Empty : "Minimum < Maximum and Minimum <= Most Likely <= Maximum are required";
            return valid;
        }

        /// <summary>
        /// MathNet's Triangular takes lower, upper and then mode, hence maximum comes before
        /// mostLikely.
        /// </summary>
        protected override double inverseCdf(double p) => Triangular.InvCDF(minimum, maximum, mostLikely, p);
        protected override double pdf(double x) => Triangular.PDF(minimum, maximum, mostLikely, x);

        protected override void suggestDataRange(out double lower, out double upper)
        {
            lower = minimum;
            upper = maximum;
        }

        public override void FollowDataRangeSettings(double lower, double upper)
        {
            Minimum = lower;
            // Symmetric triangle: a range of 0 to 10 gives 0, 5 and 10.
            MostLikely = 0.5 * (lower + upper);
            Maximum = upper;
        }

        public override string ToString() => "Triangle";
    }

    /// <summary>
    /// The data range is taken as mean ± 3 standard deviations.
    /// </summary>
    public class NormalDistribution : ProbabilityDistribution
    {
        private double mean = double.NaN;
        private double standardDeviation = double.NaN;

        public double Mean { get => mean; set => setValue(ref mean, value); }
        public double StandardDeviation { get => standardDeviation; set => setValue(ref standardDeviation, value); }

        public override bool IsValidDistribution(out string validationMessage)
        {
            // standardDeviation > 0 is false for NaN, so both fields must be set.
            bool valid = !double.IsNaN(mean) && standardDeviation > 0;
            validationMessage = valid ? string.Empty : "Mean must be defined and standard deviation must be positive";
            return valid;
        }

        protected override double inverseCdf(double p) => Normal.InvCDF(mean, standardDeviation, p);
        protected override double pdf(double x) => Normal.PDF(mean, standardDeviation, x);

        protected override void suggestDataRange(out double lower, out double upper)
        {
            // Example: mean 10 and standard deviation 2 give 4 to 16.
            lower = mean - 3 * standardDeviation;
            upper = mean + 3 * standardDeviation;
        }

        public override void FollowDataRangeSettings(double lower, double upper)
        {
            // The inverse of suggestDataRange: 4 to 16 gives mean 10 and standard deviation 2, so
            // the range comes back unchanged.
            Mean = 0.5 * (lower + upper);
            StandardDeviation = (upper - lower) / 6;
        }

        public override string ToString() => "Normal";
    }

    /// <summary>
    /// Mean and standard deviation are those of the variable itself, not of its logarithm.
    /// </summary>
    public class LognormalDistribution : ProbabilityDistribution
    {
        private double mean = double.NaN;
        private double standardDeviation = double.NaN;

        public double Mean { get => mean; set => setValue(ref mean, value); }
        public double StandardDeviation { get => standardDeviation; set => setValue(ref standardDeviation, value); }

        /// <summary>
        /// Converts the variable's own mean m and standard deviation s to the parameters of its
        /// logarithm: σ² = ln(1 + s²/m²) and μ = ln m − σ²/2. Example: m = 1 and s = 1 give σ² = ln
        /// 2 ≈ 0.693, σ ≈ 0.833 and μ ≈ −0.347.
        /// </summary>
        private double sigma => Math.Sqrt(Math.Log(1 + standardDeviation * standardDeviation / (mean * mean)));
        private double mu => Math.Log(mean) - 0.5 * sigma * sigma;

        public override bool IsValidDistribution(out string validationMessage)
        {
            // A positive mean is also needed for the logarithm in mu.
            bool valid = mean > 0 && standardDeviation > 0;
            validationMessage = valid ? string.Empty : "Mean and standard deviation must be positive";
            return valid;
        }

        protected override double inverseCdf(double p) => LogNormal.InvCDF(mu, sigma, p);
        protected override double pdf(double x) => LogNormal.PDF(mu, sigma, x);

        /// <summary>
        /// The same cumulative probabilities as mean ± 3 standard deviations of a normal.
        /// </summary>
        protected override void suggestDataRange(out double lower, out double upper)
        {
            // Goes through the guarded public method, which checks validity again; the two
            // quantiles are not symmetric about the mean and both stay above 0.
            lower = GetXValueForCumP(0.00135);
            upper = GetXValueForCumP(0.99865);
        }

        public override void FollowDataRangeSettings(double lower, double upper)
        {
            // Same arithmetic as the normal: 4 to 16 gives mean 10 and standard deviation 2, but
            // the range suggested afterwards comes from lognormal quantiles and is not 4 to 16; a
            // range of −10 to 5 gives mean −2.5, which makes the prior invalid.
            Mean = 0.5 * (lower + upper);
            StandardDeviation = (upper - lower) / 6;
        }

        public override string ToString() => "Lognormal";
    }

    /// <summary>
    /// A user-drawn density: PdfValues at XValues, linear in between, scaled to unit area.
    /// </summary>
    public class CustomDistributionContinuous : ProbabilityDistribution
    {
        /// <summary>
        /// Empty arrays fail the two-point check, so a new curve is invalid.
        /// </summary>
        private double[] xValues = new double[0];
        private double[] pdfValues = new double[0];

        /// <summary>
        /// setValue compares array references here, so editing an array's items in place raises no
        /// notification; assigning a new array does.
        /// </summary>
        public double[] XValues { get => xValues; set => setValue(ref xValues, value); }
        public double[] PdfValues { get => pdfValues; set => setValue(ref pdfValues, value); }

        public override bool IsValidDistribution(out string validationMessage)
        {
            validationMessage = string.Empty;
            // The checks run in order so each later one can index safely: matching lengths first,
            // then strictly increasing X, then densities; !(y >= 0) also rejects NaN, and an
            // all-zero curve fails on its area.
            if (xValues.Length < 2 || xValues.Length != pdfValues.Length)
                validationMessage = "At least two points, each with an X and a density value, are required";
            else if (xValues.Zip(xValues.Skip(1), (a, b) => a < b).Any(increasing => !increasing))
                validationMessage = "X values must increase";
            else if (pdfValues.Any(y => !(y >= 0)) || cumulativeAreas()[^1] <= 0)
                validationMessage = "Density values must not be negative and must enclose an area";
            return validationMessage.Length == 0;
        }

        /// <summary>
        /// Area under the curve up to each point; the first is 0.
        /// </summary>
        private double[] cumulativeAreas()
        {
            // Trapezoid rule. Example: X 0, 1, 2 with densities 0, 2, 0 give areas 0, 1, 2.
            var areas = new double[xValues.Length];
            for (int i = 1; i < xValues.Length; i++)
                areas[i] = areas[i - 1] + 0.5 * (pdfValues[i] + pdfValues[i - 1]) * (xValues[i] - xValues[i - 1]);
            return areas;
        }

        /// <summary>
        /// Interpolates the cumulative areas linearly between the points.
        /// </summary>
        protected override double inverseCdf(double p)
        {
            double[] areas = cumulativeAreas();
            // Scaling p by the total area lets the densities be unnormalized. Example with areas
            // 0, 1, 2: p = 0.25 gives target 0.5; the loop stops at i = 1 since areas[1] = 1 is
            // not below it, share is 0.5, and the result is X 0.5.
            double target = p * areas[^1];
            int i = 1;
            while (i < areas.Length - 1 && areas[i] < target) i++;
            // A segment of zero area would divide by zero; share 0 returns its left X instead.
            double share = areas[i] > areas[i - 1] ? (target - areas[i - 1]) / (areas[i] - areas[i - 1]) : 0;
            return xValues[i - 1] + share * (xValues[i] - xValues[i - 1]);
        }

        protected override double pdf(double x)
        {
            // Outside the drawn X range the density is 0; inside it, the loop below ends because x
            // is at most the last X.
            if (x < xValues[0] || x > xValues[^1]) return 0;
            int i = 1;
            while (xValues[i] < x) i++;
            // Linear interpolation of the density, divided by the total area so the curve
            // integrates to 1. Example with X 0, 1, 2, densities 0, 2, 0 and area 2: x = 0.5 gives
            // share 0.5, density 1 and a result of 0.5.
            double share = (x - xValues[i - 1]) / (xValues[i] - xValues[i - 1]);
            return (pdfValues[i - 1] + share * (pdfValues[i] - pdfValues[i - 1])) / cumulativeAreas()[^1];
        }

        public IEnumerable<XYDataPoint> GetPdfCurveXYDataPoints()
        {
            // Evaluates only at the stored points, through the guarded GetPdfValue, so each Y is
            // NaN while invalid; Select is deferred, so the values are computed when enumerated.
            return xValues.Select(x => new XYDataPoint(x, GetPdfValue(x)));
        }

        public double[] GenerateSamples(Random random, int nSamples)
        {
            // Each sample is an independent draw through GenerateSample; a negative nSamples makes
            // Enumerable.Range throw ArgumentOutOfRangeException.
            return Enumerable.Range(0, nSamples).Select(_ => GenerateSample(random)).ToArray();
        }

        protected override void suggestDataRange(out double lower, out double upper)
        {
            lower = xValues[0];
            upper = xValues[^1];
        }

        /// <summary>
        /// A drawn curve keeps its points.
        /// </summary>
        public override void FollowDataRangeSettings(double lower, double upper)
        {
        }

        public override string ToString() => "Custom";
    }
}
