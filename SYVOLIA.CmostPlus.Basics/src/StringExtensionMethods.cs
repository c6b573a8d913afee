/*
 * Extension helpers for strings and string lists cover case-insensitive comparison, name
 * sanitizing, adding and stripping quotes, qualifier-aware splitting, building C# literals,
 * cutting text to a number of lines or characters, and invariant-culture parsing of numbers and
 * versions. Several of them build on one another: CmostSplit trims each token with
 * CmostRemoveStartAndEnd and CmostLeaveOnePairDoubleQuotationMarks, which loops over
 * CmostRemoveDoubleQuotationMarks, and CmostLimitNumberOfLines splits its lines through
 * CmostSplit. The naming helpers share CmostIsValidName. The list helpers build unique lists and
 * unique names on ordinal Contains checks, either exact or ignoring case.
 */
namespace SYVOLIA.CmostPlus.Basics
{
    using SYVOLIA.CmostPlus.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Microsoft.CSharp;
    using System.Text;
    using System.Linq;

    public static class StringExtensionMethods
    {
        /// <summary>
        /// 不区分大小写的
        /// </summary>
        /// <param name="originalString"></param>
        /// <param name="subString"></param>
        /// <returns></returns>
        public static bool CmostContainsIgnoreCase(this string originalString, string subString)
        {
            // Both sides are upper-cased with invariant rules and then compared ordinally, so
            // "Hello" contains "ELL"; a null argument throws.
            var main = originalString.ToUpperInvariant();
            var sub = subString.ToUpperInvariant();
            return main.Contains(sub);
        }

