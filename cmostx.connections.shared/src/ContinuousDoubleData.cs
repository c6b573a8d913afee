/*
 * Holds the settings of a continuous real-valued parameter: a lower and upper data-range limit, a
 * count of discrete levels, and a prior distribution taken from a fixed set of standard
 * distribution instances that CreateNew builds. Samples come from one of three
 * ContinuousParSampling modes: evenly spaced levels, the data range, or the prior. Invalid
 * settings produce NaN. While synchronization is on and MarkAttachedToViewModel has been called,
 * changing a limit pushes the range into the distributions. Changing the prior, or one of its
 * properties, pulls suggested limits back from it. Setters raise a change notification only when
 * the stored value changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.MathPlus;

namespace cmostx.connections.shared
{
    public class ContinuousDoubleData : CmostObjectCollection 
    {
        /// <summary>
        /// Set only by MarkAttachedToViewModel and never cleared. Until it is set, both
        /// synchronization helpers return at once, so limits and prior change independently.
        /// </summary>
        private bool attachedToViewModel;

        /// <summary>
        /// Both limits start as NaN, so a fresh instance fails IsValidDataRange and every
        /// range-based sampling path returns NaN until both limits are set.
        /// </summary>
        private double lowerLimit = double.NaN;
        private double upperLimit = double.NaN;
        /// <summary>
        /// The NDiscreteLevels setter keeps this at 3 or more, so the step in
        /// GetDiscretizedDoubleValues never divides by zero.
        /// </summary>
        private int nDiscreteLevels = 11;
        private ProbabilityDistribution priorDistribution = new NullDistribution();

        private bool synchronizePriorDistributionAndDataRangeSettings = true;

        [Browsable(false)]
        public List<ProbabilityDistribution> StandardDistributions { get; } = new List<ProbabilityDistribution>();

        /// <summary>
        /// Private, so instances come from CreateNew, which fills the standard list and attaches
        /// the prior's change handler.
        /// </summary>
        private ContinuousDoubleData()
        {
        }

        public static ContinuousDoubleData CreateNew()
        {
            var newInstance = new ContinuousDoubleData();
            newInstance.StandardDistributions.Add(new NullDistribution());
            newInstance.StandardDistributions.Add(new DeterministicDistribution());
            newInstance.StandardDistributions.Add(new UniformDistribution());
            newInstance.StandardDistributions.Add(new TriangleDistribution());
            newInstance.StandardDistributions.Add(new NormalDistribution());
            newInstance.StandardDistributions.Add(new LognormalDistribution());
            newInstance.StandardDistributions.Add(new CustomDistributionContinuous());
            
            // The first entry is a NullDistribution, so a new parameter starts with no prior. The
            // handler is removed before it is added so it is attached only once.
            newInstance.priorDistribution = newInstance.StandardDistributions[0];
            newInstance.priorDistribution.PropertyChanged -= newInstance.priorDistribution_PropertyChanged;
            newInstance.priorDistribution.PropertyChanged += newInstance.priorDistribution_PropertyChanged;
            return newInstance;
        }

        [Category("Data Range Settings")]
        [DisplayName("Lower Limit")]
        [RefreshProperties(RefreshProperties.All)]
        public double LowerLimit
        {
            get { return lowerLimit; }
            set
            {
                // A repeated value returns early, so re-entering the same limit neither pushes it
                // into the distributions nor notifies. The new limit is stored before the
                // distributions follow it.
                if (value == lowerLimit) return;
                lowerLimit = value;
                letDistributionFollowDataRangeSettings();
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        [Category("Data Range Settings")]
        [DisplayName("Upper Limit")]
        [RefreshProperties(RefreshProperties.All)]
        public double UpperLimit
        {
            get { return upperLimit; }
            set
            {
                if (value == upperLimit) return;
                upperLimit = value;
                letDistributionFollowDataRangeSettings();
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        [Browsable(false)]
        public double Range=> upperLimit - lowerLimit;
        [Browsable(false)]
        public double Median => 0.5 * (lowerLimit + upperLimit);

        [Category("Discrete Sampling Settings")]
        [DisplayName("Number of Discrete Levels")]
        [Description(
            "Number of equally spaced discrete samples that will be created by discrete sampling methods")]
        public int NDiscreteLevels
        {
            get { return nDiscreteLevels; }
            set
            {
                // Repeats and values below 3 are ignored silently, so setting 2 keeps the old
                // count.
                if (value == nDiscreteLevels || value < 3) return;
                nDiscreteLevels = value;
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        [Category("Prior Distribution Settings")]
        [DisplayName("Prior Distribution Function")]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(ProbabilityDistributionConverter))]
        public ProbabilityDistribution PriorDistribution
        {
            get { return priorDistribution; }
            set
            {
                // Null and the current instance are ignored. The new prior may move the limits
                // before the notification is raised. Unsubscribing before subscribing means that
                // choosing the same instance again does not attach the handler twice.
                if (value == null || value == priorDistribution) return;
                priorDistribution = value;
                adjustDataRangeSettingsAccordingToDistribution();
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                priorDistribution.PropertyChanged -= priorDistribution_PropertyChanged;
                priorDistribution.PropertyChanged += priorDistribution_PropertyChanged;

            }
        }

        [Category("Prior Distribution Settings")]
        [DisplayName("Sync Distribution and Data Range")]
        [RefreshProperties(RefreshProperties.All)]
        public bool SynchronizePriorDistributionAndDataRangeSettings
        {
            get => synchronizePriorDistributionAndDataRangeSettings;
            set
            {
                if (value == synchronizePriorDistributionAndDataRangeSettings) return;
                synchronizePriorDistributionAndDataRangeSettings = value;
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        public override List<CmostRootObject> GetAllCmostObjects()
        {
            // The prior comes first, followed by all standard instances, so a prior that is one of
            // those instances appears twice.
            var result = new List<CmostRootObject>() { priorDistribution };
            foreach (var probabilityDistribution in StandardDistributions)
            {
                result.Add(probabilityDistribution);
            }
            return result;
        }

        public void MarkAttachedToViewModel()
        {
            attachedToViewModel = true;
        }

        public bool IsValidContinuousData()
        {
            return IsValidContinuousData(out _);
        }

        public bool IsValidDataRange()
        {
            return IsValidDataRange(out _);
        }

        public bool IsValidContinuousData(out string validationMessage,bool ignoreNullPrior=false)
        {

            // Short-circuits: when the range fails, the distribution is not checked and the
            // message stays the range message. With ignoreNullPrior set, a NullDistribution prior
            // passes without its own check.
            return IsValidDataRange(out validationMessage) && 
                   ( (ignoreNullPrior && priorDistribution is NullDistribution) ||  (priorDistribution.IsValidDistribution(out validationMessage)));
        }

        public bool IsValidDataRange(out string validationMessage)
        {
            // The checks stop at the first failure, so only one message is reported. Equal limits
            // fail the last check.
            validationMessage = string.Empty;
            if (double.IsNaN(lowerLimit))
            {
                validationMessage = "Lower limit can not be NaN";
                return false;
            }

            if (double.IsNaN(upperLimit))
            {
                validationMessage = "Upper limit can not be NaN";
                return false;
            }

            if (lowerLimit >= upperLimit)
            {
                validationMessage = "Lower limit must be less than upper limit";
                return false;
            }

            return true;
        }

        public XYDataSeries GetPdfDataSeries()
        {
            var xyDataSeries = new XYDataSeries("Parameter Value", "Prior Probability Density", "Prior PDF");
            // The plot spans the range plus 5% on each side. It is widened further to the prior's
            // 0.02% and 99.98% quantiles when those lie outside. For limits 0 and 10, the base
            // span is -0.5 to 10.5.
            double minX = lowerLimit - 0.05 * Math.Abs(upperLimit - lowerLimit);
            double maxX = upperLimit + 0.05 * Math.Abs(upperLimit - lowerLimit);

            if (!(priorDistribution is NullDistribution))
            {
                var lowTail = priorDistribution.GetXValueForCumP(0.0002);
                var hiTail = priorDistribution.GetXValueForCumP(0.9998);
                if (lowTail < minX)
                {
                    minX = lowTail;
                }
                if (hiTail > maxX)
                {
                    maxX = hiTail;
                }
            }

            // A deterministic prior is drawn as a spike of height 1 at FixedValue, with
            // zero-valued neighbours placed 0.0001 of the plotted width on each side.
            if (priorDistribution is DeterministicDistribution deterministicDistribution)
            {
                xyDataSeries.DataPoints.Add(new XYDataPoint(minX, 0));
                xyDataSeries.DataPoints.Add(new XYDataPoint(deterministicDistribution.FixedValue - 0.0001 * (maxX - minX), 0));
                xyDataSeries.DataPoints.Add(new XYDataPoint(deterministicDistribution.FixedValue, 1));
                xyDataSeries.DataPoints.Add(new XYDataPoint(deterministicDistribution.FixedValue + 0.0001 * (maxX - minX), 0));
                xyDataSeries.DataPoints.Add(new XYDataPoint(maxX, 0));

            }
            else if (priorDistribution is CustomDistributionContinuous customDistribution)
            {
                // A custom distribution supplies its own curve points, so the span computed above
                // is not used for it.
                xyDataSeries.DataPoints.AddRange(customDistribution.GetPdfCurveXYDataPoints());
            }
            else
            {
                // Other distributions are evaluated at 501 evenly spaced x-values, both ends
                // included. For a span of -0.5 to 10.5, dx is 0.022.
                double dx = (maxX - minX) / 500;
                const int n = 500;
                for (var i = 0; i <= n; i++)
                {
                    var x = minX + i * dx;
                    var point = new XYDataPoint(x, priorDistribution.GetPdfValue(x));
                    xyDataSeries.DataPoints.Add(point);
                }
            }
            
            return xyDataSeries;
        }

       
        public void SetPriorDistributionInstanceAfterDeserialization()
        {
            // Swaps the restored prior for the standard instance whose ToString text matches, so
            // the prior again shares an object with the list. The loop has no break, so the last
            // match wins, and nothing changes when none matches. Limits are not adjusted and no
            // notification is raised.
            var savedInstanceString = priorDistribution.ToString();
            foreach (var standardDistribution in StandardDistributions)
            {
                var standardDistributionString = standardDistribution.ToString();
                if (savedInstanceString == standardDistributionString)
                {
                    priorDistribution = standardDistribution;
                    priorDistribution.PropertyChanged -= priorDistribution_PropertyChanged;
                    priorDistribution.PropertyChanged += priorDistribution_PropertyChanged;
                }
            }
        }

        public double GenerateSample(ContinuousParSampling option, Random random)
        {
            // Each mode returns NaN when its inputs are invalid. The prior mode checks only the
            // distribution, not the data range.
            switch (option)
            {
                case ContinuousParSampling.PredefinedLevels:
                    return IsValidDataRange() ? ParameterUtilities.CmostGenerateSampleUniform(GetDiscretizedDoubleValues(), random) : double.NaN;
                case ContinuousParSampling.ContinuousUniform:
                    return IsValidDataRange() ? new UniformDistribution(lowerLimit, upperLimit).GenerateSample(random) : double.NaN;
                case ContinuousParSampling.ContinuousPriorDistribution:
                    return priorDistribution.IsValidDistribution() ? priorDistribution.GenerateSample(random) : double.NaN;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// With limits 0 and 10 and 11 levels, the step is 1, giving 0, 1, ..., 10. An invalid
        /// range gives an empty list.
        /// </summary>
        public List<double> GetDiscretizedDoubleValues()
        {
            var result = new List<double>();
            if (IsValidDataRange())
            {
                var step = (upperLimit - lowerLimit) / (nDiscreteLevels - 1);

                result.Add(lowerLimit);
                for (var i = 1; i < nDiscreteLevels; i++)
                {
                    result.Add(lowerLimit + i * step);
                }
            }

            return result;
        }

        public double[] GenerateSamples(ContinuousParSampling option, int nSamples, Random random)
        {
            // Pre-filled with NaN and returned whenever the chosen mode's inputs are invalid, so
            // callers still get nSamples entries.
            var result = new double[nSamples];

            for (var i = 0; i < nSamples; i++)
            {
                result[i] = double.NaN;
            }

            switch (option)
            {
                case ContinuousParSampling.PredefinedLevels:
                    return IsValidDataRange() ? BasicMath.DrawSamplesEqualProbable(GetDiscretizedDoubleValues().ToArray(), nSamples, random) : result;
                case ContinuousParSampling.ContinuousUniform:
                    if (IsValidDataRange())
                    {
                        // This mode spreads points evenly from the lower to the upper limit
                        // instead of drawing at random; for nSamples = 1 the step is 0 and the
                        // single value is the lower limit.
                        var spacing = nSamples > 1 ? (upperLimit - lowerLimit) / (nSamples - 1) : 0;
                        var samples = new double[nSamples];
                        for (var i = 0; i < nSamples; i++)
                        {
                            samples[i] = lowerLimit + i * spacing;
                        }

                        return samples;
                    }
                    else
                    {
                        return result;
                    }
                case ContinuousParSampling.ContinuousPriorDistribution:
                    if (priorDistribution.IsValidDistribution())
                    {
                        var samples = new double[nSamples];

                        for (int i = 0; i < nSamples; i++)
                        {
                            // Each draw goes through GenerateSample, which re-checks the
                            // distribution before sampling.
                            samples[i] = GenerateSample(option, random);
                        }

                        return samples;
                    }
                    else
                    {
                        return result;
                    }
                default:
                    return result;
            }
        }


        public string Perturbate(Random random, string oldValueString, double step = 0.05)
        {
            // Text that does not parse comes back unchanged. Otherwise a coin flip moves the value
            // down or up by step times Range, clamped to the limits. With limits 0 and 10, an old
            // value of 9.8 and a step of 0.05, an upward move gives 10 rather than 10.3.
            if (double.TryParse(oldValueString, out var oldValue))
            {
                var stepSize = step * Range;
                double newValue;
                if (random.NextDouble() < 0.5)
                {
                    newValue = Math.Max(oldValue - stepSize, lowerLimit);
                }
                else
                {
                    newValue = Math.Min(oldValue + stepSize, upperLimit);
                }

                return newValue.CmostToG8();
            }
            else
                return oldValueString;
        }

        public bool IsValidSample(string sampleString)
        {
            // When the range itself is invalid, any string is accepted.
            return !IsValidDataRange() || sampleString.CmostIsValidDoubleValue(lowerLimit, upperLimit);
        }

        private void priorDistribution_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs whenever the prior raises PropertyChanged: the limits may be re-derived from
            // it, and then a change of PriorDistribution is reported.
            adjustDataRangeSettingsAccordingToDistribution();
            notifyPropertyChanged(() => PriorDistribution);
        }

        private void adjustDataRangeSettingsAccordingToDistribution()
        {
            // Writes the fields rather than going through the setters, so
            // letDistributionFollowDataRangeSettings is not triggered in turn and no limit
            // notifications are raised. A NaN suggestion leaves that limit unchanged, and each
            // accepted value passes through CmostToG6Double.
            if (!synchronizePriorDistributionAndDataRangeSettings || !attachedToViewModel) return;
            priorDistribution.SuggestDataRangeSettings(out var lowerSuggestion, out var upperSuggestion);

            if (!double.IsNaN(lowerSuggestion))
            {
                lowerLimit = lowerSuggestion.CmostToG6Double();
            }

            if (!double.IsNaN(upperSuggestion))
            {
                upperLimit = upperSuggestion.CmostToG6Double();
            }
        }

        private void letDistributionFollowDataRangeSettings()
        {
            if (!synchronizePriorDistributionAndDataRangeSettings || !attachedToViewModel) return;
            // The range goes into the current prior and into every standard instance, so switching
            // to another standard distribution later starts from the same limits.
            priorDistribution.FollowDataRangeSettings(lowerLimit,upperLimit);
            foreach (var standardDistribution in StandardDistributions)
            {
                standardDistribution.FollowDataRangeSettings(lowerLimit, upperLimit);
            }
        }
    }
}
