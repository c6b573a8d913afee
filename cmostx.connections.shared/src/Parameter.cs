/*
 * Models one named input parameter of an experiment: whether it is active, which kind of values it
 * takes (a continuous range, discrete doubles, integers or texts, or a formula), its default value
 * and its nature, and turns that into the strings, numbers and checks that sampling and experiment
 * design need. Almost every member branches first on Active and then on Source, and reads the
 * matching part of the single ParameterData held in data. Changing Source therefore changes which
 * stored values are used without discarding the others. Inactive parameters fall back to the
 * default value. Monte Carlo samples are cached in an array that is built on demand, cleared by
 * ResetMonteCarloSamples, and carried through XML as a gzip-compressed base64 string that
 * PrepareForSerialization writes and CompleteDeserialization reads back.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.MathPlus;
using SYVOLIA.CmostPlus.Validation;
using System.ComponentModel;
using System.Xml.Serialization;

namespace cmostx.connections.shared
{
    /// <summary>
    /// Parameters order by Name through CompareTo, and GetAllCmostObjects exposes the owned
    /// ParameterData as the only child object.
    /// </summary>
    public class Parameter : CmostNamedObjectCollection, IFormulaHost, IComparable<Parameter>
    {
        /// <summary>
        /// Private, so code outside the class creates instances through CreateNew. The field
        /// initializer has already created data, so the handler can be attached here; from then on
        /// any property change inside the initial ParameterData surfaces as a change of Data.
        /// </summary>
        private Parameter() : base()
        {
            data.PropertyChanged += data_PropertyChanged;
        }

        /// <summary>
        /// Returns a parameter with the field defaults (active, green uncertain, empty comment and
        /// default value, fresh ParameterData) and only then sets Name; parName is not checked
        /// here.
        /// </summary>
        public static Parameter CreateNew(string parName)
        {
            Parameter newPar = new();

            newPar.Name = parName;
            return newPar;
        }

        #region CmostNamedObject
        /// <summary>
        /// The property holds no data of its own. It exists so the validation attribute runs
        /// ValidateReadyForSampling, which gets the whole parameter through the validation context
        /// rather than this empty string.
        /// </summary>
        [CustomValidation(typeof(Parameter), "ValidateReadyForSampling")]
        public string validationTrigger { get; } = string.Empty;
        #endregion //CmostNamedObject

        #region IFormulaHost
        /// <summary>
        /// Fixed for every parameter, whatever its Source.
        /// </summary>
        public FormulaEditContextTypes FormulaEditContextType { get { return FormulaEditContextTypes.SummaryStatistics; } }
        #endregion //IFormulaHost

        #region declaration
        [DisplayName("Comment")]
        [NeedDataGridViewColumn(80)]
        public string Comment
        {
            get { return comment; }
            set
            {
                // Null is stored as an empty string, so Comment never returns null. The inequality
                // test runs against the raw value, so assigning null while comment is already
                // empty still counts as a change and raises the notification.
                if (value != comment)
                {
                    comment = value ?? string.Empty;
                    notifyPropertyChanged("Comment");
                }
            }
        }
        private string comment = string.Empty;

        [DisplayName("Active")]
        [NeedDataGridViewColumn(40)]
        public bool Active
        {
            get { return active; }
            set
            {
                if (value != active)
                {
                    active = value;
                    notifyPropertyChanged();
                }
            }
        }
        private bool active = true;

        [DisplayName("Default Value")]
        [NeedDataGridViewColumn(80)]
        public string DefaultValue
        {
            get { return defaultValue; }
            set
            {
                // The value is trimmed first, so "  x  " is checked and stored as "x"; null
                // becomes an empty string.
                if (value != defaultValue)
                {
                    if (value is null)
                    {
                        defaultValue = string.Empty;
                    }
                    else
                    {
                        defaultValue = value.Trim();
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            // Only the first character is tested for a quote. Text that already
                            // starts with one, or that passes CmostIsDouble, is kept as typed; any
                            // other non-empty text goes through CmostToLiteral.
                            if (defaultValue[0] != '\"' && !defaultValue.CmostIsDouble())
                            {
                                defaultValue = defaultValue.CmostToLiteral();
                            }
                        }
                    }
                    notifyPropertyChanged();
                }
            }
        }
        private string defaultValue = string.Empty;

        [DisplayName("Nature")]
        public ParNature Nature
        {
            get { return nature; }
            set
            {
                if (value != nature)
                {
                    nature = value;
                    notifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// New parameters start as green uncertain, which is the nature
        /// GenerateMonteCarloSamplesIfNeeded requires.
        /// </summary>
        private ParNature nature = ParNature.GreenUncertain;

        [DisplayName("Source")]
        [NeedDataGridViewColumn(80)]
        public ParSource Source
        {
            get { return source; }
            set
            {
                if (value != source)
                {
                    source = value;
                    notifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Left at the enum's default value until set; DataInUse and the other switches on Source
        /// send unrecognised values to their default branches.
        /// </summary>
        private ParSource source;

        public ParameterData Data
        {
            get { return data; }
            set
            {
                // Null assignments are ignored, so data is never null. Each newly assigned data
                // object gets the change handler, so its own property changes are re-raised as a
                // Data change.
                if (value != null && value != data)
                {
                    data = value;
                    data.PropertyChanged += data_PropertyChanged;
                    notifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Holds the values for every Source kind at once; Source only chooses which part is read.
        /// </summary>
        private ParameterData data = ParameterData.CreateNew();

        #region MonteCarloSamples
        /// <summary>
        /// Read-only from outside. GenerateMonteCarloSamplesIfNeeded or CompleteDeserialization
        /// fills it; it is null before that and after ResetMonteCarloSamples.
        /// </summary>
        public double[]? MonteCarloSamples
        {
            get { return monteCarloSamples; }
        }
        private double[]? monteCarloSamples = null;
        /// <summary>
        /// Number of values GenerateMonteCarloSamplesIfNeeded stores for each parameter.
        /// </summary>
        public const int NMonteCarloSamples = 65000;

        /// <summary>
        /// The form in which the samples travel through XML, because MonteCarloSamples has no
        /// setter. PrepareForSerialization writes it before saving and CompleteDeserialization
        /// turns it back into the array after loading. Setting it directly does not update
        /// MonteCarloSamples.
        /// </summary>
        public string CompressedMonteCarloSamples
        {
            get { return compressedMonteCarloSamples; }
            set { compressedMonteCarloSamples = value; }
        }
        private string compressedMonteCarloSamples = string.Empty;
        #endregion
        #endregion

        #region convenient members
        [XmlIgnore]
        public object? DataInUse
        {
            get
            {
                // Returns the data object that matches Source; an unrecognised Source falls back
                // to the continuous data. It is kept out of XML because it only points into Data.
                switch (source)
                {
                    case ParSource.ContinuousDouble:
                        return this.Data.ContinuousDouble;
                    case ParSource.DiscreteDouble:
                        return this.Data.DiscreteDoubles;
                    case ParSource.DiscreteInteger:
                        return this.Data.DiscreteIntegers;
                    case ParSource.DiscreteText:
                        return this.Data.DiscreteTexts;
                    case ParSource.Formula:
                        return this.Data.FormulaExpression;
                    default:
                        return this.Data.ContinuousDouble;
                }
            }
        }

        [XmlIgnore]
        public string? TemporaryValueString { get; set; }

        [XmlIgnore]
        public string LowerLimitString
        {
            get
            {
                // Empty unless DataInUse holds ContinuousDoubleData; otherwise the limit is
                // formatted with CmostToG8.
                if (this.DataInUse is ContinuousDoubleData continuousData)
                {
                    return continuousData.LowerLimit.CmostToG8();
                }

                return string.Empty;
            }
        }

        [XmlIgnore]
        public string UpperLimitString
        {
            get
            {
                if (this.DataInUse is ContinuousDoubleData continuousData)
                {
                    return continuousData.UpperLimit.CmostToG8();
                }

                return string.Empty;
            }
        }

        [XmlIgnore]
        public string Formula
        {
            // Reads and writes the formula text kept in Data whatever the Source, so a formula
            // survives switching Source away and back.
            get { return data.FormulaExpression; }
            set
            {
                data.FormulaExpression = value;
            }
        }

        public bool CanLogTransform
        {
            get
            {
                // Requires an active continuous parameter with both limits set, a lower limit of
                // at least double.Epsilon (the smallest positive double, so in effect strictly
                // positive, as Math.Log10 needs) and an upper limit at least ten times the lower
                // one. Example: limits 2 and 20 pass; 2 and 19 fail because 19 < 20.
                if (!this.active)
                {
                    return false;
                }

                if (this.source != ParSource.ContinuousDouble)
                {
                    return false;
                }

                //LowerLimit and UpperLimit must both be valid
                if (double.IsNaN(this.data.ContinuousDouble.LowerLimit))
                {
                    return false;
                }

                if (double.IsNaN(this.data.ContinuousDouble.UpperLimit))
                {
                    return false;
                }

                if (this.data.ContinuousDouble.LowerLimit < double.Epsilon)
                {
                    return false;
                }

                // The range must span at least one decade, so the log-space range is at least 1
                // wide.
                if (this.data.ContinuousDouble.UpperLimit < 10 * this.data.ContinuousDouble.LowerLimit)
                {
                    return false;
                }

                return true;
            }
        }

        public bool NeedLogTransform
        {
            get
            {
                // Suggested only for more than about two decades. With a lower limit of 1, an
                // upper limit of 100 returns true and 99 returns false, because the test is
                // strictly greater than 99 times the lower limit.
                return this.CanLogTransform && this.data.ContinuousDouble.UpperLimit > 99.0 * this.data.ContinuousDouble.LowerLimit;
            }
        }

        /// <summary>
        /// Unlike IsFormula, IsContinuous and IsDiscrete ignore Active.
        /// </summary>
        public bool IsContinuous { get { return this.source == ParSource.ContinuousDouble; } }

        public bool IsDiscrete
        {
            get
            {
                return (this.source == ParSource.DiscreteDouble || this.source == ParSource.DiscreteInteger || this.source == ParSource.DiscreteText);
            }
        }

        public bool IsFormula { get { return this.active && this.source == ParSource.Formula; } }

        public bool IsDecisionParameter
        {
            get
            {
                // A decision parameter must be active and able to take more than one value: a
                // valid continuous range, or at least two discrete entries. Formula parameters
                // never qualify. The control and uncertain checks below all build on this, so a
                // discrete list with one entry makes a parameter none of them.
                if (this.Active)
                {
                    switch (this.source)
                    {
                        case ParSource.ContinuousDouble:
                            return this.data.ContinuousDouble.IsValidDataRange();
                        case ParSource.DiscreteDouble:
                            return this.Data.DiscreteDoubles.Count >= 2;
                        case ParSource.DiscreteInteger:
                            return this.Data.DiscreteIntegers.Count >= 2;
                        case ParSource.DiscreteText:
                            return this.Data.DiscreteTexts.Count >= 2;
                        case ParSource.Formula:
                            return false;
                        default:
                            return false;
                    }
                }

                return false;
            }
        }

        public bool IsControlParameter
        {
            get
            {
                // Nature alone is not enough; the parameter must also pass IsDecisionParameter.
                if (this.IsDecisionParameter && this.nature == ParNature.Control)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsUncertainParameter
        {
            get
            {
                // True for either uncertain nature; control parameters and non-decision parameters
                // are excluded.
                if (IsGreenUncertainParameter || IsBrownUncertainParameter)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsGreenUncertainParameter
        {
            get
            {
                if (this.IsDecisionParameter && this.nature == ParNature.GreenUncertain)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsBrownUncertainParameter
        {
            get
            {
                if (this.IsDecisionParameter && this.nature == ParNature.BrownUncertain)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasTwoSamples
        {
            get
            {
                // Counts levels for classical designs. A continuous parameter is never treated as
                // two-level, while a discrete list with exactly two entries is. Inactive and
                // formula parameters return false.
                if (this.active)
                {
                    if (this.source == ParSource.ContinuousDouble)
                    {
                        return false;
                    }

                    if (this.source == ParSource.DiscreteDouble && this.data.DiscreteDoubles.Count == 2)
                    {
                        return true;
                    }

                    if (this.source == ParSource.DiscreteInteger && this.data.DiscreteIntegers.Count == 2)
                    {
                        return true;
                    }

                    if (this.source == ParSource.DiscreteText && this.data.DiscreteTexts.Count == 2)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool HasThreePlusSamples
        {
            get
            {
                // Continuous parameters always count as three or more levels, matching the lower,
                // median and upper values that GetSampleStringValuesForClassicalEd returns for
                // them. Discrete lists need at least three entries. An active discrete list with 0
                // or 1 entries satisfies neither this nor HasTwoSamples.
                if (this.active)
                {
                    if (this.source == ParSource.ContinuousDouble)
                    {
                        return true;
                    }

                    if (this.source == ParSource.DiscreteDouble && this.data.DiscreteDoubles.Count >= 3)
                    {
                        return true;
                    }

                    if (this.source == ParSource.DiscreteInteger && this.data.DiscreteIntegers.Count >= 3)
                    {
                        return true;
                    }

                    if (this.source == ParSource.DiscreteText && this.data.DiscreteTexts.Count >= 3)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public int CompareTo(Parameter? otherPar)
        {
            // A null other sorts first, so this instance compares greater. Names are compared with
            // string.CompareTo, which is culture-sensitive, while CompareParametersByName is
            // ordinal. The two can order names differently: here "a" comes before "B", there after
            // it.
            if (otherPar is null)
            {
                return 1;
            }

            return this.Name.CompareTo(otherPar.Name);
        }
        #endregion //convenient member

        #region loading validation
        /// <summary>
        /// Reports only the first problem found. Active parameters get source-specific checks and
        /// inactive ones must have a default value; uniqueness, spacing and default-value checks
        /// follow. A continuous parameter that only needs a log transform returns the warning at
        /// once, so the later checks never run for it. Objects other than Parameter pass.
        /// </summary>
        public static ValidationResult ValidateReadyForSampling(object value, ValidationContext context)
        {
            string error;

            if (context.ObjectInstance is not Parameter par)
            {
                return ValidationResult.Success;
            }

            if (par.Active)
            {
                switch (par.Source)
                {
                    case ParSource.ContinuousDouble:
                        {
                            // The parameter name is appended so that messages from several
                            // parameters can be told apart.
                            if (!par.data.ContinuousDouble.IsValidContinuousData(out error, true))
                            {
                                error += " for parameter (" + par.Name + ")";

                                return new ValidationResult(error);
                            }

                            if (par.NeedLogTransform)
                            {
                                string logPrompt = "Log Transformation is suggested for parameter (" + par.Name + ")";

                                return new ValidationResult(ValidationType.Warning, logPrompt);
                            }

                            break;
                        }
                    case ParSource.DiscreteDouble:
                        {
                            // Discrete lists are checked here for equal-probability sampling,
                            // whereas CheckIsReadyForMonteCarloSampling checks the same lists
                            // against their prior distribution.
                            if (!par.data.DiscreteDoubles.CmostIsValidDiscreteDistribution(DiscreteParSampling.EqualProbable, out error))
                            {
                                error += " for parameter (" + par.Name + ")";

                                return new ValidationResult(error);
                            }
                            break;
                        }
                    case ParSource.DiscreteInteger:
                        {
                            if (!par.data.DiscreteIntegers.CmostIsValidDiscreteDistribution(DiscreteParSampling.EqualProbable, out error))
                            {
                                error += " for parameter (" + par.Name + ")";

                                return new ValidationResult(error);
                            }
                            break;
                        }
                    case ParSource.DiscreteText:
                        {
                            if (!par.data.DiscreteTexts.CmostIsValidDiscreteDistribution(DiscreteParSampling.EqualProbable, out error))
                            {
                                error += " for parameter (" + par.Name + ")";

                                return new ValidationResult(error);
                            }
                            break;
                        }
                    case ParSource.Formula:
                        {
                            // Only emptiness is checked; the formula text is not evaluated here.
                            if (string.IsNullOrEmpty(par.Formula))
                            {
                                error = "Formula is required for parameter (" + par.Name + ")";
                                return new ValidationResult(error);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                // An inactive parameter is held at its default value when sampled, so the default
                // must not be empty.
                if (string.IsNullOrEmpty(par.DefaultValue))
                {
                    error = "Default value is required for inactive parameter (" + par.Name + ")";

                    return new ValidationResult(error);
                }
            }

            // The uniqueness and spacing checks only look at active discrete parameters, because
            // GetDiscreteDoubleValues returns null for everything else. Uniqueness comes first, so
            // duplicates are reported as duplicates rather than as uneven spacing.
            if (!par.CheckAllDiscreteValuesMustBeDifferent())
            {
                error = "Discrete values are not unique for parameter (" + par.Name + ")";

                return new ValidationResult(error);
            }

            if (!par.CheckNearEvenlyDistributed())
            {
                error = "Discrete values are not near-evenly distributed for parameter (" + par.Name + ")";

                return new ValidationResult(error);
            }

            // For an inactive parameter the column type is string, so any default passes. For
            // active continuous, discrete double and discrete integer parameters, the default must
            // parse as the column type.
            if (!par.CheckDefaultValue())
            {
                error = "Default value for parameter (" + par.Name + ") is not consistent with its data type";

                return new ValidationResult(error);
            }

            return ValidationResult.Success;
        }
        #endregion

        public override string ToString()
        {
            return "Parameter: " + this.Name;
        }

        #region overridden functions
        #region CmostRootObject
        /// <summary>
        /// The owned ParameterData is the only child object listed.
        /// </summary>
        public override List<CmostRootObject> GetAllCmostObjects()
        {
            return new List<CmostRootObject>() { data };
        }
        #endregion //CmostRootObject
        #endregion //overridden function

        #region public member functions
        /// <summary>
        /// Maps Source to the .NET type of the experiment data column. Formula results can be of
        /// any type, so they map to object; inactive parameters and unrecognised sources map to
        /// string.
        /// </summary>
        public Type GetExperimentDataColumnActualDataType()
        {
            if (this.active)
            {
                switch (this.source)
                {
                    case ParSource.ContinuousDouble:
                        {
                            return typeof(double);
                        }
                    case ParSource.DiscreteDouble:
                        {
                            return typeof(double);
                        }
                    case ParSource.DiscreteInteger:
                        {
                            return typeof(int);
                        }
                    case ParSource.DiscreteText:
                        {
                            return typeof(string);
                        }
                    case ParSource.Formula:
                        {
                            return typeof(object);
                        }
                    default:
                        {
                            return typeof(string);
                        }
                }
            }

            return typeof(string);
        }

        /// <summary>
        /// For DiscreteText, the string is looked up by exact, case-sensitive match and that
        /// entry's numerical value is returned; the first entry wins if texts repeat, and unknown
        /// text gives NaN. Every other Source, active or not, parses the string with CmostIsDouble
        /// and returns NaN if that fails.
        /// </summary>
        public double GetDoubleValue(string parValueString)
        {
            if (this.Source == ParSource.DiscreteText)
            {
                foreach (DiscreteText dt in this.Data.DiscreteTexts)
                {
                    if (dt.TextValue == parValueString)
                    {
                        return dt.NumericalValue;
                    }
                }

                return double.NaN;
            }

            if (parValueString.CmostIsDouble(out double res))
            {
                return res;
            }

            return double.NaN;
        }

        /// <summary>
        /// The reverse of GetDoubleValue for active DiscreteText. A number maps back to its text
        /// only when it is within double.Epsilon of an entry's numerical value, which amounts to
        /// exact equality. In every other case the number is formatted with CmostToG8.
        /// </summary>
        public string GetStringValue(double parNumericalValue)
        {
            if (this.active)
            {
                if (this.Source == ParSource.DiscreteText)
                {
                    foreach (DiscreteText dt in this.Data.DiscreteTexts)
                    {
                        if (Math.Abs(dt.NumericalValue - parNumericalValue) <= double.Epsilon)
                        {
                            return dt.TextValue;
                        }
                    }
                }
            }

            return parNumericalValue.CmostToG8();
        }

        /// <summary>
        /// Snaps a continuous value to the nearest level of an active discrete parameter. Only a
        /// strictly smaller distance replaces the current best, so on a tie the entry listed first
        /// wins: levels 1 and 3 with input 2 give 1. All other cases format the input unchanged.
        /// </summary>
        public string TranslateToStringValue(double parContinuousValue)
        {
            if (this.active)
            {
                if (this.source == ParSource.DiscreteDouble)
                {
                    double diff = double.MaxValue;
                    double value = double.NaN;
                    foreach (DiscreteDouble dd in this.data.DiscreteDoubles)
                    {
                        double thisDiff = Math.Abs(dd.DoubleValue - parContinuousValue);
                        if (thisDiff < diff)
                        {
                            diff = thisDiff;
                            value = dd.DoubleValue;
                        }
                    }

                    return value.CmostToG8();
                }

                if (this.source == ParSource.DiscreteInteger)
                {
                    double diff = double.MaxValue;
                    int value = 0;
                    foreach (DiscreteInteger di in this.data.DiscreteIntegers)
                    {
                        // Integer levels are compared as doubles, so the same nearest-level rule
                        // applies.
                        double thisDiff = Math.Abs(di.IntegerValue - parContinuousValue);
                        if (thisDiff < diff)
                        {
                            diff = thisDiff;
                            value = di.IntegerValue;
                        }
                    }

                    return value.ToString();
                }

                if (this.source == ParSource.DiscreteText)
                {
                    double diff = double.MaxValue;
                    string? value = null;
                    foreach (DiscreteText dt in this.data.DiscreteTexts)
                    {
                        double thisDiff = Math.Abs(dt.NumericalValue - parContinuousValue);
                        if (thisDiff < diff)
                        {
                            diff = thisDiff;
                            value = dt.TextValue;
                        }
                    }

                    return value;
                }
            }

            return parContinuousValue.CmostToG8();
        }

        /// <summary>
        /// Builds Name followed by a short summary of its values. The samples arrive sorted, so the
        /// first and last are the smallest and largest: a discrete integer list {5, 1, 3} named P
        /// gives "P(1, 5)", and a continuous range gives its limits. One level gives "P(=value)"
        /// and none gives "P(No Value Defined)"; inactive parameters show their default through
        /// ShowEvenNullEmpty.
        /// </summary>
        public string GetParameterDescription()
        {
            if (this.active)
            {
                if (this.IsFormula)
                {
                    return this.Name + "(Formula)";
                }
                else
                {
                    string[] samples = this.GetSampleStringValuesForClassicalEd();

                    int n = samples.Length;

                    if (n >= 1)
                    {
                        if (n >= 2)
                        {
                            return $"{this.Name}({samples[0]}, {samples[n - 1]})";
                        }
                        else
                        {
                            return this.Name + "(=" + samples[0] + ")";
                        }
                    }
                    else
                    {
                        return this.Name + "(No Value Defined)";
                    }
                }
            }

            return this.Name + "(=" + this.defaultValue.ShowEvenNullEmpty() + ")";
        }

        /// <summary>
        /// Call before XML serialization. The cached samples are written to a base64 string, which
        /// is then gzip-compressed into CompressedMonteCarloSamples. Without a cache the field is
        /// cleared, so no earlier samples are saved.
        /// </summary>
        public void PrepareForSerialization()
        {
            if (monteCarloSamples is not null)
            {
                string base64 = CompressUtilities.WriteDoubleArrayToBase64String(monteCarloSamples);
                this.compressedMonteCarloSamples = base64.CompressString(CompressionAlgorithm.Gzip);
            }
            else
            {
                this.compressedMonteCarloSamples = string.Empty;
            }
        }

        /// <summary>
        /// Call after XML deserialization to rebuild the cache. It reverses PrepareForSerialization
        /// step by step: decompress, then decode the base64 into doubles. An empty string leaves no
        /// cache, so samples are drawn again the next time they are needed.
        /// </summary>
        public void CompleteDeserialization()
        {
            if (string.IsNullOrEmpty(this.compressedMonteCarloSamples))
            {
                this.monteCarloSamples = null;
            }
            else
            {
                string base64 = this.compressedMonteCarloSamples.DecompressString(CompressionAlgorithm.Gzip);
                this.monteCarloSamples = CompressUtilities.ReadDoubleArrayFromBase64String(base64);
            }
        }

        /// <summary>
        /// Splits a wide continuous parameter in two. It creates a new continuous parameter named
        /// Name + "_log" that spans the base-10 logs of the limits, and turns this parameter into a
        /// formula that raises 10 to that new parameter. Example: limits 1 and 1000 give a "_log"
        /// parameter over 0 to 3. The original continuous data stays in Data but is not read while
        /// Source is Formula. Returns false, with logPar null, when CanLogTransform fails.
        /// </summary>
        public bool PerformLogTransformation(FormulaLanguages lan, out Parameter? logPar)
        {
            if (!this.CanLogTransform)
            {
                logPar = null;
                return false;
            }

            //log par
            logPar = CreateNew(this.Name + "_log");
            logPar.Source = ParSource.ContinuousDouble;
            logPar.Data.ContinuousDouble.LowerLimit = Math.Log10(this.data.ContinuousDouble.LowerLimit).CmostToG8Double();
            logPar.Data.ContinuousDouble.UpperLimit = Math.Log10(this.data.ContinuousDouble.UpperLimit).CmostToG8Double();
            // The default value moves to log space only when it is a positive number, as 10
            // becomes 1; otherwise the new parameter keeps an empty default. It is assigned to the
            // field directly, which skips the DefaultValue setter's trimming and literal handling.
            if (!string.IsNullOrEmpty(this.defaultValue) && this.defaultValue.CmostIsDouble(out double oldDefaultValue) && oldDefaultValue > 0.0)
            {
                logPar.defaultValue = Math.Log10(oldDefaultValue).CmostToG8();
            }

            this.Source = ParSource.Formula;
            // The formula text depends on the language: one language gets POWER(10, name), every
            // other gets pow(10, name).
            if (lan == FormulaLanguages.SyvoliaBuilder)
            {
                this.Data.FormulaExpression = "POWER(10, " + logPar.Name + ")";
            }
            else
            {
                this.Data.FormulaExpression = "pow(10, " + logPar.Name + ")";
            }

            return true;
        }

        /// <summary>
        /// Returns a new array in stored order, using the numerical value for texts, or null when
        /// the parameter is inactive or not discrete. Because the array is new, callers may sort it
        /// without changing Data.
        /// </summary>
        public double[]? GetDiscreteDoubleValues()
        {
            if (this.active)
            {
                switch (this.source)
                {
                    case ParSource.DiscreteDouble:
                        return this.data.DiscreteDoubles.Select(cand => cand.DoubleValue).ToArray();
                    case ParSource.DiscreteInteger:
                        return this.data.DiscreteIntegers.Select(cand => Convert.ToDouble(cand.IntegerValue)).ToArray();
                    case ParSource.DiscreteText:
                        return this.data.DiscreteTexts.Select(cand => cand.NumericalValue).ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Same selection as GetDiscreteDoubleValues, but as strings: doubles through CmostToG8,
        /// integers through ToString and texts as written. CheckUsingExactDiscreteValues compares
        /// samples against exactly these forms.
        /// </summary>
        public string[]? GetDiscreteStringValues()
        {
            if (this.active)
            {
                switch (this.source)
                {
                    case ParSource.DiscreteDouble:
                        return this.data.DiscreteDoubles.Select(cand => cand.DoubleValue.CmostToG8()).ToArray();
                    case ParSource.DiscreteInteger:
                        return this.data.DiscreteIntegers.Select(cand => cand.IntegerValue.ToString()).ToArray();
                    case ParSource.DiscreteText:
                        return this.data.DiscreteTexts.Select(cand => cand.TextValue).ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the levels for a classical design in ascending order. Discrete values are sorted
        /// as numbers before formatting, so 10 comes after 9, not after 1 as a text sort would
        /// place it. Continuous parameters give lower limit, median and upper limit. Formula,
        /// inactive and unrecognised sources give null.
        /// </summary>
        public string[]? GetSampleStringValuesForClassicalEd()
        {
            if (active)
            {
                switch (this.source)
                {
                    case ParSource.DiscreteDouble:
                        {
                            double[] values = this.data.DiscreteDoubles.Select(cand => cand.DoubleValue).ToArray();
                            Array.Sort(values);

                            return values.Select(cand => cand.CmostToG8()).ToArray();
                        }

                    case ParSource.DiscreteInteger:
                        {
                            int[] values = this.data.DiscreteIntegers.Select(cand => cand.IntegerValue).ToArray();
                            Array.Sort(values);

                            return values.Select(cand => cand.ToString()).ToArray();
                        }

                    case ParSource.DiscreteText:
                        {
                            double[] numericValues = this.data.DiscreteTexts.Select(cand => cand.NumericalValue).ToArray();
                            string[] textValues = this.data.DiscreteTexts.Select(cand => cand.TextValue).ToArray();

                            // Sorts the numeric keys and moves each text along with its key, so
                            // texts come out ordered by their numerical values: ("high", 3) and
                            // ("low", 1) yield "low", "high".
                            Array.Sort(numericValues, textValues);

                            return textValues;
                        }

                    case ParSource.ContinuousDouble:
                        {
                            string sMin = data.ContinuousDouble.LowerLimit.CmostToG8();
                            string sMid = this.data.ContinuousDouble.Median.CmostToG8();
                            string sMax = this.data.ContinuousDouble.UpperLimit.CmostToG8();

                            return new string[] { sMin, sMid, sMax };
                        }

                    case ParSource.Formula:
                        return null;

                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Draws nSamples values with the supplied random source. Discrete parameters use
        /// DrawSamplesEqualProbable under equal probability, and otherwise call GenerateSample
        /// nSamples times independently. Continuous parameters take all samples from the continuous
        /// data in one call. Formula, inactive and unrecognised sources give null.
        /// </summary>
        public string[]? GetSampleStringValuesForLhd(ContinuousParSampling continuousOption, DiscreteParSampling discreteOption, int nSamples, Random random)
        {
            if (active)
            {
                switch (this.source)
                {
                    case ParSource.DiscreteDouble:
                    case ParSource.DiscreteInteger:
                    case ParSource.DiscreteText:
                        if (discreteOption == DiscreteParSampling.EqualProbable)
                        {
                            string[] vals = this.GetDiscreteStringValues();
                            return vals.DrawSamplesEqualProbable(nSamples, random);
                        }
                        else
                        {
                            string[] samples = new string[nSamples];
                            for (int s = 0; s < nSamples; s++)
                            {
                                // The continuous option is passed along, but for discrete sources
                                // GenerateSample only uses the discrete option.
                                samples[s] = this.GenerateSample(continuousOption, discreteOption, random);
                            }

                            return samples;
                        }
                    case ParSource.ContinuousDouble:
                        double[] dbSamples = this.data.ContinuousDouble.GenerateSamples(continuousOption, nSamples, random);
                        return dbSamples.Select(cand => cand.CmostToG8()).ToArray();
                    case ParSource.Formula:
                        return null;
                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// context must be a GetParDataTransferVarsPartialDelegate; it is called with this
        /// parameter, and its dictionary is returned.
        /// </summary>
        public Dictionary<string, string>? GetEditModeDataTransferVars(object? context)
        {
            return (context as GetParDataTransferVarsPartialDelegate)!.Invoke(this);
        }

        /// <summary>
        /// Ready means active, with either a continuous prior distribution that is valid or a
        /// discrete list that is valid when sampled by its prior. Formula, inactive and
        /// unrecognised sources are never ready.
        /// </summary>
        public bool CheckIsReadyForMonteCarloSampling()
        {
            if (this.active)
            {
                bool res;
                switch (this.source)
                {
                    case ParSource.ContinuousDouble:
                        res = this.data.ContinuousDouble.PriorDistribution.IsValidDistribution();
                        break;
                    case ParSource.DiscreteDouble:
                        res = this.data.DiscreteDoubles.CmostIsValidDiscreteDistribution(DiscreteParSampling.HonorPriorDistribution);
                        break;
                    case ParSource.DiscreteInteger:
                        res = this.data.DiscreteIntegers.CmostIsValidDiscreteDistribution(DiscreteParSampling.HonorPriorDistribution);
                        break;
                    case ParSource.DiscreteText:
                        res = this.data.DiscreteTexts.CmostIsValidDiscreteDistribution(DiscreteParSampling.HonorPriorDistribution);
                        break;
                    default:
                        res = false;
                        break;
                }

                return res;
            }

            return false;
        }

        /// <summary>
        /// Passes for inactive or non-discrete parameters, for lists with fewer than two values,
        /// and for lists containing NaN. Otherwise sorting places any duplicates next to each
        /// other, and the smallest gap between neighbours decides: {1, 2, 2} has gaps {1, 0}, and 0
        /// &lt;= double.Epsilon fails.
        /// </summary>
        public bool CheckAllDiscreteValuesMustBeDifferent()
        {
            double[]? values = this.GetDiscreteDoubleValues();

            if (values == null)
            {
                return true;
            }

            if (values.Length < 2)
            {
                return true;
            }

            if (values.HasNaN())
            {
                return true;
            }

            Array.Sort(values);

            int n = values.Length;

            double[] diffs = new double[n - 1];

            for (int i = 0; i < n - 1; i++)
            {
                diffs[i] = Math.Abs(values[i + 1] - values[i]);
            }

            // Sorting the gaps puts the smallest one at index 0.
            Array.Sort(diffs);

            if (diffs[0] <= double.Epsilon)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs at least three values, so that there are two gaps to compare. After sorting, the
        /// largest gap may be at most 50 times the smallest. {0, 1, 100} has gaps 1 and 99, a ratio
        /// of 99, and fails; {0, 1, 40} has a ratio of 39 and passes. Inactive, non-discrete and
        /// NaN-containing lists pass.
        /// </summary>
        public bool CheckNearEvenlyDistributed()
        {
            double[]? values = this.GetDiscreteDoubleValues();

            if (values == null)
            {
                return true;
            }

            if (values.Length <= 2)
            {
                return true;
            }

            if (values.HasNaN())
            {
                return true;
            }

            Array.Sort(values);

            int n = values.Length;

            double[] diffs = new double[n - 1];

            for (int i = 0; i < n - 1; i++)
            {
                diffs[i] = Math.Abs(values[i + 1] - values[i]);
            }

            Array.Sort(diffs);

            // There are n - 1 gaps, so the largest sits at index n - 2. A zero smallest gap makes
            // the ratio infinite, which fails. If the largest gap is also zero, 0 / 0 is NaN, the
            // comparison is false, and the check passes.
            double max = diffs[n - 1 - 1];
            double min = diffs[0];

            if (max / min > 50.0)
            {
                return false;
            }

            return true;
        }

        public bool CheckDefaultValue()
        {
            return this.CheckValueConsistentWithDataType(this.defaultValue);
        }

        /// <summary>
        /// Formula parameters and empty values always pass. Otherwise, for a double or int column
        /// type the value must parse with double.TryParse or int.TryParse under the current
        /// culture; string and object columns accept anything. Example: "2.5" fails for an active
        /// discrete integer parameter.
        /// </summary>
        public bool CheckValueConsistentWithDataType(string sampleValue)
        {
            if (this.IsFormula)
            {
                return true;
            }

            if (string.IsNullOrEmpty(sampleValue))
            {
                return true;
            }

            Type parType = this.GetExperimentDataColumnActualDataType();

            if (parType == typeof(double))
            {
                if (!double.TryParse(sampleValue, out _))
                {
                    return false;
                }
            }
            else if (parType == typeof(int))
            {
                if (!int.TryParse(sampleValue, out _))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Non-decision parameters always fail. Discrete numbers only have to satisfy
        /// CmostIsValidDoubleValue against the smallest and largest level, not equal one of them,
        /// while texts must match a level exactly. Min and Max never see an empty list here,
        /// because a decision parameter has at least two discrete entries.
        /// </summary>
        public bool CheckValidDecisionSample(string sample)
        {
            if (this.IsDecisionParameter)
            {
                switch (this.source)
                {
                    case ParSource.ContinuousDouble:
                        return this.data.ContinuousDouble.IsValidSample(sample);

                    case ParSource.DiscreteDouble:
                        {
                            double min = this.data.DiscreteDoubles.Min(dd => dd.DoubleValue);
                            double max = this.data.DiscreteDoubles.Max(dd => dd.DoubleValue);

                            return sample.CmostIsValidDoubleValue(min, max);
                        }

                    case ParSource.DiscreteInteger:
                        {
                            int min = this.data.DiscreteIntegers.Min(di => di.IntegerValue);
                            int max = this.data.DiscreteIntegers.Max(di => di.IntegerValue);

                            return sample.CmostIsValidDoubleValue(min, max);
                        }

                    case ParSource.DiscreteText:
                        {
                            return this.data.DiscreteTexts.Select(dt => dt.TextValue).ToList().Contains(sample);
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Stricter than CheckValidDecisionSample: the string must equal one of the formatted
        /// discrete levels. Continuous decision parameters have no such list and always fail.
        /// </summary>
        public bool CheckUsingExactDiscreteValues(string sample)
        {
            if (this.IsDecisionParameter)
            {
                string[]? values = this.GetDiscreteStringValues();

                if (values == null)
                {
                    return false;
                }

                return values.Contains(sample);
            }

            return false;
        }

        /// <summary>
        /// Prefers the default value. Without one, a sample is drawn with predefined levels and
        /// equal probability, using a random source from RandomService. The result can still be
        /// empty, for example for a formula parameter.
        /// </summary>
        public string GetSampleForErrorChecking()
        {
            if (String.IsNullOrEmpty(this.defaultValue))
            {
                return this.GenerateSample(ContinuousParSampling.PredefinedLevels, DiscreteParSampling.EqualProbable);
            }

            return this.defaultValue;
        }

        /// <summary>
        /// Returns the prior density for a continuous value, or the prior probability of the
        /// nearest discrete level found through TranslateToStringValue. Parameters not ready for
        /// Monte Carlo sampling, which includes inactive and formula ones, return 1.0.
        /// </summary>
        public double CalculatePriorPdf(double sampleValue)
        {
            if (this.active && this.CheckIsReadyForMonteCarloSampling())
            {
                double res;
                switch (this.source)
                {
                    case ParSource.ContinuousDouble:
                        res = this.data.ContinuousDouble.PriorDistribution.GetPdfValue(sampleValue);
                        break;
                    case ParSource.DiscreteDouble:
                        res = this.data.DiscreteDoubles.CmostGetPriorProbabilityValue(this.TranslateToStringValue(sampleValue));
                        break;
                    case ParSource.DiscreteInteger:
                        res = this.data.DiscreteIntegers.CmostGetPriorProbabilityValue(this.TranslateToStringValue(sampleValue));
                        break;
                    case ParSource.DiscreteText:
                        res = this.data.DiscreteTexts.CmostGetPriorProbabilityValue(this.TranslateToStringValue(sampleValue));
                        break;
                    case ParSource.Formula:
                        res = 1.0;
                        break;
                    default:
                        res = 1.0;
                        break;
                }

                return res;
            }

            return 1.0;
        }

        public string GenerateSample(ContinuousParSampling continuousOption, DiscreteParSampling discreteOption, Random? random = null)
        {
            // Without a random argument, a source comes from RandomService.
            Random rng = random ?? RandomService.NextRandom();

            // A NaN continuous draw or a missing discrete draw gives an empty string, as do
            // formula and unrecognised sources. Inactive parameters return their default value.
            if (this.active)
            {
                switch (this.source)
                {
                    case ParSource.ContinuousDouble:
                        {
                            double res = this.data.ContinuousDouble.GenerateSample(continuousOption, rng);

                            if (!double.IsNaN(res))
                            {
                                return res.CmostToG8();
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    case ParSource.DiscreteDouble:
                        {
                            DiscreteDouble? res = this.data.DiscreteDoubles.CmostGenerateSample(discreteOption, rng);

                            if (res is not null)
                            {
                                return res.DoubleValue.CmostToG8();
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    case ParSource.DiscreteInteger:
                        {
                            DiscreteInteger? res = this.data.DiscreteIntegers.CmostGenerateSample(discreteOption, rng);

                            if (res is not null)
                            {
                                return res.IntegerValue.ToString();
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    case ParSource.DiscreteText:
                        {
                            DiscreteText? res = this.data.DiscreteTexts.CmostGenerateSample(discreteOption, rng);

                            if (res is not null)
                            {
                                return res.TextValue;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    case ParSource.Formula:
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            }

            return this.defaultValue;
        }

        /// <summary>
        /// Shorthand that discards the success flag and the error message.
        /// </summary>
        public string GetParValueFromFormula(Dictionary<string, string>? dataTransferVars, FormulaLanguages lan)
        {
            return this.GetParValueFromFormula(dataTransferVars, lan, out _, out _);
        }

        /// <summary>
        /// Evaluates the formula with the given variable values, then normalises the result. A
        /// result that parses as an integer is returned as is, any other number is reformatted with
        /// CmostToG8, and anything else goes through CmostToLiteral. Example: "3" stays "3", while
        /// "2.50" is reformatted from 2.5. Normalising happens even when evaluation reports
        /// failure; success and error carry that outcome.
        /// </summary>
        public string GetParValueFromFormula(Dictionary<string, string> dataTransferVars, FormulaLanguages lan, out bool success, out string error)
        {
            if (!string.IsNullOrEmpty(this.Formula))
            {
                CmostFormula formula = new(this.Formula, dataTransferVars, lan);
                success = formula.EvaluateToString(out string res, out error);

                if (double.TryParse(res, out double numericResult))
                {
                    if (int.TryParse(res, out _))
                    {
                        return res;
                    }
                    else
                    {
                        return numericResult.CmostToG8();
                    }
                }
                else
                {
                    return res.CmostToLiteral();
                }
            }
            else
            {
                // An empty formula is reported through success and error, and the error text is
                // returned with quotes added by CmostAddQuotes.
                success = false;
                error = "The formula is empty.";
                return error.CmostAddQuotes();
            }
        }

        /// <summary>
        /// Only this method and CompleteDeserialization replace an existing cache;
        /// GenerateMonteCarloSamplesIfNeeded never overwrites one.
        /// </summary>
        public void ResetMonteCarloSamples()
        {
            this.monteCarloSamples = null;
        }

        public void GenerateMonteCarloSamplesIfNeeded()
        {
            // Fills the cache once, and only for green uncertain parameters that are ready for
            // Monte Carlo sampling. A custom continuous prior generates all NMonteCarloSamples
            // values in one call; otherwise each of the 65000 values is drawn separately from one
            // shared random source. All other parameters keep a null cache.
            if (this.monteCarloSamples is null && this.IsGreenUncertainParameter && this.CheckIsReadyForMonteCarloSampling())
            {
                Random rng = RandomService.NextRandom();

                if (this.source == ParSource.ContinuousDouble)
                {
                    if (this.data.ContinuousDouble.PriorDistribution is CustomDistributionContinuous custom)
                    {
                        this.monteCarloSamples = custom.GenerateSamples(rng, NMonteCarloSamples);
                        return;
                    }
                }

                this.monteCarloSamples = new double[NMonteCarloSamples];
                for (int i = 0; i < NMonteCarloSamples; i++)
                {
                    this.monteCarloSamples[i] = this.generateMonteCarloSample(rng);
                }
            }
        }

        /// <summary>
        /// Draws from the continuous prior distribution or from the discrete prior probabilities.
        /// Discrete texts are stored as their numerical value, so the cache holds only numbers.
        /// Inactive parameters and other sources give NaN.
        /// </summary>
        private double generateMonteCarloSample(Random random)
        {
            if (this.active)
            {
                switch (this.source)
                {
                    case ParSource.ContinuousDouble:
                        return this.data.ContinuousDouble.GenerateSample(ContinuousParSampling.ContinuousPriorDistribution, random);
                    case ParSource.DiscreteDouble:
                        return this.data.DiscreteDoubles.CmostGenerateSample(DiscreteParSampling.HonorPriorDistribution, random).DoubleValue;
                    case ParSource.DiscreteInteger:
                        return this.data.DiscreteIntegers.CmostGenerateSample(DiscreteParSampling.HonorPriorDistribution, random).IntegerValue;
                    case ParSource.DiscreteText:
                        return this.data.DiscreteTexts.CmostGenerateSample(DiscreteParSampling.HonorPriorDistribution, random).NumericalValue;
                    default:
                        return double.NaN;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Active parameters hand the current Source to Data, so the perturbation follows the data
        /// kind in use. Inactive parameters stay at their default value.
        /// </summary>
        public string Perturbate(string? oldValueString, Random random)
        {
            if (this.active)
            {
                return this.Data.Perturbate(this.source, oldValueString, random);
            }

            return defaultValue;
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Re-raises any property change inside ParameterData as a Data change on this parameter,
        /// so listeners of the parameter see edits to its nested data.
        /// </summary>
        private void data_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            this.notifyPropertyChanged<ParameterData>(() => this.Data);
        }
        #endregion

        #region private member functions
        /// <summary>
        /// Ordinal comparison of names, usable as a Comparison&lt;Parameter&gt; for sorting.
        /// CompareTo, by contrast, is culture-sensitive.
        /// </summary>
        public static int CompareParametersByName(Parameter par1, Parameter par2)
        {
            return string.Compare(par1.Name, par2.Name, StringComparison.Ordinal);
        }
        #endregion //private member functions
    }
}
