using System;
using System.Collections.Generic;
using System.Globalization;
using cmostx.connections.shared;
using Xunit;

namespace CForce2.Tests.Shared
{
    public class UnitConversionTests
    {
        [Fact]
        public void ValuesConvertBetweenUnitSystemsAndUnknownUnitsFallBack()
        {
            // Temperature (2) has an offset: 212 F is 100 C and back.
            Assert.Equal(100.0, UnitConversions.ConvertValue(212.0, new List<sbyte> { 2 }, WorkingUnits.Field, WorkingUnits.SI, out string label), 3);
            Assert.Equal("C", label);
            Assert.Equal(212.0, UnitConversions.ConvertValue(100.0, new List<sbyte> { 2 }, WorkingUnits.SI, WorkingUnits.Field), 3);

            // A rate: well liquid volume over time, bbl/day to m3/day.
            var rate = new List<sbyte> { 11, -13 };
            Assert.Equal(158.9873, UnitConversions.ConvertValue(1000.0, rate, WorkingUnits.Field, WorkingUnits.SI, out label), 4);
            Assert.Equal("m3 / day", label);
            Assert.Equal("bbl / day", UnitConversions.GetUnitString(rate, WorkingUnits.Field));

            // A compound quantity with a temperature is left unconverted.
            Assert.Equal(5.0, UnitConversions.ConvertValue(5.0, new List<sbyte> { 2, -4 }, WorkingUnits.Field, WorkingUnits.SI));

            // A unit system without its own table (Melange) is read as SI.
            Assert.Equal(100.0, UnitConversions.ConvertValue(212.0, new List<sbyte> { 2 }, WorkingUnits.Field, WorkingUnits.Melange), 3);

            // A unit missing from the table converts as identity; an unknown dimension is refused.
            UnitConversions.GetConversionFactor(3, "psia", out double gain, out double offset);
            Assert.Equal((6.894757, 0.0), (gain, offset));
            UnitConversions.GetConversionFactor(3, "furlong", out gain, out offset);
            Assert.Equal((1.0, 0.0), (gain, offset));
            Assert.Throws<ArgumentOutOfRangeException>(() => UnitConversions.ConvertValue(1.0, new List<sbyte> { 22 }, WorkingUnits.SI, WorkingUnits.Field));
            Assert.Throws<ArgumentException>(() => UnitConversions.ConvertValue(1L, rate, WorkingUnits.SI, WorkingUnits.Field));
        }

        [Fact]
        public void FractionalValuesConvertUnderACommaDecimalCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // 1.5 psi is 10.342 kPa, with and without the label.
                var pressure = new List<sbyte> { 3 };
                Assert.Equal(10.342, UnitConversions.ConvertValue(1.5, pressure, WorkingUnits.Field, WorkingUnits.SI, out string label), 3);
                Assert.Equal("kPa", label);
                Assert.Equal(10.342, UnitConversions.ConvertValue(1.5, pressure, WorkingUnits.Field, WorkingUnits.SI), 3);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
