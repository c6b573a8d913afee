/*
 * Two independent static helpers prepare dataset content for CMOST. One turns the parameter names
 * found in a formula into Parameter objects and, when exactly one valid name matches the formula's
 * object name, seeds that parameter's default value and range. The other copies a dataset's lines
 * into a parallel array. Along the way it comments out existing RESULTS CMOST header/footer and
 * CMOST_PARAMETER lines and converts a user-defined comment label to "**". It then reports what
 * changed.
 */
using SYVOLIA.CmostPlus.Basics;
using cmostx.connections.shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace cmostx.connections.legacy
{
    public static class DatasetHelper
    {
        /// <summary>
        /// Each name that passes CmostIsValidName becomes a new Parameter, in token order; repeated
        /// names are not merged, so they yield repeated parameters.
        /// </summary>
        public static List<Parameter> GetCmostParameters(CmostFormula formula)
        {
            formula.GetTokensForFindingCmostParameters(out string[] names, out string defaultValue, out string objName);
            List<Parameter> parameters = new List<Parameter>();
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].CmostIsValidName())
                {
                    Parameter parameter = Parameter.CreateNew(names[i]);
                    parameters.Add(parameter);
                }
            }
            // Defaults apply only when exactly one valid parameter exists and its name equals
            // objName; in any other case the parameters come back without a default value or
            // limits.
            if (parameters.Count == 1 && objName == parameters[0].Name)
            {
                parameters[0].DefaultValue = defaultValue;
                if (defaultValue != string.Empty)
                {
                    // A leading double quote marks a text default, whose quotes are stripped
                    // before it is stored. Anything else is tried as a number.
                    if (defaultValue[0] == '"')
                    {
                        //string
                        parameters[0].Source = ParSource.Textbox;
                        string strValue = defaultValue.CmostRemoveDoubleQuotationMarks();
                        parameters[0].DefaultValue = strValue.CmostToLiteral();
                    }
                    else
                    {
                        //numerical
                        double dblDefaultValue = double.NaN;
                        // An unquoted default that does not parse keeps its raw DefaultValue but
                        // gets no limits.
                        if (defaultValue.CmostIsDouble(out dblDefaultValue))
                        {
                            // The range spans ±25% of the magnitude. A default of 8 gives limits 6
                            // and 10, and a default of -4 gives -5 and -3. A default of 0 gives 0
                            // and 0.
                            double tmpLowerLimit = dblDefaultValue - 0.25 * Math.Abs(dblDefaultValue);
                            double tmpUpperLimit = dblDefaultValue + 0.25 * Math.Abs(dblDefaultValue);
                            if (dblDefaultValue > 0 && tmpLowerLimit < 0)
                            {
                                tmpLowerLimit = Math.Min(1e-10, 0.1 * tmpUpperLimit);
                            }

                            parameters[0].Data.ContinuousDouble.LowerLimit = tmpLowerLimit.CmostToG6Double();
                            parameters[0].Data.ContinuousDouble.UpperLimit = tmpUpperLimit.CmostToG6Double();
                        }
                    }
                }
            }
            return parameters;
        }
        /// <summary>
        /// processedLines must be at least as long as originalLines, because each index is written
        /// in place.
        /// </summary>
        public static bool ProcessCommentAndResultCmostKeywords(string[] originalLines, string[] processedLines, string fullPath, out string changeMessage)
        {
            bool changeInCommentIdentifier = false;
            bool changeInModifyMethodOFAIoutput = false;
            string commentLabel = "**";
            string origCommentLabel = commentLabel;
            // Captures the two characters right after the quote in a line such as `*COMMENT "##"`,
            // which here yields "##". Those characters become the dataset's custom comment label.
            Regex regexComment = new Regex(@"(?<=\A\s*\*?\s*comment\s['""])..", RegexOptions.IgnoreCase);
            for (int i = 0; i < originalLines.Length; i++)
            {
                if (DatasetReader.TrimAndRemoveFirstKeywordIndicator(originalLines[i]).StartsWith("COMMENT", true, CultureInfo.InvariantCulture))
                {
                    // The captured label persists for all later lines, while the COMMENT line
                    // itself is commented out.
                    if (regexComment.IsMatch(originalLines[i]))
                    {
                        origCommentLabel = regexComment.Match(originalLines[i]).Value;
                        processedLines[i] = "**Commented_out_by_CMOST " + originalLines[i];
                        changeInCommentIdentifier = true;
                    }
                    else
                    {
                        processedLines[i] = originalLines[i];
                    }
                }
                else
                {
                    string trimmedLine = originalLines[i].Trim();
                    // This runs only after a custom label was captured. Trim(chars) strips those
                    // characters from both ends, so "## note ##" becomes "** note ".
                    if (trimmedLine.StartsWith(origCommentLabel, true, CultureInfo.InvariantCulture) &&
                        origCommentLabel != commentLabel)
                    {
                        processedLines[i] = commentLabel + trimmedLine.Trim(origCommentLabel.ToCharArray());
                        changeInCommentIdentifier = true;
                    }
                    else
                    {
                        processedLines[i] = originalLines[i];
                    }
                }
                // comment existing RESULTS CMOST AI-SATGA keywords
                string copyLine = DatasetReader.TrimAndRemoveFirstKeywordIndicator(originalLines[i]);
                // These checks run after the comment handling and overwrite processedLines[i] with
                // the prefixed original line, so any label rewrite made above is discarded for
                // such lines.
                if (copyLine.StartsWith("RESULTS CMOST HEADER", true, CultureInfo.InvariantCulture))
                {
                    processedLines[i] = "**Commented_out_by_CMOST " + originalLines[i];
                    changeInModifyMethodOFAIoutput = true;
                }
                if (copyLine.StartsWith("RESULTS CMOST FOOTER", true, CultureInfo.InvariantCulture))
                {
                    processedLines[i] = "**Commented_out_by_CMOST " + originalLines[i];
                    changeInModifyMethodOFAIoutput = true;
                }
                if (copyLine.StartsWith("**CMOST_PARAMETER", true, CultureInfo.InvariantCulture))
                {
                    processedLines[i] = "**Commented_out_by_CMOST " + originalLines[i];
                    changeInModifyMethodOFAIoutput = true;
                }
                // The marker is removed from the processed text, not the original, so it
                // disappears even from lines just prefixed as commented out.
                if (copyLine.Contains("CMOST$MODIFIED$LINE"))
                {
                    processedLines[i] = processedLines[i].Replace("CMOST$MODIFIED$LINE", "");
                }
            }

            List<string> messages = new List<string>();
            if (changeInModifyMethodOFAIoutput)
            {
                messages.Add("Existing RESULTS CMOST AI keywords in file (" + fullPath + ") is commented out.");
            }
            if (changeInCommentIdentifier)
            {
                messages.Add("User defined COMMENT indicator is changed to the default format(**) in file (" + fullPath + ").");
            }
            // When both flags are set, the RESULTS message comes before the comment-label message,
            // joined by a newline. With no change, the method returns false and an empty message.
            if (changeInCommentIdentifier || changeInModifyMethodOFAIoutput)
            {
                changeMessage = string.Join(Environment.NewLine, messages.ToArray());
                return true;
            }
            changeMessage = string.Empty;
            return false;
        }
    }
}
