/*
 * Formats doubles and floats with the invariant culture, so the decimal separator is always '.',
 * and builds rounding, range and equality helpers on those strings. The rounding helpers format to
 * G6, G8 or G10 and parse back through CmostToDouble, and CmostEquals compares G8 strings.
 * CmostRoundDecimalForDouble instead rounds to 12 decimal places.
 */
using System;
using System.Globalization;
using System.Linq;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class DoubleExtensionMethods
    {
        public static string CmostToString(this double value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture.NumberFormat);
        }

        public static string CmostToString(this float value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture.NumberFormat);
        }

        public static string ToF1(this double value)
        {
            return value.CmostToString("F1");
        }
        public static string ToF2(this double value)
        {
            return value.CmostToString("F2");
        }
        public static string ToF3(this double value)
        {
            return value.CmostToString("F3");
        }
        public static string ToF4(this double value)
        {
            return value.CmostToString("F4");
        }

        public static string ToG8(this double value)
        {
            return value.CmostToString("G8");
        }
        
        public static string ToG6(this double value)
        {
            return value.CmostToString("G6");
        }

        public static string CmostToG8(this double value)
        {
            return value.CmostToString("G8");
        }

        public static string CmostToG8(this float value)
        {
            return value.CmostToString("G8");
        }

        public static string CmostToG6NoNaN(this double value)
        {
            // NaN gives an empty string, while infinities still go through G6.
            return !double.IsNaN(value) ? value.ToG6() : string.Empty;
        }

        public static double CmostToG10Double(this double value)
        {
            // Rounds to 10 significant digits through text: 1.23456789012 becomes "1.23456789" and
            // parses back as 1.23456789.
            return value.CmostToString("G10").CmostToDouble();
        }

        public static double CmostToG8Double(this double value)
        {
            return value.CmostToString("G8").CmostToDouble();
        }

        public static double CmostToG6Double(this double value)
        {
            return value.CmostToString("G6").CmostToDouble();
        }

        //only insides
        public static bool CmostInsideRange(this double x, double x1, double x2)
        {
            // double.Epsilon is the smallest subnormal value, so it moves a bound only near zero;
            // elsewhere this is a plain strict test. Bounds may come in either order: (1.5, 2, 1)
            // is true, while (1, 1, 2) is false.
            var xBeg = Math.Min(x1, x2) + double.Epsilon;
            var xEnd = Math.Max(x1, x2) - double.Epsilon;

            return x > xBeg && x < xEnd;
        }

        public static bool CmostInRange(this double x, double x1, double x2)
        {
            // Inclusive but order-sensitive: x1 must be the lower bound, so (1.5, 2, 1) is false.
            return x >= x1 && x <= x2;
        }

        public static bool CmostEquals(this double x1, double x2)
        {
            // Two values are equal when their G8 strings match: 1.000000001 and 1.0 both give "1",
            // and two NaN values both give "NaN" and count as equal.
            return x1.CmostToG8() == x2.CmostToG8();
        }

        public static int CmostFindClosestIndex(this double[] candidates, double x)
        {
            // Needs a non-empty array. On a tie the earliest index wins, because only a strictly
            // smaller distance replaces it: for [1, 3, 5] and x = 4, index 1 is returned.
            int resultIndex = 0;
            double minDistance = Math.Abs(candidates[0] - x);
            for (int i = 0; i < candidates.Length; i++)
            {
                double dist = Math.Abs(candidates[i] - x);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    resultIndex = i;
                }
            }
            return resultIndex;
        }

        public static bool CmostIsValidDouble(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static double CmostRoundDecimalForDouble(double value)
        {
            var valueResult = value;
            // Tiny values are returned unchanged, and so are NaN, infinity and values of 1e16 or
            // more, which hold no fraction.
            if (Math.Abs(value) < 1e-7) //1e-7 is a magic number
            {
                valueResult = value;
            }
            else if (Math.Abs(value) < 1e16 && ((decimal)(value * 1e12) % 1000000000000) != 0)
            {
                // The decimal test asks whether value times 1e12 is a whole multiple of 1e12, so
                // whole numbers such as 5.0 stay as they are. A value like 0.30000000000000004
                // rounds to 0.3. The 1e16 bound keeps the product below decimal's limit of about
                // 7.9e28.
                valueResult = Math.Round(value, digits: 12);//round to 12 digits to avoid some edge case issues
            }
            return valueResult;
        }
    }
}
