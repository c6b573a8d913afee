using System;
using System.ComponentModel;
using System.Globalization;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Defines the allowed range of a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RangeAttribute : CmostValidationAttribute
    {
        /// <summary>
        /// Creates a new RangeAttribute class with the ErrorMessage
        /// containing some text about what fields are out of range.
        /// </summary>
        protected RangeAttribute()
        {
            // The placeholders are {0} name, {1} rejected value, {2} minimum and {3} maximum.
            ErrorMessageString = "The value given for {0} [{1}] should be between {2} and {3}";
        }

        /// <summary>
        /// Creates a Range based on min and max double values. The OperandType
        /// of this attribute will be a double type.
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        public RangeAttribute(double min, double max)
            : this()
        {
            Minimum = min;
            Maximum = max;
            OperandType = typeof(double);
        }

        /// <summary>
        /// Creates a Range based on min and max int values. The OperandType
        /// of this attribute will be an int type.
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        public RangeAttribute(int min, int max)
            : this()
        {
            Minimum = min;
            Maximum = max;
            // Minimum stays a boxed int. SetupConversion picks its branch from the runtime type of
            // Minimum, so the int branch is used and OperandType is not consulted.
            OperandType = typeof(double);
        }

        /// <summary> 
        /// Constructor that accepts minimum and maximum values that are strings.
        /// </summary>
        /// <param name="minimum">The minimum allowable value.</param>
        /// <param name="maximum">The maximum allowable value.</param>
        /// <param name="type">The type that contains operand type for the valid range</param>
        /// <exception cref="InvalidOperationException">is thrown when the OperandType does not implement IComparable interface.</exception>
        public RangeAttribute(Type type, string minimum, string maximum)
            : this()
        {
            // The strings are parsed by the TypeConverter of the given type on the first
            // validation, not here. Invalid bounds surface only at that point.
            OperandType = type;
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>
        /// Gets the minimum allowable value.
        /// </summary>
        public object Minimum { get; protected set; }

        /// <summary>
        /// Gets the maximum allowable value.
        /// </summary>
        public object Maximum { get; protected set; }

        /// <summary>
        /// The OperandType of the Minimum and Maximum values
        /// </summary>
        public Type OperandType { get; protected set; }
        
        /// <summary>
        /// The conversion process to convert strings into the
        /// OperandType
        /// </summary>
        private Func<object, object> Conversion { get; set; }

        /// <summary>
        /// This override includes information about the minimum and maximum
        /// values and what the value in error was.
        /// </summary>
        /// <param name="name">the field that was in error</param>
        /// <param name="value">the value that was not valid</param>
        /// <returns>An instance of the formatted error message.</returns>
        public override string FormatErrorMessage(string name, object value)
        {
            // Conversion is set up first so that Minimum and Maximum already hold typed values
            // when they are placed into the message.
            SetupConversion();
            return string.Format(CultureInfo.CurrentCulture,
                ErrorMessageString, name, value, Minimum,
                Maximum);
        }

        /// <summary>
        /// Validates the current value to see if it fits inside
        /// the range
        /// </summary>
        /// <param name="value">the value to check</param>
        /// <param name="context">the context the value is located in</param>
        /// <returns>the result of the validation</returns>
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            // delay validation until we can attempt conversions 
            // and parse the strings into OperandTypes
            SetupConversion();

            // Null passes; pair this attribute with Required if a value is mandatory.
            if (value == null)
            {
                return ValidationResult.Success;
            }

            var strValue = value as string;
            // The empty string passes for the same reason.
            if (strValue != null && string.IsNullOrEmpty(strValue))
            {
                // nothing should have already been validated by a required
                // attribute if need be
                return ValidationResult.Success;
            }

            object val = null;
            try
            {
                // Format, cast and not-supported failures, and a type converter's refusal, are turned
                // into results, and an overflow, such as "99999999999" in the int branch, into the
                // out-of-range result.
                // Convert.ToInt32 rounds half to even, so 2.5 is compared as 2.
                val = Conversion(value);
            }
            catch (FormatException)
            {
                return new ValidationResult("Could not convert value [{0}]", new object[] { value });
            }
            catch (InvalidCastException)
            {
                return new ValidationResult("Could not convert value [{0}]", new object[] { value });
            }
            catch (NotSupportedException)
            {
                return new ValidationResult("Could not convert value [{0}]", new object[] { value });
            }
            catch (OverflowException)
            {
                return new ValidationResult(FormatErrorMessage(context.DisplayName, value));
            }
            catch (ArgumentException)
            {
                return new ValidationResult("Could not convert value [{0}]", new object[] { value });
            }

            var min = (IComparable)Minimum;
            var max = (IComparable)Maximum;
            // Both bounds are inclusive: for 1..10, both 1 and 10 pass.
            if (min.CompareTo(val) <= 0 && max.CompareTo(val) >= 0)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(FormatErrorMessage(context.DisplayName, value));
        }

        /// <summary>
        /// Sets the values and conversion function based on the types of minimum/maximum.
        /// </summary>
        /// <param name="minimum">the minimum value</param>
        /// <param name="maximum">the maximum value</param>
        /// <param name="conversion">the conversion function for the current type</param>
        private void Initialize(IComparable minimum, IComparable maximum, Func<object, object> conversion)
        {
            // Equal bounds are allowed, which makes a range that accepts a single value.
            if (minimum.CompareTo(maximum) > 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                    "Minimum is larger than Maximum",
                    maximum, minimum));
            }
             
            Minimum = minimum;
            Maximum = maximum;
            Conversion = conversion;
        }

        /// <summary>
        /// sets up the min, max, and conversion function based on the operand type
        /// </summary>
        private void SetupConversion()
        {
            //  this method is called every time the properties are validated, so 
            //  we only need to set things up once. This could be moved to the constructor,
            //  but that requires that OperandType is set before the constructor used (not guaranteed)
            //  or this gets pulled out into its own method and all implementors need to call.
            //  This way it just works.
            if (Conversion == null)
            {
                // This block runs only while Conversion is null. Afterwards, later assignments to
                // Minimum and Maximum are compared as they are, using the conversion chosen here.
                object minimum = Minimum;
                object maximum = Maximum;
                if (minimum == null || maximum == null)
                {
                    throw new InvalidOperationException("Range attribute must set Min and Max");
                }

                // The branch is chosen from the runtime type of Minimum. Casting Maximum to that
                // same type throws InvalidCastException if the two types differ.
                Type minimumType = minimum.GetType();
                if (minimumType == typeof(int))
                {
                    Initialize((int)minimum, (int)maximum,
                        (v) => Convert.ToInt32(v, CultureInfo.InvariantCulture));
                }
                else if (minimumType == typeof(double))
                {
                    Initialize((double)minimum, (double)maximum,
                        (v) => Convert.ToDouble(v, CultureInfo.InvariantCulture));
                }
                else if (minimumType == typeof(DateTime))
                {
                    Initialize((DateTime)minimum, (DateTime)maximum,
                        (v) => Convert.ToDateTime(v, CultureInfo.InvariantCulture));
                }
                else
                {
                    Type type = this.OperandType;
                    if (type == null)
                    {
                        throw new InvalidOperationException("Range attribute must set operand type");
                    }

                    if (!typeof(IComparable).IsAssignableFrom(type))
                    {
                        throw new InvalidOperationException("Range attribute can only compare IComparable objects");
                    }

                    TypeConverter converter = TypeDescriptor.GetConverter(type);

                    // In this branch Minimum and Maximum must be strings, because they are parsed
                    // with the converter.
                    var min = (IComparable)converter.ConvertFromString((string)minimum);
                    var max = (IComparable)converter.ConvertFromString((string)maximum);

                    // Values already of the operand type are passed through without conversion.
                    Func<object, object> conversion = (value) => value != null && value.GetType() == type ? value : converter.ConvertFrom(value);

                    Initialize(min, max, conversion);

                }

            }
        }
    }
}
