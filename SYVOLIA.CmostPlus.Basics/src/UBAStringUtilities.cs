/*
 * Normalizes, validates and parses strings made of brace-enclosed integer groups joined by '/',
 * such as "{1, 2, 3}/{4, 5, 6}". CmostParseUbaStringForRefinement splits the text into blocks at
 * '/'. CmostMakeProperUbaString rewrites each block into "{a, b, c}" form, and
 * CmostIsValidUbaString checks the integers that CmostParseUbaString pulls from each block.
 * CmostIsBlockUbaInsideBoundary instead parses the whole text as one block. The separator and
 * brace arrays are shared static settings for these steps.
 */
namespace SYVOLIA.CmostPlus.Basics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class UBAStringUtilities
    {
        private static char[] RefinedGridSeparators = new char[] { '/' };
        private static char[] IjkUserInputAllowedSeparators = new char[] { ',', ' ' };

        //"{20}/{1, 1, 20, 10}"
        private static char[] TrimmedChars = new char[] { '{', '}', ' ' };
        private static char[] AllSeparators = new char[] { '{', '/', ',', '}' };
        private const string UbaStartBrace = "{";
        private const string UbaEndBrace = "}";

        private const string UbaIjkAcceptedSeparatorFormat = "{0}, ";
        private const string UbaIjkFormat = "{0}{1}, {2}, {3}{4}";

        /// <summary>
        /// Each part is parsed with double.TryParse under the current culture and truncated to int,
        /// and parts that fail are dropped. " {1,2 , 3.7}/{4 5 6} " gives "{1, 2, 3}/{4, 5, 6}",
        /// and whitespace-only input gives empty.
        /// </summary>
        public static string CmostMakeProperUbaString(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            var result = string.Empty;
            foreach (var oneInput in input.CmostParseUbaStringForRefinement())
            {
                var oneUbaBlock = oneInput.Trim(TrimmedChars);
                // Each block can be separated by commas or spaces; splitting on both leaves
                // empty parts, which then fail to parse and are dropped.
                var splittedString = oneUbaBlock.Split(IjkUserInputAllowedSeparators);
                string oneResultString = string.Empty;
                foreach (var oneSplit in splittedString)
                {
                    var value = 1.0;
                    if (double.TryParse(oneSplit, out value))
                    {
                        oneResultString += string.Format(UbaIjkAcceptedSeparatorFormat, (int)value);
                    }
                }
                // Removes the trailing ", " left after the last number; a block with no parsable
                // numbers becomes "{}".
                oneResultString = oneResultString.TrimEnd(IjkUserInputAllowedSeparators);
                oneUbaBlock = UbaStartBrace + oneResultString + UbaEndBrace;
                result += oneUbaBlock + RefinedGridSeparators[0];
            }

            // Drops the '/' appended after the last block.
            result = result.TrimEnd(RefinedGridSeparators);
            return result;
        }

        /// <summary>
        /// Throws for any value of zero or less and names "i" as the parameter whichever value
        /// failed; (3, 4, 5) gives "{3, 4, 5}".
        /// </summary>
        public static string CmostMakeProperUbaString(int i, int j, int k)
        {
            if (i <= 0 || j <= 0 || k <= 0)
            {
                throw new ArgumentOutOfRangeException("i", "The I, J, and K values should be bigger than 0.");
            }
            return string.Format(UbaIjkFormat, UbaStartBrace, i, j, k, UbaEndBrace);
        }

        /// <summary>
        /// True only when there is at least one block and every block gives exactly three positive
        /// integers. "{1, 2, 3}/{4, 5, 6}" passes, while "{1, 2}" and "{0, 1, 1}" fail, and
        /// whitespace gives no blocks and so false.
        /// </summary>
        public static bool CmostIsValidUbaString(this string uba)
        {
            var oneUbaStrings = uba.CmostParseUbaStringForRefinement();
            if (oneUbaStrings.Count == 0)
            {
                return false;
            }

            foreach (var oneString in oneUbaStrings)
            {
                var ijk = oneString.CmostParseUbaString();
                if (ijk.Count != 3)
                {
                    return false;
                }
                
                if (ijk.Any(oneValue => oneValue <= 0))
                {
                    return false;
                }
            }

            return true;
        }

        public static List<string> CmostParseUbaStringForRefinement(this string uba)
        {
            if (string.IsNullOrWhiteSpace(uba))
            {
                return new List<string>();
            }

            // RemoveEmptyEntries skips empty blocks, so "{1,1,1}//{2,2,2}" gives two blocks.
            return new List<string>(uba.Split(RefinedGridSeparators, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Splitting on braces, '/' and ',' leaves spaces inside tokens. int.TryParse accepts " 2"
        /// but not "1 2", so values must be separated by commas here, unlike in
        /// CmostMakeProperUbaString. Tokens that do not parse are skipped silently, so "{1, x, 3}"
        /// gives 1 and 3.
        /// </summary>
        public static List<int> CmostParseUbaString(this string uba)
        {
            if (string.IsNullOrWhiteSpace(uba))
            {
                return new List<int>();
            }

            //我们只会要求用户必须输入逗号
            var ubaTokens = uba.Split(AllSeparators, StringSplitOptions.RemoveEmptyEntries);
            var result = new List<int>();
            foreach (var oneInput in ubaTokens)
            {
                var oneResult = 1;
                if (int.TryParse(oneInput, out oneResult))
                {
                    result.Add(oneResult);
                }
            }
            return result;
        }

        /// <summary>
        /// The whole text counts as one block, so it needs exactly three integers, each from 1 up
        /// to its dimension. "{2, 3, 4}" with dimensions 10, 10, 3 fails on the third value, and a
        /// two-block string has six values and fails.
        /// </summary>
        public static bool CmostIsBlockUbaInsideBoundary(this string uba, int iDim, int jDim, int kDim)
        {
            var refinedBlock = uba.CmostParseUbaString();
            if (refinedBlock is null || refinedBlock.Count != 3)
            {
                return false;
            }

            if (refinedBlock[0] <= 0 || refinedBlock[0] > iDim)
            {
                return false;
            }
            if (refinedBlock[1] <= 0 || refinedBlock[1] > jDim)
            {
                return false;
            }
            if (refinedBlock[2] <= 0 || refinedBlock[2] > kDim)
            {
                return false;
            }
            return true;
        }
    }
}
