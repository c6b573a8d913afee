/*
 * Converts ContinuousParSampling values to descriptive labels for display, and converts those
 * labels back into values. The label table is static and filled once, by the first constructor
 * call made with ContinuousParSampling as its enum type. Later instances reuse that table.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Globalization;

namespace cmostx.connections.shared
{
    public class ContinuousParSamplingConverter: EnumConverter
    {
        private static readonly Dictionary<ContinuousParSampling, string> map = new Dictionary<ContinuousParSampling, string>();

        public ContinuousParSamplingConverter(Type enumType): base(enumType)
        {
            if (enumType != typeof(ContinuousParSampling) || map.Count != 0) return;
            map.Add(ContinuousParSampling.PredefinedLevels, @"Discrete Sampling Using Pre-defined Levels");
            map.Add(ContinuousParSampling.ContinuousUniform, @"Continuous Uniform Sampling within the Data Range");
            map.Add(ContinuousParSampling.ContinuousPriorDistribution, @"Continuous Sampling Using Prior Distribution");
        }

        /// <summary>
        /// Only a ContinuousParSampling value converted to string uses the table. Every other
        /// request goes to EnumConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is ContinuousParSampling valueAsEnum)
            {
                if (destinationType == typeof(string))
                {
                    return map[valueAsEnum];
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Labels are matched exactly by a linear search. A string matching no label is handed
            // to EnumConverter, which can still parse member names.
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
