using System;
using System.Collections.Generic;
using System.Globalization;
using SYVOLIA.CmostPlus.Basics;
using Xunit;

namespace CForce2.Tests.Basics
{
    public class StringHelpersTests
    {
        [Fact]
        public void NameQuoteUbaAndDateHelpersGiveTheExpectedText()
        {
            Assert.False("1 well".CmostIsValidName(out string valid));
            Assert.Equal("V1_well", valid);
            Assert.False("".CmostIsValidName(out valid));
            Assert.Matches("^V[0-9]{4}$", valid);
            Assert.Equal("W_03", new List<string> { "w_01", "W_02" }.CmostGetUniqueNameIgnoreCase("W_", 2));
            Assert.Equal("\"a\\\"b\"", "a\"b".CmostToLiteral());
            Assert.Equal("\"5\\\"\"", "5\"".CmostToLiteral());
            Assert.Equal("\"C:\\sim\\gm.exe\"", "C:\\sim\\gm.exe\"".CmostAddDoubleQuotationMarks());
            Assert.Equal(new[] { "a", "b,c", "" }, "a,, \"b,c\",".CmostSplit(new[] { ',' }, "\"", true));

            Assert.Equal("{1, 2, 3}/{4, 5, 6}", "{1 2 3}/{4,5,6.7}".CmostMakeProperUbaString());
            Assert.Equal(new List<int> { 1, 2, 3 }, "{1, 2, 3}".CmostParseUbaString());
            Assert.False("{0, 2, 3}".CmostIsValidUbaString());

            var time = new DateTime(2024, 1, 15, 6, 0, 0);
            Assert.Equal("2024-01-15T06:00:00", time.CmostToIsoFormat());
            Assert.Equal("2024-01-15 06:00:00", time.CmostToIsoFormat(true));
            Assert.Equal("2024-01-15T06:00:00", new IsoDateTimeConverter().ConvertTo(time, typeof(string)));
            Assert.Equal(20240115.25, time.CmostToDoubleDateTime());
        }

        [Fact]
        public void LoneQuotesSplitAndLimitWithoutThrowing()
        {
            Assert.Equal("", "\"".CmostRemoveDoubleQuotationMarks());
            Assert.Equal("a", "a\n\"\nb".CmostLimitNumberOfLines(1));
            Assert.Equal("", " \" ".CmostRemoveStartAndEnd("\""));
            Assert.Equal(new[] { "a", "" }, "a,\"".CmostSplit(new[] { ',' }, "\"", false));
        }

        [Fact]
        public void NumberChecksAndRoundingKeepToInvariantNumbers()
        {
            Assert.Equal(double.NaN, DoubleExtensionMethods.CmostRoundDecimalForDouble(double.NaN));
            Assert.Equal(double.PositiveInfinity, DoubleExtensionMethods.CmostRoundDecimalForDouble(double.PositiveInfinity));
            Assert.Equal(1e20, DoubleExtensionMethods.CmostRoundDecimalForDouble(1e20));
            Assert.Equal(0.3, DoubleExtensionMethods.CmostRoundDecimalForDouble(0.1 + 0.2));

            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.True("0.5".CmostIsValidDoubleValue(0, 1));
                Assert.False("1.5".CmostIsValidDoubleValue(0, 1));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
