using System;
using System.Linq;
using cmostx.connections.legacy;
using cmostx.connections.shared;

namespace CForce2.Engine.Controller
{
    /// <summary>
    /// The controller's own units and conversions between unit strings. Factors come from the unit
    /// table of UnitConversions, matched ignoring case; "pa" is added here since that table starts
    /// at kPa. As in UnitConversions, a unit found nowhere converts with factor 1.
    /// </summary>
    public static class CONSTS
    {
        public const string cfPUnit = "kPa";
        public const string cfTUnit = "C";
        public const string cfSTGUnit = "m3/day";

        // UnitConversions dimensions: pressure, length, mass, well gas volume, property volume,
        // well liquid volume, well rate time, time.
        private static readonly sbyte[] compoundDims = { 3, 4, 7, 12, 5, 11, 13, 1 };

        /// <summary>
        /// Gain and offset of a unit against its dimension's reference unit (kPa, C, m, kg, m3, day).
        /// </summary>
        private static (double gain, double offset) factor(string unit, params sbyte[] dims)
        {
            unit = unit?.Trim();
            if (string.Equals(unit, "pa", StringComparison.OrdinalIgnoreCase))
                return (0.001, 0);
            foreach (sbyte dim in dims)
            {
                UnitConversions.GetConversionFactor(dim, unit, out double gain, out double offset);
                if (gain != 1 || offset != 0)
                    return (gain, offset);
            }
            return (1, 0);
        }

        /// <summary>
        /// A compound unit such as "kg/m/s/pa": the first part over all the others.
        /// </summary>
        private static double compoundFactor(string unit)
        {
            var parts = unit.Split('/').Select(u => factor(u, compoundDims).gain).ToList();
            return parts.Skip(1).Aggregate(parts[0], (f, p) => f / p);
        }

        public static double singlePressureConversion(double v, string fromUnit, string toUnit)
        {
            return v * factor(fromUnit, 3).gain / factor(toUnit, 3).gain;
        }

        public static double singleTemperatureConversion(double v, string fromUnit, string toUnit)
        {
            var from = factor(fromUnit, 2);
            var to = factor(toUnit, 2);
            return (v * from.gain + from.offset - to.offset) / to.gain;
        }

        public static double multiUnitConversion(double v, string fromUnit, string toUnit)
        {
            return v * compoundFactor(fromUnit) / compoundFactor(toUnit);
        }

        public static double vRateConversion(double v, string fromVol, string fromTime, string toVol, string toTime)
        {
            return multiUnitConversion(v, fromVol + "/" + fromTime, toVol + "/" + toTime);
        }

        /// <summary>
        /// The length v given in unit, in metres.
        /// </summary>
        public static double lenToMFactor(in double v, in string unit)
        {
            return v * factor(unit, 4).gain;
        }

        public static string GetFirstQuotedString(this string line)
        {
            return DatasetReader.GetFirstQuotedString(line);
        }
    }
}
