/*
 * Holds the candidate values for one parameter: a continuous real range, three bindable lists of
 * discrete real, integer and text candidates, and a formula string. The constructor subscribes to
 * each part, so any change inside them is raised again as a property-changed notice for the
 * matching property. Perturbate chooses which candidates to step through based on the parameter's
 * source. ParameterUtilities supplies list extension methods that sample, perturb and validate
 * discrete candidates. The two converters map enum values to display text and back.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.DataStructures;
using SYVOLIA.CmostPlus.Exceptions;
using SYVOLIA.CmostPlus.MathPlus;
using System;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace cmostx.connections.shared
{
	public class ParameterData : CmostObjectCollection
	{
		public BindingList<DiscreteDouble> DiscreteDoubles { get; } = new BindingList<DiscreteDouble>();
		public BindingList<DiscreteInteger> DiscreteIntegers { get; } = new BindingList<DiscreteInteger>();
		public BindingList<DiscreteText> DiscreteTexts { get; } = new BindingList<DiscreteText>();

		private ParameterData()
		{
			// Field initializers run before the constructor body, so continuousDouble already
			// holds an object when its handler is attached here.
			continuousDouble.PropertyChanged += new PropertyChangedEventHandler(continuousDouble_PropertyChanged);
			DiscreteDoubles.ListChanged += new ListChangedEventHandler(discreteDoubles_ListChanged);
			DiscreteIntegers.ListChanged += new ListChangedEventHandler(discreteIntegers_ListChanged);
			DiscreteTexts.ListChanged += new ListChangedEventHandler(discreteTexts_ListChanged);
		}

		public static ParameterData CreateNew()
		{
			return new ParameterData();
		}

		private ContinuousDoubleData continuousDouble = ContinuousDoubleData.CreateNew();
		public ContinuousDoubleData ContinuousDouble
		{
			get
			{
				return continuousDouble;
			}
			set
			{
				// Null is ignored so ContinuousDouble never becomes null. The old object's handler
				// is removed first, so a replaced object no longer raises change notices here.
				if (value != null)
				{
					continuousDouble.PropertyChanged -= new PropertyChangedEventHandler(continuousDouble_PropertyChanged);
					continuousDouble = value;
					continuousDouble.PropertyChanged += new PropertyChangedEventHandler(continuousDouble_PropertyChanged);
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		private string formulaExpression = string.Empty;
		public string FormulaExpression
		{
			get
			{
				return formulaExpression;
			}
			set
			{
				// Null is ignored, and unlike other string properties here the value is stored
				// without trimming.
				if (value != null && value != formulaExpression)
				{
					formulaExpression = value;
					notifyPropertyChanged(MethodBase.GetCurrentMethod());
				}
			}
		}

		public override List<CmostRootObject> GetAllCmostObjects()
		{
			// The continuous object always comes first, followed by discrete reals, integers and
			// texts, each in list order.
			List<CmostRootObject> all = new List<CmostRootObject> { continuousDouble };

			foreach (DiscreteDouble theDiscreteDouble in DiscreteDoubles)
			{
				all.Add(theDiscreteDouble);
			}
			foreach (DiscreteInteger theDiscreteInteger in DiscreteIntegers)
			{
				all.Add(theDiscreteInteger);
			}
			foreach (DiscreteText theDiscreteText in DiscreteTexts)
			{
				all.Add(theDiscreteText);
			}
			return all;
		}

		/// <summary>
		/// Only the continuous and discrete sources move the value. Any other source, such as
		/// Formula, Textbox or DesignTable, falls to the default branch and returns the old string
		/// unchanged.
		/// </summary>
		public string Perturbate(ParSource source, string oldValueString, Random random)
		{
			string perturbedValue = null;
			switch (source)
			{
				case ParSource.ContinuousDouble:
					{
						// The continuous case hands the random source, the old value and a fixed
						// 0.05 to the continuous object's own perturbation.
						perturbedValue = continuousDouble.Perturbate(random, oldValueString, 0.05);
						break;
					}
				case ParSource.DiscreteDouble:
					{
						perturbedValue = DiscreteDoubles.CmostPerturbation(oldValueString, random);
						break;
					}
				case ParSource.DiscreteInteger:
					{
						perturbedValue = DiscreteIntegers.CmostPerturbation(oldValueString, random);
						break;
					}
				case ParSource.DiscreteText:
					{
						perturbedValue = DiscreteTexts.CmostPerturbation(oldValueString, random);
						break;
					}
				default:
					{
						perturbedValue = oldValueString;
						break;
					}
			}
			return perturbedValue;
		}

		private void continuousDouble_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			notifyPropertyChanged(() => ContinuousDouble);
		}

		private void discreteDoubles_ListChanged(object sender, ListChangedEventArgs e)
		{
			notifyPropertyChanged(() => DiscreteDoubles);
		}

		private void discreteIntegers_ListChanged(object sender, ListChangedEventArgs e)
		{
			notifyPropertyChanged(() => DiscreteIntegers);
		}

		private void discreteTexts_ListChanged(object sender, ListChangedEventArgs e)
		{
			notifyPropertyChanged(() => DiscreteTexts);
		}
	}

	public static class ParameterUtilities
	{
		/// <summary>
		/// Returns null when the list fails validation for the chosen option. EqualProbable picks
		/// uniformly. Otherwise the method builds a list in which each candidate appears a number
		/// of times proportional to its prior, then draws one entry from it uniformly. For example,
		/// priors 0.6, 0.3 and 0.1 give a total of 1.0, minPrior 0.1, factor 500, and 300, 150 and
		/// 50 copies.
		/// </summary>
		public static T CmostGenerateSample<T>(this IList<T> candidates, DiscreteParSampling option, Random random) where T:class,IDiscreteCandidate
		{
			if (!candidates.CmostIsValidDiscreteDistribution(option))
			{
				return null;
			}

			if (option == DiscreteParSampling.EqualProbable)
			{
				return candidates.CmostGenerateSampleUniform(random);
			}

			double totalPrior = 0.0;
			foreach (T candidate in candidates)
			{
				totalPrior = totalPrior + candidate.PriorProbability;
			}

			double minPrior = Double.MaxValue;
			foreach (T candidate in candidates)
			{
				if (candidate.PriorProbability < minPrior)
				{
					minPrior = candidate.PriorProbability;
				}
			}

			// The smallest prior is raised to at least 1% of the total, which caps factor at 5000.
			// For example, with priors 0.999 and 0.001, minPrior becomes 0.01, factor becomes
			// 5000, and the small candidate gets 5 copies instead of 50.
			minPrior = Math.Max(0.01 * totalPrior, minPrior);
			double factor = 50.0 * totalPrior / minPrior;

			List<T> weightedCandidates = new List<T>();
			foreach (T candidate in candidates)
			{
				// The cast truncates, so a candidate whose share of the total is below 1/factor
				// gets no copies and cannot be drawn.
				int copies = (int)(factor * candidate.PriorProbability / totalPrior);
				for (int i = 0; i < copies; i++)
				{
					weightedCandidates.Add(candidate);
				}
			}

			return weightedCandidates[random.Next(weightedCandidates.Count)];
		}

		/// <summary>
		/// Finds the first candidate whose text matches case-insensitively, then moves one position
		/// up or down with equal chance. The new index is clamped to the list ends, so at index 0 a
		/// downward step returns the same value. When there is no match, the old text is returned
		/// as is.
		/// </summary>
		public static string CmostPerturbation<T>(this IList<T> candidates, string oldTextValue, Random random) where T:class,IDiscreteCandidate
		{
			int index = -1;

			for (int i=0; i<candidates.Count; i++)
			{
				if (candidates[i].TextValue.Equals(oldTextValue, StringComparison.OrdinalIgnoreCase))
				{
					index = i;
					break;
				}
			}

			if (index >= 0)
			{
				bool increase = random.NextDouble() >= 0.5;
				int newIndex = increase ? Math.Min(index + 1, candidates.Count - 1) : Math.Max(index - 1, 0);
				return candidates[newIndex].TextValue;
			}
			else
			{
				return oldTextValue;
			}
		}

		public static T CmostGenerateSampleUniform<T>(this IList<T> candidates, Random random)
		{
			return candidates[random.Next(candidates.Count)];
		}

		/// <summary>
		/// Uses the first case-insensitive text match. When nothing matches, it returns 0.0.
		/// </summary>
		public static double CmostGetPriorProbabilityValue<T>(this IList<T> candidates, string oldTextValue) where T:class,IDiscreteCandidate
		{
			IDiscreteCandidate match = null;
			foreach (T candidate in candidates)
			{
				if (candidate.TextValue.Equals(oldTextValue, StringComparison.OrdinalIgnoreCase))
				{
					match = candidate;
					break;
				}
			}

			if (match != null)
			{
				return match.PriorProbability;
			}
			else
			{
				return 0.0;
			}
		}

		/// <summary>
		/// Checks are applied in order, and the first failure sets the message and returns false.
		/// An empty list always fails. A NaN prior fails only when priors are honoured. Discrete
		/// reals need a non-NaN value, and discrete texts need both a non-empty text and a non-NaN
		/// numerical value.
		/// </summary>
		public static bool CmostIsValidDiscreteDistribution<T>(this IList<T> candidates, DiscreteParSampling option, out string validationMessage) where T:class, IDiscreteCandidate
		{
			validationMessage = string.Empty;

			if (candidates.Count <= 0)
			{
				validationMessage = "There should be at least one discrete candidate";
				return false;
			}

			foreach (T candidate in candidates)
			{
				if (option == DiscreteParSampling.HonorPriorDistribution && double.IsNaN(candidate.PriorProbability))
				{
					validationMessage = "Prior probability should not be NaN";
					return false;
				}

				if (candidate is DiscreteDouble discreteDouble && double.IsNaN(discreteDouble.DoubleValue))
				{
					validationMessage = "Parameter value should not be NaN";
					return false;
				}

				if (candidate is DiscreteText discreteText)
				{
					if (string.IsNullOrEmpty(discreteText.TextValue))
					{
						validationMessage = "The text value has not been specified";
						return false;
					}

					if (double.IsNaN(discreteText.NumericalValue))
					{
						validationMessage = "The numerical value has not been specified";
						return false;
					}
				}
			}

			if (option == DiscreteParSampling.HonorPriorDistribution)
			{
				double totalPrior = 0.0;
				foreach (T candidate in candidates)
				{
					totalPrior = totalPrior + candidate.PriorProbability;
				}

				// Priors are summed only when they are honoured. A sum at or below this tiny
				// positive bound fails, so all-zero priors are rejected.
				if (totalPrior <= 4.35e-322)
				{
					validationMessage = "Prior probability should not be zero for all discrete candidates";
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Same checks as the overload above, with the message discarded.
		/// </summary>
		public static bool CmostIsValidDiscreteDistribution<T>(this IList<T> candidates, DiscreteParSampling option) where T : class, IDiscreteCandidate
		{
			return candidates.CmostIsValidDiscreteDistribution(option, out _);
		}
	}

	public class ParNatureConverter : EnumConverter
	{
		/// <summary>
		/// The map is static, so every converter instance shares it. It is filled once, by the
		/// first constructor call made with the ParNature type.
		/// </summary>
		private static readonly Dictionary<ParNature, string> map = new Dictionary<ParNature, string>();
		public ParNatureConverter(Type enumType)
			: base(enumType)
		{
			if (enumType == typeof(ParNature) && map.Count == 0)
			{
				map.Add(ParNature.GreenUncertain, "Uncertain (Greenfield)");
				map.Add(ParNature.BrownUncertain, "Uncertain (Brownfield)");
				map.Add(ParNature.Control, "Control");
			}
		}
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Only conversion to string goes through the map. Every other conversion is passed to
			// the base EnumConverter.
			if (value is ParNature par)
			{
				if (destinationType == typeof(String))
				{
					return map[par];
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string s = value as string;
			if (s != null)
			{
				// Matching against the display text is exact and case-sensitive. Text that matches
				// no entry is passed to the base converter.
				foreach (ParNature par in map.Keys)
				{
					if (map[par] == s)
					{
						return par;
					}
				}
			}

			return base.ConvertFrom(context, culture, value);
		}
	}

	public class ParSourceConverter : EnumConverter
	{
		/// <summary>
		/// Shared by all instances and filled on the first construction with the ParSource type. It
		/// covers seven sources.
		/// </summary>
		private static readonly Dictionary<ParSource, string> map = new Dictionary<ParSource, string>();
		public ParSourceConverter(Type enumType)
			: base(enumType)
		{
			if (enumType == typeof(ParSource) && map.Count == 0)
			{
				map.Add(ParSource.ContinuousDouble, "Continuous Real");
				map.Add(ParSource.DiscreteDouble, "Discrete Real");
				map.Add(ParSource.DiscreteInteger, "Discrete Integer");
				map.Add(ParSource.DiscreteText, "Discrete Text");
				map.Add(ParSource.Formula, "Formula");
				map.Add(ParSource.Textbox, "Text Box");
				map.Add(ParSource.DesignTable, "Design Table");
			}
		}
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (value is ParSource source)
			{
				if (destinationType == typeof(String))
				{
					return map[source];
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Display text is matched exactly against the map. Anything else, including non-string
			// values, goes to the base converter.
			string s = value as string;
			if (s != null)
			{
				foreach (ParSource source in map.Keys)
				{
					if (map[source] == s)
					{
						return source;
					}
				}
			}

			return base.ConvertFrom(context, culture, value);
		}
	}
}
