/*
 * Reads the StandardDistributions property of the object being edited through TypeDescriptor,
 * offers its items as the only choices, and turns a chosen name back into the first item whose
 * ToString matches it; expanding the chosen prior to edit its parameters comes from
 * ExpandableObjectConverter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SYVOLIA.CmostPlus.MathPlus
{
    /// <summary>
    /// Lets an editor pick a prior from the owner's StandardDistributions list by name and expand
    /// it to edit its parameters.
    /// </summary>
    public class ProbabilityDistributionConverter : ExpandableObjectConverter
    {
        private static IEnumerable standardDistributions(ITypeDescriptorContext context)
        {
            // Null when there is no instance, no such property, or a value that is not
            // IEnumerable, which switches the choice list off.
            return context?.Instance == null ? null
                : TypeDescriptor.GetProperties(context.Instance)["StandardDistributions"]?.GetValue(context.Instance) as IEnumerable;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => standardDistributions(context) != null;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(standardDistributions(context)?.Cast<object>().ToArray() ?? new object[0]);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string name)
            {
                // Returns the list item itself, so parameter edits change that item; an unknown
                // name gives null.
                return standardDistributions(context)?.Cast<ProbabilityDistribution>().FirstOrDefault(d => d.ToString() == name);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
