/*
 * Converts DiscreteParSampling values to descriptive labels for display, and converts those labels
 * back into values. The static label table is filled only by the first constructor call whose enum
 * type is DiscreteParSampling. Instances built later, or for another type, leave the table as it
 * is.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Globalization;

namespace cmostx.connections.shared
{
    public class DiscreteParSamplingConverter: EnumConverter
    {
        private static readonly Dictionary<DiscreteParSampling, string> map = new Dictionary<DiscreteParSampling, string>();

        public DiscreteParSamplingConverter(Type enumType): base(enumType)
        {
            if (enumType != typeof(DiscreteParSampling) || map.Count != 0) return;
            map.Add(DiscreteParSampling.EqualProbable, @"Treat Discrete Values Equally Probable");
            map.Add(DiscreteParSampling.HonorPriorDistribution, @"Honour Prior Distribution of Discrete Values");
        }

        /// <summary>
        /// Only a DiscreteParSampling value converted to string is looked up in the table. Anything
        /// else falls through to EnumConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is DiscreteParSampling valueAsEnum)
            {
                if (destinationType == typeof(string))
                {
                    return map[valueAsEnum];
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Display labels are matched exactly, key by key. An unmatched string goes to
        /// EnumConverter, which can still parse member names.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                foreach (var key in map.Keys)
                {
                    if (map[key] == s)
                    {
                        return key;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
