/*
 * Shows WorkPlans values as readable text and turns that text back into the value. It falls back
 * to the standard enum conversion for anything else.
 */
using System.ComponentModel;
using System.Globalization;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;

    public class WorkPlansConverter : EnumConverter
    {
        /// <summary>
        /// Static, so all instances share one table, filled by the first constructor that is given
        /// the WorkPlans type.
        /// </summary>
        private static readonly Dictionary<WorkPlans, string> map = new();

        public WorkPlansConverter(Type enumType) : base(enumType) {
            if (enumType == typeof(WorkPlans) && map.Count == 0) {
                map.Add(WorkPlans.AllTime, "All Time");
                map.Add(WorkPlans.EveningsWeekends, "Evenings and Weekends");
                map.Add(WorkPlans.Weekends, "Weekends");
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture,
            object value, Type destinationType) {
            if (value is WorkPlans plan) {
                if (destinationType == typeof(string)) {
                    return map[plan];
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value) {
            // Matching is exact and case-sensitive against the display texts; other strings, such
            // as the enum member name, go to the base converter.
            if (value is string v) {
                foreach (var key in map.Keys) {
                    if (map[key] == v) {
                        return key;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
