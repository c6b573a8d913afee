/*
 * Type converter that turns DateTime values into ISO-style text through CmostToIsoFormat and
 * leaves every other conversion to DateTimeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SYVOLIA.CmostPlus.Basics
{
    public class IsoDateTimeConverter : DateTimeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            // Only a DateTime converted to string is intercepted, and the culture argument is not
            // used for it; any other value or target goes to the base converter.
            if (value is DateTime dateTime && destinationType == typeof(string))
            {
                return dateTime.CmostToIsoFormat(false);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
