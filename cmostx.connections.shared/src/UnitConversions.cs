/*
 * Converts numeric values between the SI, Field and Lab working unit systems and builds display
 * strings for their units. A quantity is described by a list of signed dimension codes from 1 to
 * 21, where a negative code puts that dimension in the denominator. For each code, the chosen
 * system's list supplies a unit name, and the static conversion table supplies a gain and offset
 * that take that unit to the dimension's base unit. GetGainAndOffset combines the source and
 * target factors into one linear map, and ConvertValue applies it. All lists are filled once by
 * the static constructor; SetCustomUnit and SetCustomUnitsBasedOn later add to or edit
 * CustomUnits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cmostx.connections.shared
{
    public class UnitConversions
    {
        #region Enums

        /// <summary>
        /// Tells the multi-code loops whether a code's factor multiplies the running gains
        /// (positive code) or divides them (negative code).
        /// </summary>
        internal enum FactorType
        {
            Nominator,
            Denominator
        }

        #endregion

        #region Const Variables

        /// <summary>
        /// Code of the last dimension, which is also the count of DimensionNames. Only the cm2/s
        /// conversion row uses it, and ValidateDimensionArgument caps lookups through the unit
        /// lists at 21.
        /// </summary>
        private const int NumDim = 22;
        /// <summary>
        /// Initial capacity for unitConversionTable; the list still grows if more rows are added.
        /// </summary>
        private const int NumUnitConversionTable = 111;

        #endregion

        #region Static Private Variables

        /// <summary>
        /// Indexed by dimension code minus one, so code 1 is Time and code 21 is Temperature
        /// Difference. SetCustomUnit also takes the name for new custom entries from here.
        /// </summary>
        private static readonly string[] DimensionNames =
        {
            "Time", "Temperature", "Pressure", "Length", "Property Volume", "Permeability", "Mass", "Molar Mass",
            "Viscosity", "Energy", "Well Liquid Volume", "Well Gas Volume", "Well Rate Time", "Interfacial Tension",
            "Electrical Current", "Electrical Power", "Electrical Potential", "Electrical Resistance",
            "Electrical Conductivity", "Electrical Energy", "Temperature Difference",
            "Diffusion/Dispersion Coeff."
        };

        #endregion

        #region Static Public Variables

        /// <summary>
        /// Dimensionality list holding the single code 4, the Length dimension, in the form that
        /// the conversion and unit-string methods take.
        /// </summary>
        public static readonly List<sbyte> DistanceDims = new() {4};

        #endregion

        #region Static Private Variables  

        /// <summary>
        /// Per-system unit lists that hold, for each dimension code, the unit name shown to users.
        /// The SI, Field and Lab lists are filled once in the static constructor, and CustomUnits
        /// starts empty. The 21 is only an initial capacity.
        /// </summary>
        private static readonly List<UnitInfo> SiUnitsConversionTableUsed = new(21);
        private static readonly List<UnitInfo> SIUnits = new(21);
        private static readonly List<UnitInfo> FieldUnits = new(21);
        private static readonly List<UnitInfo> LabUnits = new(21);
        private static readonly List<UnitInfo> CustomUnits = new(21);
        /// <summary>
        /// Rows of dimension code, unit name, gain and offset. Each row takes a value in that unit
        /// to the dimension's base unit, which is the row with gain 1 and offset 0, as base = value
        /// * gain + offset. GetConversionFactor searches it.
        /// </summary>
        private static readonly List<UnitConversionInfo> unitConversionTable = new(NumUnitConversionTable);

        #endregion

        #region Static Constructor

        /// <summary>
        /// Runs once before the first use of the class and fills every static list, so all public
        /// methods see complete tables. The order does not matter, because no initializer reads
        /// another list.
        /// </summary>
        static UnitConversions()
        {
            InitializeSiUnitsConversionTableUsed();
            InitializeSiUnits();
            InitializeFieldUnits();
            InitializeLabUnits();
            InitializeUnitConversionTable();
        }

        #endregion

        #region Static Public Methods

        /// <summary>
        ///     Converts a numeric value from one units to another and returns the converted value
        ///     along with the unit string. It accepts an array of dimensions to be passed in along
        ///     with source and destination units.
        /// </summary>
        /// <typeparam name="T">Numeric data type: Currently supported: double, float, int, decimal</typeparam>
        /// <param name="value">Data value to be converted</param>
        /// <param name="dimensionality">Dimensions of the value to be converted</param>
        /// <param name="fromUnit">The unit system that the the value is currently in</param>
        /// <param name="toUnit">The unit system that the value is to be converted to</param>
        /// <param name="unitString">Reference to a string variable that will be populated with converted unit string</param>
        /// <returns>The converted value</returns>
        public static T ConvertValue<T>(T value, List<sbyte> dimensionality, WorkingUnits fromUnit, WorkingUnits toUnit,
            out string unitString) where T : IConvertible
        {
            // Only these four types pass. Any other IConvertible, such as long, throws at run
            // time, because the generic constraint cannot exclude it.
            if (typeof(T) != typeof(double) && typeof(T) != typeof(float) &&
                typeof(T) != typeof(int) && typeof(T) != typeof(decimal))
            {
                throw new ArgumentException(@"Value has to be numerical", nameof(value));
            }

            double gain, offset;
            GetGainAndOffset(dimensionality, fromUnit, toUnit, out gain, out offset, out unitString);
            // The value goes through its invariant-culture text to a double, becomes value * gain
            // + offset, and is changed back to T. For int, Convert rounds the result: 10 psi
            // converted from Field to SI gives 68.94757 and returns 69. A result outside T's range
            // throws OverflowException.
            return (T) Convert.ChangeType(
                (double.Parse(value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), System.Globalization.NumberFormatInfo.InvariantInfo) * gain) + offset,
                typeof(T));
        }

        /// <summary>
        /// Same conversion as the overload above, but it uses the GetGainAndOffset overload that
        /// builds no unit string.
        /// </summary>
        public static T ConvertValue<T>(T value, List<sbyte> dimensionality, WorkingUnits fromUnit, WorkingUnits toUnit)
            where T : IConvertible
        {
            if (typeof(T) != typeof(double) && typeof(T) != typeof(float) &&
                typeof(T) != typeof(int) && typeof(T) != typeof(decimal))
            {
                throw new ArgumentException(@"Value has to be numerical", nameof(value));
            }

            double gain, offset;
            GetGainAndOffset(dimensionality, fromUnit, toUnit, out gain, out offset);
            return (T) Convert.ChangeType(
                (double.Parse(value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), System.Globalization.NumberFormatInfo.InvariantInfo) * gain) + offset,
                typeof(T));
        }

        /// <summary>
        ///     Returns gain and offset needed to convert a value from one units system to another, along with the unit
        ///     string of the converted value
        /// </summary>
        /// <param name="dimensionality">Dimensions of the value to be converted</param>
        /// <param name="fromUnit">The unit system that the the value is currently in</param>
        /// <param name="toUnit">The unit system that the value is to be converted to</param>
        /// <param name="gain">The linear factor to multiply the value with</param>
        /// <param name="offset">The offset to add to the value after it has been multipled by the gain</param>
        /// <param name="unitString">Reference to a string variable that will be populated with converted unit string</param>
        public static void GetGainAndOffset(List<sbyte> dimensionality, WorkingUnits fromUnit, WorkingUnits toUnit,
            out double gain, out double offset, out string unitString)
        {
            // The defaults give the identity map and an empty unit string, which are returned
            // unchanged for a null or empty dimensionality.
            gain = 1.0;
            offset = 0.0;
            unitString = string.Empty;

            if (dimensionality == null || dimensionality.Count == 0)
            {
                return;
            }

            var fromConversionGain = 1.0;
            var fromConversionOffset = 0.0;
            var toConversionGain = 1.0;
            var toConversionOffset = 0.0;

            sbyte dim;
            var invertDim = false;
            string fromUnitString, toUnitString;

            // A single code may carry a temperature offset, so this branch keeps the offsets that
            // the multi-code branch drops.
            if (dimensionality.Count == 1)
            {
                dim = dimensionality[0];
                // A negative code means the reciprocal of the dimension, so -4 is per unit length.
                invertDim = dim < 0;

                if (dim < 0)
                {
                    dim *= -1;
                }

                // Unit names for the code in each system. An out-of-range code throws
                // ArgumentOutOfRangeException here, before any table lookup.
                fromUnitString = GetOutputUnitString(dim, fromUnit);
                toUnitString = GetOutputUnitString(dim, toUnit);
                // Each factor maps its unit to the base unit. A unit name with no row for this
                // dimension gets gain 1 and offset 0.
                GetConversionFactor(dim, fromUnitString, out fromConversionGain, out fromConversionOffset);
                GetConversionFactor(dim, toUnitString, out toConversionGain, out toConversionOffset);

                // The unit text is the target system's name; for a negative code it becomes, for
                // example, '1 / m'.
                unitString = toUnitString;

                if (invertDim)
                {
                    // For a reciprocal the gains swap direction. For 1/ft to 1/m (Field to SI),
                    // the from gain is 1/0.3048 = 3.2808 and the to gain is 1, so 1 per ft becomes
                    // 3.2808 per m.
                    fromConversionGain = 1 / fromConversionGain;
                    toConversionGain = 1 / toConversionGain;
                    unitString = "1 / " + unitString;
                }

                // This gain and offset follow from base = v * fromGain + fromOffset and result =
                // (base - toOffset) / toGain. From Field to SI temperature, F has gain 0.5556 and
                // offset -17.778 while C has 1 and 0, so 212 F gives 212 * 0.5556 - 17.778 = 100
                // C. From SI to Field the result is gain 1.8 and offset 32.
                gain = fromConversionGain / toConversionGain;
                offset = (fromConversionOffset - toConversionOffset) / toConversionGain;
            }
            else //dimensionality.Count > 1
            {
                //if any of the dimensions is a temperature, the value is left unconverted
                if (dimensionality.Aggregate(false, (current, d) => current || d == 2 || d == -2))
                {
                    gain = 1.0;
                    offset = 0.0;
                    return;
                }

                // A product of several factors has no single offset to carry, so the combined map
                // is purely a gain. Offsets from the table are read but not applied.
                offset = 0.0;
                gain = 1.0;

                // Running products of the source and target factors: numerator factors multiply in
                // and denominator factors divide out.
                var fromGain = 1.0;
                var toGain = 1.0;

                var factorType = FactorType.Nominator;
                // Separator placed before the next unit name. It is empty before the first name, '
                // / ' before every denominator unit, and a space before a numerator unit after the
                // first. It is reset to a space after each code.
                var connector = "";

                // Codes are processed in list order, which sets the order of units in the text;
                // the gain does not depend on that order.
                foreach (var dimensionCode in dimensionality)
                {
                    dim = dimensionCode;
                    factorType = FactorType.Nominator;
                    if (dim < 0)
                    {
                        dim *= -1;
                        factorType = FactorType.Denominator;
                        connector = " / ";
                    }

                    // A leading denominator needs a numerator, so the string starts as '1', and
                    // {-1, 4} in SI becomes '1 / day m'.
                    if (unitString == "" && factorType == FactorType.Denominator)
                    {
                        unitString = "1";
                    }

                    fromUnitString = GetOutputUnitString(dim, fromUnit);
                    toUnitString = GetOutputUnitString(dim, toUnit);

                    // For {11, -13} in SI the string grows from 'm3' to 'm3 / day'.
                    unitString = unitString + connector + toUnitString;

                    GetConversionFactor(dim, fromUnitString, out fromConversionGain, out fromConversionOffset);
                    GetConversionFactor(dim, toUnitString, out toConversionGain, out toConversionOffset);

                    // For {11, -13} from Field to SI, fromGain = 0.1589873 / 1 (bbl per day) and
                    // toGain = 1 / 1 (m3 per day). The gain is therefore 0.1589873, and 100
                    // bbl/day becomes about 15.9 m3/day.
                    switch (factorType)
                    {
                        case FactorType.Nominator:
                            fromGain *= fromConversionGain;
                            toGain *= toConversionGain;
                            break;
                        case FactorType.Denominator:
                            fromGain /= fromConversionGain;
                            toGain /= toConversionGain;
                            break;
                    }

                    // After the first code, a following numerator is joined by a space, so {3, 4}
                    // in SI gives 'kPa m'.
                    connector = " ";
                }

                // The combined gain is the ratio of the two products, the same rule as the
                // single-code case but without the offset term.
                gain = fromGain / toGain;
            }
        }

        /// <summary>
        /// Same computation as the overload above, without building a unit string. Any change to
        /// the gain and offset rules has to be made in both overloads.
        /// </summary>
        public static void GetGainAndOffset(List<sbyte> dimensionality, WorkingUnits fromUnit, WorkingUnits toUnit,
            out double gain, out double offset)
        {
            gain = 1.0;
            offset = 0.0;

            if (dimensionality == null || dimensionality.Count == 0)
            {
                return;
            }

            var fromConversionGain = 1.0;
            var fromConversionOffset = 0.0;
            var toConversionGain = 1.0;
            var toConversionOffset = 0.0;

            sbyte dim;
            var invertDim = false;
            string fromUnitString, toUnitString;

            // The single-code case keeps temperature offsets and inverts both gains for a negative
            // code, as in the overload above.
            if (dimensionality.Count == 1)
            {
                dim = dimensionality[0];
                invertDim = dim < 0;

                if (dim < 0)
                {
                    dim *= -1;
                }

                fromUnitString = GetOutputUnitString(dim, fromUnit);
                toUnitString = GetOutputUnitString(dim, toUnit);
                GetConversionFactor(dim, fromUnitString, out fromConversionGain, out fromConversionOffset);
                GetConversionFactor(dim, toUnitString, out toConversionGain, out toConversionOffset);

                if (invertDim)
                {
                    fromConversionGain = 1 / fromConversionGain;
                    toConversionGain = 1 / toConversionGain;
                }

                gain = fromConversionGain / toConversionGain;
                offset = (fromConversionOffset - toConversionOffset) / toConversionGain;
            }
            else //dimensionality.Count > 1
            {
                //if any of the dimensions is a temperature, the value is left unconverted
                if (dimensionality.Aggregate(false, (current, d) => current || d == 2 || d == -2))
                {
                    gain = 1.0;
                    offset = 0.0;
                    return;
                }

                // Multi-code results carry no offset, only the ratio of the gain products.
                offset = 0.0;
                gain = 1.0;

                var fromGain = 1.0;
                var toGain = 1.0;

                // Only the multiply-or-divide choice is tracked here, since no unit text is built.
                var factorType = FactorType.Nominator;

                foreach (var dimensionCode in dimensionality)
                {
                    dim = dimensionCode;
                    factorType = FactorType.Nominator;
                    if (dim < 0)
                    {
                        dim *= -1;
                        factorType = FactorType.Denominator;
                    }

                    fromUnitString = GetOutputUnitString(dim, fromUnit);
                    toUnitString = GetOutputUnitString(dim, toUnit);

                    GetConversionFactor(dim, fromUnitString, out fromConversionGain, out fromConversionOffset);
                    GetConversionFactor(dim, toUnitString, out toConversionGain, out toConversionOffset);

                    switch (factorType)
                    {
                        case FactorType.Nominator:
                            fromGain *= fromConversionGain;
                            toGain *= toConversionGain;
                            break;
                        case FactorType.Denominator:
                            fromGain /= fromConversionGain;
                            toGain /= toConversionGain;
                            break;
                    }
                }

                gain = fromGain / toGain;
            }
        }

        /// <summary>
        /// Builds the same unit text that the string-returning GetGainAndOffset produces for the
        /// target system, without computing factors. It returns an empty string for null or empty
        /// input, and for any list of more than one code that includes temperature code 2 or -2.
        /// </summary>
        public static string GetUnitString(List<sbyte> dimensionality, WorkingUnits unitSystem)
        {
            string unitString = string.Empty;

            if (dimensionality == null || dimensionality.Count == 0)
            {
                return unitString;
            }

            sbyte dim;
            bool invertDim;

            // For one code it returns the system's unit name, prefixed with '1 / ' when the code
            // is negative, so -1 in Lab gives '1 / min'.
            if (dimensionality.Count == 1)
            {
                dim = dimensionality[0];
                invertDim = dim < 0;

                if (dim < 0)
                {
                    dim *= -1;
                }

                unitString = GetOutputUnitString(dim, unitSystem);

                if (invertDim)
                {
                    unitString = "1 / " + unitString;
                }

                return unitString;
            }

            //dimensionality.Count > 1
            //if any of the dimensions is a temperature, no unit string is built
            if (dimensionality.Aggregate(false, (current, d) => current || d == 2 || d == -2))
            {
                // Temperature among several codes yields no text, which matches the unconverted
                // value and empty string returned by GetGainAndOffset in that case.
                return unitString;
            }

            FactorType factorType;
            // Separators follow the loop in GetGainAndOffset: ' / ' before each denominator unit,
            // a space before a later numerator unit, and nothing before the first.
            var connector = "";

            foreach (var dimensionCode in dimensionality)
            {
                dim = dimensionCode;
                factorType = FactorType.Nominator;
                if (dim < 0)
                {
                    dim *= -1;
                    factorType = FactorType.Denominator;
                    connector = " / ";
                }

                if (unitString == "" && factorType == FactorType.Denominator)
                {
                    unitString = "1";
                }

                var toUnitString = GetOutputUnitString(dim, unitSystem);

                unitString = unitString + connector + toUnitString;

                connector = " ";
            }

            return unitString;
        }

        /// <summary>
        /// Takes a signed code and names its dimension. The sign is dropped, so -3 and 3 both give
        /// 'Pressure', and a code of 0 or beyond ±21 throws.
        /// </summary>
        public static string GetUnitName(sbyte dim)
        {
            dim = ValidateDimensionArgument(dim);

            // Codes 1 to 21 index the first 21 names; the 22nd name is never returned here.
            return DimensionNames[dim - 1];
        }

        /// <summary>
        /// Stores one unit name as both the output and internal unit of a code in CustomUnits. The
        /// first entry with that code is updated in place; if none exists, a new entry named from
        /// DimensionNames is appended. A negative code is treated as its absolute value.
        /// </summary>
        public static void SetCustomUnit(sbyte dim, string unit)
        {
            dim = ValidateDimensionArgument(dim);

            var found = false;
            foreach (var item in CustomUnits)
            {
                if (item == null || item.Dim != dim)
                {
                    continue;
                }

                // Both fields get the same name, so after this call the entry's internal and
                // output units agree.
                item.OutputUnit = unit;
                item.InternalUnit = unit;
                found = true;
                break;
            }

            if(!found)
            {
                CustomUnits.Add(new UnitInfo(dim, DimensionNames[dim - 1], unit, unit));
            }
        }

        /// <summary>
        /// Looks up the OutputUnit of a code in the SI, Field or Lab list chosen by us, and the
        /// first entry with the code's absolute value wins. A negative code gets a '1 / ' prefix
        /// only when a non-blank unit was found, so a missing entry returns an empty string rather
        /// than '1 / '.
        /// </summary>
        public static string GetUnitString(sbyte dim, WorkingUnits us)
        {
            string unitString = string.Empty;
            var positiveDim = ValidateDimensionArgument(dim);
            foreach (var item in GetUnitsBasedOnUnitSystem(us))
            {
                if (item == null || item.Dim != positiveDim)
                {
                    continue;
                }

                unitString = item.OutputUnit;
                break;
            }

            if (dim < 0 && !string.IsNullOrWhiteSpace(unitString))
            {
                unitString = "1 / " + unitString;
            }

            return unitString;
        }

        /// <summary>
        /// Copies every non-null entry of the chosen system list into CustomUnits, keeping the
        /// internal and output units. Entries are appended without checking for codes already
        /// present, so calling it twice leaves two entries per code, and SetCustomUnit then updates
        /// only the first.
        /// </summary>
        public static void SetCustomUnitsBasedOn(WorkingUnits us)
        {
            foreach (var item in GetUnitsBasedOnUnitSystem(us))
            {
                if(item == null)
                {
                    continue;
                }
                CustomUnits.Add(new UnitInfo(item.Dim, item.DimName, item.InternalUnit, item.OutputUnit));
            }
        }

        /// <summary>
        /// Returns the stored list itself for the chosen system, not a copy, so a caller that
        /// changes it changes what every later lookup sees.
        /// </summary>
        public static List<UnitInfo> GetUnitInfos(WorkingUnits us)
        {
            return GetUnitsBasedOnUnitSystem(us);
        }

        #endregion

        #region Static Private Methods

        /// <summary>
        /// Adds one entry per code from 1 to 21, with the same name for the internal and output
        /// unit. Some of these, such as K, m2 and kPa-day, differ from the SIUnits display units.
        /// </summary>
        private static void InitializeSiUnitsConversionTableUsed()
        {
            SiUnitsConversionTableUsed.Add(new UnitInfo(1, "Time", "day", "day"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(2, "Temperature", "K", "K"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(3, "Pressure", "kPa", "kPa"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(4, "Length", "m", "m"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(5, "Property Volume", "m3", "m3"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(6, "Permeability", "m2", "m2"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(7, "Mass", "kg", "kg"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(8, "Molar Mass", "gmole", "gmole"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(9, "Viscosity", "kPa-day", "kPa-day"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(10, "Energy", "J", "J"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(11, "Well Liquid Volume", "m3", "m3"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(12, "Well Gas Volume", "m3", "m3"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(13, "Well Rate Time", "day", "day"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(14, "Interfacial Tension", "kPa-m", "kPa-m"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(15, "Electrical Current", "A", "A"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(16, "Electrical Power", "J/day", "J/day"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(17, "Electrical Potential", "V", "V"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(18, "Electrical Resistance", "ohm", "ohm"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(19, "Electrical Conductivity", "S/m", "S/m"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(20, "Electrical Energy", "J", "J"));
            SiUnitsConversionTableUsed.Add(new UnitInfo(21, "Temperature Difference", "K", "K"));
        }

        /// <summary>
        /// SI display units, one per code from 1 to 21. Temperature is in C and permeability in md,
        /// so SI conversions go through those table rows.
        /// </summary>
        private static void InitializeSiUnits()
        {
            SIUnits.Add(new UnitInfo(1, "Time", "day", "day"));
            SIUnits.Add(new UnitInfo(2, "Temperature", "C", "C"));
            SIUnits.Add(new UnitInfo(3, "Pressure", "kPa", "kPa"));
            SIUnits.Add(new UnitInfo(4, "Length", "m", "m"));
            SIUnits.Add(new UnitInfo(5, "Property Volume", "m3", "m3"));
            SIUnits.Add(new UnitInfo(6, "Permeability", "md", "md"));
            SIUnits.Add(new UnitInfo(7, "Mass", "kg", "kg"));
            SIUnits.Add(new UnitInfo(8, "Molar Mass", "gmole", "gmole"));
            SIUnits.Add(new UnitInfo(9, "Viscosity", "cp", "cp"));
            SIUnits.Add(new UnitInfo(10, "Energy", "J", "J"));
            SIUnits.Add(new UnitInfo(11, "Well Liquid Volume", "m3", "m3"));
            SIUnits.Add(new UnitInfo(12, "Well Gas Volume", "m3", "m3"));
            SIUnits.Add(new UnitInfo(13, "Well Rate Time", "day", "day"));
            SIUnits.Add(new UnitInfo(14, "Interfacial Tension", "dyne/cm", "dyne/cm"));
            SIUnits.Add(new UnitInfo(15, "Electrical Current", "A", "A"));
            SIUnits.Add(new UnitInfo(16, "Electrical Power", "kW", "kW"));
            SIUnits.Add(new UnitInfo(17, "Electrical Potential", "V", "V"));
            SIUnits.Add(new UnitInfo(18, "Electrical Resistance", "ohm", "ohm"));
            SIUnits.Add(new UnitInfo(19, "Electrical Conductivity", "S/m", "S/m"));
            SIUnits.Add(new UnitInfo(20, "Electrical Energy", "kW-hr", "kW-hr"));
            SIUnits.Add(new UnitInfo(21, "Temperature Difference", "C", "C"));
        }

        /// <summary>
        /// Field display units. Converting from Field to SI goes from these names to the SIUnits
        /// names, for example ft to m, and bbl to m3 for well liquid volume.
        /// </summary>
        private static void InitializeFieldUnits()
        {
            FieldUnits.Add(new UnitInfo(1, "Time", "day", "day"));
            FieldUnits.Add(new UnitInfo(2, "Temperature", "F", "F"));
            FieldUnits.Add(new UnitInfo(3, "Pressure", "psi", "psi"));
            FieldUnits.Add(new UnitInfo(4, "Length", "ft", "ft"));
            FieldUnits.Add(new UnitInfo(5, "Property Volume", "ft3", "ft3"));
            FieldUnits.Add(new UnitInfo(6, "Permeability", "md", "md"));
            FieldUnits.Add(new UnitInfo(7, "Mass", "lb", "lb"));
            FieldUnits.Add(new UnitInfo(8, "Molar Mass", "lbmole", "lbmole"));
            FieldUnits.Add(new UnitInfo(9, "Viscosity", "cp", "cp"));
            FieldUnits.Add(new UnitInfo(10, "Energy", "Btu", "Btu"));
            FieldUnits.Add(new UnitInfo(11, "Well Liquid Volume", "bbl", "bbl"));
            FieldUnits.Add(new UnitInfo(12, "Well Gas Volume", "ft3", "ft3"));
            FieldUnits.Add(new UnitInfo(13, "Well Rate Time", "day", "day"));
            FieldUnits.Add(new UnitInfo(14, "Interfacial Tension", "dyne/cm", "dyne/cm"));
            FieldUnits.Add(new UnitInfo(15, "Electrical Current", "A", "A"));
            FieldUnits.Add(new UnitInfo(16, "Electrical Power", "kW", "kW"));
            FieldUnits.Add(new UnitInfo(17, "Electrical Potential", "V", "V"));
            FieldUnits.Add(new UnitInfo(18, "Electrical Resistance", "ohm", "ohm"));
            FieldUnits.Add(new UnitInfo(19, "Electrical Conductivity", "S/m", "S/m"));
            FieldUnits.Add(new UnitInfo(20, "Electrical Energy", "kW-hr", "kW-hr"));
            FieldUnits.Add(new UnitInfo(21, "Temperature Difference", "F", "F"));
        }

        /// <summary>
        /// Lab display units, using smaller scales such as min, cm, cm3 and g. Lab well rate time
        /// (code 13) is min, so Lab rates are per minute.
        /// </summary>
        private static void InitializeLabUnits()
        {
            LabUnits.Add(new UnitInfo(1, "Time", "min", "min"));
            LabUnits.Add(new UnitInfo(2, "Temperature", "C", "C"));
            LabUnits.Add(new UnitInfo(3, "Pressure", "kPa", "kPa"));
            LabUnits.Add(new UnitInfo(4, "Length", "cm", "cm"));
            LabUnits.Add(new UnitInfo(5, "Property Volume", "cm3", "cm3"));
            LabUnits.Add(new UnitInfo(6, "Permeability", "md", "md"));
            LabUnits.Add(new UnitInfo(7, "Mass", "g", "g"));
            LabUnits.Add(new UnitInfo(8, "Molar Mass", "gmole", "gmole"));
            LabUnits.Add(new UnitInfo(9, "Viscosity", "cp", "cp"));
            LabUnits.Add(new UnitInfo(10, "Energy", "J", "J"));
            LabUnits.Add(new UnitInfo(11, "Well Liquid Volume", "cm3", "cm3"));
            LabUnits.Add(new UnitInfo(12, "Well Gas Volume", "cm3", "cm3"));
            LabUnits.Add(new UnitInfo(13, "Well Rate Time", "min", "min"));
            LabUnits.Add(new UnitInfo(14, "Interfacial Tension", "dyne/cm", "dyne/cm"));
            LabUnits.Add(new UnitInfo(15, "Electrical Current", "A", "A"));
            LabUnits.Add(new UnitInfo(16, "Electrical Power", "W", "W"));
            LabUnits.Add(new UnitInfo(17, "Electrical Potential", "V", "V"));
            LabUnits.Add(new UnitInfo(18, "Electrical Resistance", "ohm", "ohm"));
            LabUnits.Add(new UnitInfo(19, "Electrical Conductivity", "S/m", "S/m"));
            LabUnits.Add(new UnitInfo(20, "Electrical Energy", "kW-hr", "kW-hr"));
            LabUnits.Add(new UnitInfo(21, "Temperature Difference", "C", "C"));
        }

        /// <summary>
        /// Each dimension's first row is its base unit, with gain 1 and offset 0. Every other row
        /// states how many base units one of its units is: psi gain 6.894757 means 1 psi = 6.894757
        /// kPa. Names are matched ignoring case, so rows that differ only in case share one match,
        /// and the first one listed is returned.
        /// </summary>
        private static void InitializeUnitConversionTable()
        {
            unitConversionTable.Add(new UnitConversionInfo(1, "day", 1.0, 0.0));
            // One hour is 1/24 day.
            unitConversionTable.Add(new UnitConversionInfo(1, "hr", 1.0 / 24.0, 0.0));
            // Hours and minutes are written as fractions of a day, so 90 min gives 90 * 1/1440 =
            // 0.0625 day.
            unitConversionTable.Add(new UnitConversionInfo(1, "min", 1.0 / 24.0 / 60.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(1, "yr", 365.25, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(1, "DAY", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(1, "D", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(1, "DAYS", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(1, "s", 1.157407407407e-05, 0));

            // Temperature rows carry offsets because their zero points differ from C: 300 K gives
            // 300 * 1 - 273.15 = 26.85 C.
            unitConversionTable.Add(new UnitConversionInfo(2, "C", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(2, "F", 0.5555555555555, -17.77777778));
            unitConversionTable.Add(new UnitConversionInfo(2, "K", 1.0, -273.15));
            unitConversionTable.Add(new UnitConversionInfo(2, "R", 0.5555555555555, -273.15));

            unitConversionTable.Add(new UnitConversionInfo(3, "kPa", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(3, "psi", 6.894757, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(3, "atm", 101.325, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(3, "bar", 100.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(3, "kg/cm2", 98.0665, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(3, "PSIA", 6.894757, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(3, "MPa", 1000.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(4, "m", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "ft", 0.3048, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "cm", 1.0 / 100.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "METRES", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "FEET", 0.3048, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "inches", 0.0254, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "mm", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "micro-m", 1e-06, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(4, "nm", 1e-09, 0.0));

            // Property volume uses m3 as its base, and sm3 and rm3 map to it unchanged.
            unitConversionTable.Add(new UnitConversionInfo(5, "m3", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "ft3", 0.02831684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "cm3", 1e-06, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "bbl", 0.1589873, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "FT**3", 0.02831684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "CFT", 0.02831684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "sm3", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "rm3", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "L", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(5, "l", 1.0 / 1000.0, 0.0));

            // Permeability uses md as its base, so larger units have large gains, for example 1
            // darcy = 1000 md.
            unitConversionTable.Add(new UnitConversionInfo(6, "md", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(6, "darcy", 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(6, "m2", 1.0132499e+15, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(6, "micro-m2", 1013.2499, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(7, "kg", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(7, "lb", 0.4535924, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(7, "g", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(7, "ton", 907.1848, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(7, "tonne", 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(7, "long-ton", 1016.04698, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(8, "gmole", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "lbmole", 453.5924, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "kgmole", 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "LB-MOL", 453.5924, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "LB-MOLE", 453.5924, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "LBML", 453.5924, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "LBMOL", 453.5924, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "scf(Z=1)", 1.195308, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(8, "sm3(Z=1)", 42.21190376, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(9, "cp", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(9, "kPa-day", 8.6399806e+10, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(9, "kPa-hr", 3.59999193e+09,
                0.0));

            unitConversionTable.Add(new UnitConversionInfo(10, "J", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(10, "Btu", 1055.056, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(10, "MBTU", 1.055056e+06, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(10, "kcal", 4186.8, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(10, "cal", 4.1868, 0.0));

            // Dimensions 11 and 12 each repeat the volume rows they need, because lookups match on
            // the dimension code as well as on the name.
            unitConversionTable.Add(new UnitConversionInfo(11, "m3", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "ft3", 0.02831684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "cm3", 1e-06, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "bbl", 0.1589873, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "STB", 0.1589873, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "RBL", 0.1589873, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "MBBL", 158.9873, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "MMBBL", 158987.3, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(11, "E3m3", 1000.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(12, "m3", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "ft3", 0.02831684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "cm3", 1e-06, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "bbl", 0.1589873, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "Mcf", 28.31684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "MMcf", 28316.84659,
                0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "SCF", 0.02831684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "MSCF", 28.31684659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "MMSCF",
                28316.84659, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(12, "E3m3", 1000.0, 0.0));


            // Well rate time has its own rows, so a name such as yr can carry a different gain
            // here (365.0) than under code 1 (365.25).
            unitConversionTable.Add(new UnitConversionInfo(13, "day", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(13, "hr", 0.04166666666667, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(13, "min", 0.000694444444444, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(13, "yr", 365.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(14, "kPa-m", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(14, "N/m", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(14, "dyne/cm", 1e-06, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(14, "mN/m", 1e-06, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(15, "A", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(15, "mA", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(15, "kA", 1000.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(16, "kW", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(16, "W", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(16, "J/day", 1.157407407e-08, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(17, "V", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(17, "mV", 1.0 / 1000.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(17, "kV", 1000.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(18, "ohm", 1.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(19, "S/m", 1.0, 0.0));

            unitConversionTable.Add(new UnitConversionInfo(20, "kW-hr", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(20, "GJ", 277.777777778, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(20, "J", 2.77777777778e-07, 0.0));

            // Temperature difference rows share their gains with code 2 but have no offsets, so a
            // 9 F difference becomes 9 * 0.5556 = 5 C.
            unitConversionTable.Add(new UnitConversionInfo(21, "C", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(21, "F", 0.5555555555555, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(21, "K", 1.0, 0.0));
            unitConversionTable.Add(new UnitConversionInfo(21, "R", 0.5555555555555, 0.0));

            // Code 22 appears only in this table. GetConversionFactor does not check the code
            // range, so it can find this row, while the unit-list lookups reject 22.
            unitConversionTable.Add(new UnitConversionInfo(NumDim, "cm2/s", 1.0, 0.0));
        }

        /// <summary>
        /// Searches linearly for the first row with the same code and a case-insensitive name
        /// match, and returns its gain and offset. No match leaves gain 1 and offset 0, so an
        /// unknown unit converts as if it were the base unit, with no error.
        /// </summary>
        public static void GetConversionFactor(sbyte dim, string unitString, out double gain, out double offset)
        {
            gain = 1.0;
            offset = 0.0;

            foreach (var unitInfo in unitConversionTable)
            {
                if (unitInfo.Dimensionality != dim ||
                    !unitInfo.UnitString.Equals(unitString, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                gain = unitInfo.Gain;
                offset = unitInfo.Offset;
                return;
            }
        }

        /// <summary>
        /// Picks the list for the working system and returns the code's display unit from it.
        /// </summary>
        private static string GetOutputUnitString(sbyte dim, WorkingUnits us)
        {
            var units = GetUnitsBasedOnUnitSystem(us);
            return GetOutputUnitString(dim, units);
        }

        /// <summary>
        /// SI, Field and Lab select their own lists. Any other WorkingUnits value falls back to
        /// SIUnits, because the switch has no other cases.
        /// </summary>
        private static List<UnitInfo> GetUnitsBasedOnUnitSystem(WorkingUnits us)
        {
            var units = SIUnits;
            switch (us)
            {
                case WorkingUnits.SI:
                    units = SIUnits;
                    break;
                case WorkingUnits.Field:
                    units = FieldUnits;
                    break;
                case WorkingUnits.Lab:
                    units = LabUnits;
                    break;
            }

            return units;
        }

        /// <summary>
        /// Returns the OutputUnit of the first entry with the code, or an empty string if the list
        /// has none. The code is validated first, so a bad code throws even for an empty list.
        /// </summary>
        private static string GetOutputUnitString(sbyte dim, List<UnitInfo> units)
        {
            dim = ValidateDimensionArgument(dim);

            foreach (var unitInfo in units)
            {
                if (unitInfo.Dim != dim)
                {
                    continue;
                }

                return unitInfo.OutputUnit;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the absolute value of the code and throws ArgumentOutOfRangeException when that
        /// value is 0 or above 21. For example, -7 returns 7, while 22 throws.
        /// </summary>
        private static sbyte ValidateDimensionArgument(sbyte dim)
        {
            if (dim < 0)
            {
                dim *= -1;
            }

            if (dim < 1 || dim > 21)
            {
                throw new ArgumentOutOfRangeException(nameof(dim), "The value has to be between 1 and 21");
            }

            return dim;
        }

        #endregion
    }
}