        public static bool CmostEqualsIgnoreCase(this string stringA, string stringB)
        {
            // OrdinalIgnoreCase compares character by character without culture rules; a null
            // stringA throws, while a null stringB just gives false.
            return stringA.Equals(stringB, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when the name needs no change, and validName receives a suggested name
        /// on every path. Null or empty gets "V" plus four random digits, and a reserved word
        /// matched without case gets four random digits appended. Otherwise end braces are
        /// stripped, each character that is not a letter, digit or underscore becomes '_', and a
        /// name not starting with a letter gets a leading "V". For example "{2 items}" becomes "2
        /// items", then "2_items", then "V2_items", and false is returned.
        /// </summary>
        public static bool CmostIsValidName(this string name, out string validName)
        {
            if (string.IsNullOrEmpty(name))
            {
                validName = "V" + StringUtilities.GetRandomNumericString(4);
                return false;
            }

            // The reserved-word suggestion skips the character fixing below, so it keeps whatever
            // characters the name had.
            if (Constants.ReservedWords.CmostContainsIgnoreCase(name))
            {
                validName = name + StringUtilities.GetRandomNumericString(4);
                return false;
            }

            //It may have happened that some object never got a name and thus it contains { } as name
            name = name.Trim('{', '}');

            var isValidName = true;
            // The fixed copy has the same length as the trimmed name because each bad character is
            // replaced, not removed.
            var fixedName = new char[name.Length];

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // char.IsLetter and char.IsNumber accept Unicode letters and numeric characters,
                // not only ASCII ones.
                bool isInvalidCharacter = (!char.IsLetter(c) && !char.IsNumber(c) && c != '_');

                if (isInvalidCharacter)
                {
                    fixedName[i] = '_';
                    isValidName = false;
                }
                else
                {
                    fixedName[i] = c;
                }
            }

            validName = new string(fixedName);

            // Braces at the ends do not make a name invalid, so "{abc}" returns true with
            // validName "abc". A name made only of braces trims to empty and becomes "V".
            if (name.Length == 0 || !char.IsLetter(name[0]))
            {
                isValidName = false;
                validName = "V" + validName;
            }

            return isValidName;
        }

        /// <summary>
        /// Runs the same check and discards the suggested name.
        /// </summary>
        public static bool CmostIsValidName(this string name)
        {
            string tempValidName;
            return name.CmostIsValidName(out tempValidName);
        }

        /// <summary>
        /// Unparsable text gives false whatever the limits; parsed values are then checked with
        /// CmostInRange against the two limits.
        /// </summary>
        public static bool CmostIsValidDoubleValue(this string sample, double lowerLimit, double upperLimit)
        {
            double result;
            var parseResult = sample.CmostIsDouble(out result);
            return parseResult && result.CmostInRange(lowerLimit, upperLimit);
        }

        /// <summary>
        /// Whitespace at the ends is trimmed first. The trimmed name is returned as it is if it
        /// passes CmostIsValidName, and the suggestion is returned if not, so " a b " gives "a_b".
        /// </summary>
        public static string CmostGetValidName(this string originalName)
        {
            string trimmedName = originalName.Trim();
            string validName;
            return (trimmedName.CmostIsValidName(out validName)) ? trimmedName : validName;
        }

        public static string CmostAddQuotes(this string anyString)
        {
            return anyString.CmostAddDoubleQuotationMarks();
        }

        /// <summary>
        /// Adds only a missing quote at each end, so "abc" and "\"abc" both become "\"abc\"". Null
        /// or empty becomes a pair of quotes, and a lone quote both starts and ends with a quote,
        /// so it comes back unchanged.
        /// </summary>
        public static string CmostAddDoubleQuotationMarks(this string anyString)
        {
            if (string.IsNullOrEmpty(anyString))
            {
                return "\"\"";
            }

            if (anyString[0] != '\"')
            {
                anyString = "\"" + anyString;
            }

            if (anyString[anyString.Length - 1] != '\"')
            {
                anyString = anyString + "\"";
            }

            return anyString;
        }

        /// <summary>
        /// Null, empty and numeric text stay bare, with numbers judged by CmostIsDouble, so "3.5"
        /// and " -2 " stay as they are while "abc" becomes "\"abc\"". Text that already opens with
        /// a quote only gets a closing quote if it lacks one.
        /// </summary>
        public static string CmostAddDoubleQuotationMarksIfNotDouble(this string anyString)
        {
            if (string.IsNullOrEmpty(anyString))
            {
                return anyString;
            }

            if (anyString[0] == '\"')
            {
                if (anyString[anyString.Length - 1] != '\"')
                {
                    anyString = anyString + "\"";
                }
                return anyString;
            }

            var isDoubleString = anyString.CmostIsDouble();
            return (isDoubleString) ? anyString : anyString.CmostAddDoubleQuotationMarks();
        }

        /// <summary>
        /// Strips nested quote layers and puts back one pair, so "\"\"x\"\"" becomes "\"x\"", then
        /// "x", then "\"x\"". Text that after trimming does not both start and end with a quote
        /// comes back as given, untrimmed.
        /// </summary>
        public static string CmostLeaveOnePairDoubleQuotationMarks(this string inputString)
        {
            var editedString = inputString;
            var tempString = editedString.Trim();

            if (tempString.StartsWith("\"") && tempString.EndsWith("\""))
            {
                // The loop ends because each pass shortens the text; a lone quote reduces to
                // empty, which no longer starts with a quote.
                while (tempString.StartsWith("\"") && tempString.EndsWith("\""))
                {
                    tempString = tempString.CmostRemoveDoubleQuotationMarks();
                }
                editedString = "\"" + tempString + "\"";
            }
            return editedString;
        }

        /// <summary>
        /// If the trimmed text is not quoted at both ends, the original untrimmed input comes back;
        /// otherwise the result is cut from the trimmed text.
        /// </summary>
        public static string CmostRemoveDoubleQuotationMarks(this string inputString)
        {
            var editedString = inputString;
            var tempString = editedString.Trim();

            if (tempString.StartsWith("\"") && tempString.EndsWith("\""))
            {
                // Drops exactly one character at each end of the trimmed text. A lone quote is
                // also matched here by both StartsWith and EndsWith, and gives empty text.
                editedString = tempString.Substring(1, Math.Max(0, tempString.Length - 1 - 1));
            }
            return editedString;
        }

        /// <summary>
        /// Always returns the trimmed input. When it both starts and ends with the marker, the
        /// first and last occurrences are removed, so "'ab'" with "'" gives "ab". StartsWith,
        /// EndsWith and IndexOf are used with string arguments, which compare by culture.
        /// </summary>
        public static string CmostRemoveStartAndEnd(this string inputString, string stringToRemove)
        {
            string tempString = inputString.Trim();
            if (tempString.StartsWith(stringToRemove) && tempString.EndsWith(stringToRemove))
            {
                int index = tempString.IndexOf(stringToRemove);

                tempString = tempString.Remove(index, stringToRemove.Length);
                index = tempString.LastIndexOf(stringToRemove);
                // A lone marker is both the first and the last occurrence, so it is removed once.
                tempString = index < 0 ? tempString : tempString.Remove(index, stringToRemove.Length);
            }

            return tempString;
        }

        /// <summary>
        /// Splits one line at any delimiter character found outside qualified text; each qualifier
        /// character toggles qualified mode and stays in the token until it is finished. Each token
        /// is trimmed, has one outer qualifier pair removed and has its surrounding double quotes
        /// reduced to one pair. With ',' and "\"", x,"a,b",y gives x, a,b and y. When
        /// consecutiveDelimsAreOne is set, "a,,b" gives "a" and "b" instead of "a", "" and "b".
        /// </summary>
        public static string[] CmostSplit(this string line, char[] delimiters, string textQualifier,
            bool consecutiveDelimsAreOne)
        {
            System.Collections.ArrayList tokens = new System.Collections.ArrayList();
            bool inQualifiedString = false;
            // Holds the previous character of any kind, not only the last delimiter. Starting at
            // '\0' keeps the first character from being merged with a predecessor, unless '\0' is
            // itself a delimiter.
            char lastDelimChar = '\0';
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //process split
            foreach (var thisChar in line)
            {
                if (consecutiveDelimsAreOne && delimiters != null &&
                    delimiters.Contains(thisChar) && delimiters.Contains(lastDelimChar) && inQualifiedString == false)
                {
                    lastDelimChar = thisChar;
                }
                else
                {
                    lastDelimChar = thisChar;
                    // The qualifier is compared as a whole string against one character, so only a
                    // one-character qualifier can match and an empty one matches nothing.
                    if (textQualifier != null &&
                        string.CompareOrdinal(thisChar.ToString(CultureInfo.InvariantCulture), textQualifier) == 0)
                    {
                        inQualifiedString = !inQualifiedString;
                        sb.Append(thisChar);
                    }
                    else if (inQualifiedString)
                    {
                        sb.Append(thisChar);
                    }
                    else if (inQualifiedString == false && delimiters != null && delimiters.Contains(thisChar))
                    {
                        // An empty buffer still produces a token, so two delimiters in a row that
                        // are not merged give an empty string.
                        string tempStr = sb.ToString().Trim();
                        if (textQualifier != null)
                        {
                            tempStr = tempStr.CmostRemoveStartAndEnd(textQualifier);
                        }
                        // Tokens closed by a delimiter, like the final token below, also have
                        // their surrounding quotes reduced to one pair.
                        tempStr = tempStr.CmostLeaveOnePairDoubleQuotationMarks();
                        tokens.Add(tempStr);
                        sb.Clear();
                    }
                    else
                    {
                        sb.Append(thisChar);
                    }
                }
            }

            //add the final token to the collection.
            if (sb.Length != 0)
            {
                string tempStr = sb.ToString().Trim();
                if (textQualifier != null)
                {
                    tempStr = tempStr.CmostRemoveStartAndEnd(textQualifier);
                }
                tempStr = tempStr.CmostLeaveOnePairDoubleQuotationMarks();
                tokens.Add(tempStr);
            }
            else if (delimiters != null && delimiters.Contains(lastDelimChar))
            {
                // A line ending in a delimiter gets a trailing empty token, so "a," gives "a" and
                // ""; an empty line gives an empty array.
                tokens.Add(string.Empty);
            }

            //convert and return
            var toReturn = new string[tokens.Count];
            tokens.CopyTo(toReturn);
            return toReturn;
        }

        /// <summary>
        /// Returns the text between the first two double quotes, else between the first two single
        /// quotes, else empty. Double quotes win even when single quotes come first, so "'a' \"b\""
        /// gives "b".
        /// </summary>
        public static string CmostRemoveSingleOrDoubleQuotationMarks(this string inputString)
        {
            string tempString;
            int doubleQuoteStart = inputString.IndexOf("\"");
            // When no quote is found, start is -1, so this search begins at 0 and also finds
            // nothing, and that pair is skipped below.
            int doubleQuoteEnd = inputString.IndexOf("\"", doubleQuoteStart + 1);

            int singleQuoteStart = inputString.IndexOf("\'");
            int singleQuoteEnd = inputString.IndexOf("\'", singleQuoteStart + 1);

            if (doubleQuoteStart >= 0 && doubleQuoteEnd >= 0)
            {
                tempString = inputString.Substring(doubleQuoteStart + 1, doubleQuoteEnd - doubleQuoteStart - 1);
            }
            else if (singleQuoteStart >= 0 && singleQuoteEnd >= 0)
            {
                tempString = inputString.Substring(singleQuoteStart + 1, singleQuoteEnd - singleQuoteStart - 1);
            }
            else
            {
                tempString = string.Empty;
            }

            return tempString;
        }

        /// <summary>
        /// This function convert string to C# string-literal(Line Breaks will be converted to "\r\n" if any)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CmostToLiteral(this string input)
        {
            // Escapes the text in pieces of up to 80 characters, turns each into a C# literal,
            // strips that literal's outer quotes and joins the pieces inside one pair of quotes. A
            // 100-character text is handled as 80 plus 20 characters, and null or empty input
            // gives "\"\"".
            var literal = string.Empty;

            var remainedString = input;
            while (!string.IsNullOrEmpty(remainedString))
            {
                var subStringLength = Math.Min(80, remainedString.Length);
                var currentShortString = remainedString.Substring(0, subStringLength);
                if (remainedString.Length > subStringLength)
                {
                    remainedString = remainedString.Substring(subStringLength,
                                                              remainedString.Length - subStringLength);
                }
                else
                {
                    remainedString = string.Empty;
                }

                var literalString = currentShortString.CmostToLiteralForShortString();
                // These two Substring calls drop the first and last character, which relies on the
                // generator having wrapped the piece in exactly one pair of quotes.
                literalString = literalString.Substring(1);
                literalString = literalString.Substring(0, literalString.Length - 1);
                literal += literalString;
            }

            literal = "\"" + literal + "\"";
            return literal;
        }

        /// <summary>
        /// This function convert string to C# string-literal(Line Breaks will be converted to "\r\n" if any)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string CmostToLiteralForShortString(this string input)
        {
            // CodeDom's C# generator writes a string primitive into the writer as a quoted,
            // escaped literal; a new provider and writer are created and disposed on each call.
            using (var writer = new StringWriter())
            using (var provider = new CSharpCodeProvider())
            {
                provider.GenerateCodeFromExpression(
                    new System.CodeDom.CodePrimitiveExpression(input), writer, null);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Returns input unchanged when numLines is below 1 or when the text splits into no more
        /// than numLines lines. Otherwise it keeps the first numLines lines joined by
        /// Environment.NewLine and appends lastLine if that has non-whitespace text. So
        /// "a\r\nb\r\nc" with 2 and "..." gives the three lines a, b and ....
        /// </summary>
        public static string CmostLimitNumberOfLines(this string input, int numLines, string lastLine = "")
        {            
            if (numLines < 1)
            {
                return input;
            }

            var shortenedString = input;
            var lineBreaks = new char[] { '\r', '\n' };
            // Merging runs of '\r' and '\n' makes "\r\n" count as one break, but blank lines also
            // vanish and each line is trimmed, which changes both the count and the kept text.
            var lines = input.CmostSplit(lineBreaks, "", true);

            if (lines.Length > numLines)
            {
                shortenedString = lines[0];
                for (int i = 1; i < numLines; i++)
                {
                    shortenedString = shortenedString + Environment.NewLine + lines[i];
                }

                if (!string.IsNullOrWhiteSpace(lastLine))
                {
                    shortenedString = shortenedString + Environment.NewLine + lastLine;
                }
            }

            return shortenedString;
        }

        public static bool CmostIsDouble(this string input)
        {
            double ignore;
            return input.CmostIsDouble(out ignore);
        }

        /// <summary>
        /// Accepts white space at the ends, a leading sign, a decimal point, ',' thousands
        /// separators and an exponent under the invariant culture, so "-1,234.5e2" parses; currency
        /// symbols and parentheses are rejected.
        /// </summary>
        public static bool CmostIsDouble(this string input, out double result)
        {
            return double.TryParse(input,
                                   NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                   NumberStyles.AllowLeadingSign |
                                   NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                   NumberStyles.AllowExponent, CultureInfo.InvariantCulture.NumberFormat,
                                   out result);
        }

        /// <summary>
        /// The default style, Float plus AllowThousands, is the same set of flags used in
        /// CmostIsDouble, so this accepts the same text but throws where that method returns false.
        /// </summary>
        public static double CmostToDouble(this string input)
        {
            return double.Parse(input, CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// NumberStyles.Integer allows only white space at the ends and a leading sign, so "1,000"
        /// and "1.0" fail, and values out of Int32 range also give false.
        /// </summary>
        public static bool CmostIsInt32(this string input, out int result)
        {
            return int.TryParse(input,
                                NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat,
                                out result);
        }

        /// <summary>
        /// Throws where CmostIsInt32 would return false.
        /// </summary>
        public static int CmostToInt32(this string input)
        {
            return int.Parse(input, CultureInfo.InvariantCulture.NumberFormat);
        }

        public static bool CmostGetVersionInfoFromString(this string versionString, out Version version)
        {
            version = null;
            // Blank text short-circuits to false with version left null; Version.TryParse needs
            // two to four numeric parts, so "1.2.3" succeeds and "1" fails.
            return !string.IsNullOrWhiteSpace(versionString) && Version.TryParse(versionString, out version);
        }
    }

    public static class StringListExtensionMethods
    {
        /// <summary>
        /// 大小写敏感
        /// </summary>
        /// <param name="allStrValues"></param>
        /// <param name="checkValue"></param>
        /// <returns></returns>
        public static bool CmostContainsCaseSensitive(this List<string> allStrValues, string checkValue)
        {
            // The comparison is ordinal, so "abc" and "ABC" differ; a null item in the list throws
            // when it is compared.
            return allStrValues.Any(strValue => strValue.Equals(checkValue, StringComparison.Ordinal));
        }

        /// <summary>
        /// 大小写不敏感
        /// </summary>
        /// <param name="allStrValues"></param>
        /// <param name="checkValue"></param>
        /// <returns></returns>
        public static bool CmostContainsIgnoreCase(this IEnumerable<string> allStrValues, string checkValue)
        {
            return allStrValues.Any(strValue => strValue.Equals(checkValue, StringComparison.OrdinalIgnoreCase));
        }

        public static List<string> CmostGetUniqueStringsCaseSensitive(this List<string> originalList)
        {
            var uniqueStrings = new List<string>();
            // Where runs lazily, so each name is tested against the list as it grows and the first
            // spelling of every duplicate is kept in its original order. ["a","A","a"] gives
            // ["a","A"] here and ["a"] in the ignore-case version.
            foreach (var name in originalList.Where(name => uniqueStrings.CmostContainsCaseSensitive(name) == false))
            {
                uniqueStrings.Add(name);
            }
            return uniqueStrings;
        }

        public static List<string> CmostGetUniqueStringsIgnoreCase(this List<string> originalList)
        {
            var uniqueStrings = new List<string>();
            foreach (var name in originalList.Where(name => uniqueStrings.CmostContainsIgnoreCase(name) == false))
            {
                uniqueStrings.Add(name);
            }
            return uniqueStrings;
        }

        /// <summary>
        /// Returns originalName when no existing name matches it ignoring case; otherwise it asks
        /// the numbered overload for a name built from originalName + "_" with a counter and a
        /// digit setting of 1.
        /// </summary>
        public static string CmostGetUniqueNameIgnoreCase(this List<string> existingNames, string originalName)
        {
            if (existingNames.CmostContainsIgnoreCase(originalName))
            {
                return existingNames.CmostGetUniqueNameIgnoreCase(originalName + "_", 1);
            }
            return originalName;
        }

        public static string CmostGetUniqueNameIgnoreCase(this List<string> existingNames, string prefix, int numDigits)
        {
            // Tries counters 1 to 99999 in order, each formatted by CmostToDx with numDigits after
            // the prefix, and returns the first name not already present ignoring case. Only when
            // all of them are taken does it fall back to prefix + "_" + a new Guid.
            const int MAX_VALUE = 99999;
            for (int i = 1; i <= MAX_VALUE; i++)
            {
                var uniqueName = prefix + i.CmostToDx(numDigits);
                if (existingNames.CmostContainsIgnoreCase(uniqueName) == false)
                {
                    return uniqueName;
                }
            }
            return prefix + "_" + Guid.NewGuid().ToString();
        }

        public static void CmostMergeWithCaseSensitive(this List<string> mergeList, List<string> anotherList)
        {
            // The check also sees items appended earlier in this loop, so a duplicate within
            // anotherList is added only once.
            foreach (var str in anotherList.Where(str => mergeList.CmostContainsCaseSensitive(str) == false))
            {
                mergeList.Add(str);
            }
        }

        public static void CmostMergeWithIgnoreCase(this List<string> mergeList, List<string> anotherList)
        {
            foreach (var str in anotherList.Where(str => mergeList.CmostContainsIgnoreCase(str) == false))
            {
                mergeList.Add(str);
            }
        }

        /// <summary>
        /// Every item gets a leading underscore, so ["a","b"] gives "_a_b" and an empty sequence
        /// gives "".
        /// </summary>
        public static string CmostToUnderscoreSeparatedString(this IEnumerable<string> sVector)
        {
            var builder = new StringBuilder();
            foreach (var item in sVector)
            {
                builder.AppendFormat("_{0}", item);
            }
            return builder.ToString();
        }

        /// <summary>
        /// ["a","b"] with ", " builds ", a, b" and returns "a, b"; an empty sequence builds nothing
        /// and returns "".
        /// </summary>
        public static string CmostToSeparatedString(this IEnumerable<string> sVector, string separator)
        {
            var builder = new StringBuilder();
            foreach (var item in sVector)
            {
                builder.AppendFormat("{0}{1}", separator, item);
            }
            // Only the separator written before the first item is cut off.
            return builder.ToString().Substring(Math.Min(separator.Length, builder.Length));
        }

        /// <summary>
        /// Null or whitespace-only text gives empty. Otherwise at most numChars leading characters
        /// are returned, and a zero or negative numChars gives empty.
        /// </summary>
        public static string CmostGetFirstNumChars(this string input, int numChars)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            if (input.Length > numChars)
            {
                return new string(input.Take(numChars).ToArray());
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// StringReader.ReadLine splits at "\r", "\n" or "\r\n", and the lines are rejoined with
        /// Environment.NewLine without a trailing break, so "a\nb\nc" with 2 gives a and b on two
        /// lines. Zero or fewer lines gives empty.
        /// </summary>
        public static string CmostGetFirstNumLines(this string input, int numLines)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            string result = string.Empty;

            using (StringReader reader = new StringReader(input))
            {
                int lineNum = 0;
                string line = string.Empty;
                // ReadLine runs before the count check, so one line past the limit is read and
                // then dropped.
                while ((line = reader.ReadLine()) != null && lineNum < numLines)
                {
                    result += line;

                    lineNum++;
                    if (lineNum < numLines)
                    {
                        result += Environment.NewLine;
                    }
                }
            }
            return result;
        }
    }
}
