/*
 * Generates schedule blocks for the active well and recurrent events of a derived case and places
 * them into a simulator dataset in time order. Each event expands to one or more times, and each
 * time gets its content (fixed text or an evaluated formula) wrapped in start and end comment
 * lines that name the event. Cards that share a time are merged into one text. The dataset path
 * scans the lines for DATE or TIME keywords and turns each into a DateTime measured from the
 * simulation start. It then writes the pending cards that fall before that time, followed by a
 * regenerated header. Lab units measure offsets in minutes, other units in days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SYVOLIA.CmostPlus.Basics;
using cmostx.connections.shared;

namespace cmostx.connections.legacy
{
    public class WellRecurrentEventProcessor
    {
        public WellRecurrentEventProcessor(DerivedCaseInstructions instructions)
        {
            this.parameters = instructions.Parameters;
            // parValues is keyed by parameter name, which GetParameterDoubleValue and the formula
            // variables rely on.
            this.parValues = instructions.GetCombinedDictionary();
            this.wellEvents = instructions.WellEvents;
            this.language = instructions.ParFormulaLanguage;
            this.simulationStart = instructions.SimulationStart;
            this.simulationEnd = instructions.SimulationEnd;
            this.isLabUnit = instructions.IsLabUnit;
        }
        /// <summary>
        /// Gives each generated card its own header, one per time, without touching any dataset.
        /// The order follows the time-sorted dictionary from GenerateNewTimeCard.
        /// </summary>
        public string PreviewTimeCards()
        {
            Dictionary<DateTime, string> newTimeCards = GenerateNewTimeCard();
            StringBuilder newDatasetLines = new StringBuilder();
            foreach (var aTimeCard in newTimeCards)
            {
                InsertOneTimeCard(newDatasetLines, aTimeCard, false);
            }
            return newDatasetLines.ToString();
        }
        public string[] GenerateAndAddNewTimeTablesToDataset(string[] datasetLines)
        {
            Dictionary<DateTime, string> newTimeCards = GenerateNewTimeCard();

            var appendedDataset = AddTimeEventCardsToLines(datasetLines, newTimeCards);
            // The builder ends with a line break, so the returned array has a final empty element.
            // Any line-ending style in the rebuilt text is split correctly.
            var appendedDatasetLines = appendedDataset.ToString().Split(new string[] { "\r\n", "\r", "\n" },
                                                                        StringSplitOptions.None);
            return appendedDatasetLines;

        }
        /// <summary>
        /// Cards strictly earlier than a keyword line are written just before it. A card at exactly
        /// the time of a dataset keyword line is held until the next keyword line and then written
        /// without a header, so it lands at the end of that time's existing block. Cards later than
        /// the last keyword line are not written.
        /// </summary>
        private StringBuilder AddTimeEventCardsToLines(string[] datasetLines,
                                               Dictionary<DateTime, string> newTimeCardsPool)
        {
            var appendedDataset = new StringBuilder();
            // This holds MinValue before the first keyword line, so every card written there gets
            // its own header.
            DateTime lastTimecardAdded = DateTime.MinValue;
            foreach (string aline in datasetLines)
            {
                // A keyword line is not copied. It is replaced by a regenerated header, so any
                // other text on it, such as a trailing comment, is lost.
                if (CheckIfLineContainsDateTimeKeyword(aline))
                {
                    // A line whose time cannot be read gives MinValue, so no card is written
                    // before it.
                    var datePoint = GetTimePointFromTimeLine(aline, this.simulationStart);

                    //before current datePoint, need to add new cards first if exist
                    var timeCardsToAdd = GetCardToAdd(datePoint, newTimeCardsPool);
                    foreach (var aTimeCard in timeCardsToAdd)
                    {
                        bool noHeader = aTimeCard.Key == lastTimecardAdded;
                        InsertOneTimeCard(appendedDataset, aTimeCard, noHeader);
                        // Removing each written card keeps it from being written again at a later
                        // keyword line.
                        newTimeCardsPool.Remove(aTimeCard.Key);

                    }

                    // the one currently processing
                    appendedDataset.AppendLine(GetTimeCardHeader(datePoint));
                    lastTimecardAdded = datePoint;
                }
                else
                {
                    appendedDataset.AppendLine(aline);
                }
            }

            return appendedDataset;
        }

        private Dictionary<DateTime, string> GenerateNewTimeCard()
        {
            Dictionary<DateTime, string> keyValuePairs = new Dictionary<DateTime, string>();
            foreach (WellRecurrentEvent we in this.wellEvents)
            {
                if (we.Active)
                {
                    foreach (var oneTimeCard in GenerateNewTimeCards(we))
                    {

                        // Cards from different events at the same time are joined with a line
                        // break into one entry.
                        if (keyValuePairs.Keys.Contains(oneTimeCard.Key))
                        {
                            keyValuePairs[oneTimeCard.Key] += Environment.NewLine + oneTimeCard.Value;
                        }
                        else
                        {
                            keyValuePairs.Add(oneTimeCard.Key, oneTimeCard.Value);
                        }
                    }
                }
            }

            return keyValuePairs.OrderBy(x => x.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        private IEnumerable<KeyValuePair<DateTime, string>> GetCardToAdd(DateTime currentDatePoint, Dictionary<DateTime, string> allNewTimeCards)
        {
            // ToList takes a snapshot, so the caller can remove entries from the dictionary while
            // looping over the result.
            return allNewTimeCards.Where(aTimeCard => aTimeCard.Key < currentDatePoint).ToList();
        }

        /// <param name="noHeader">If true, no header will be added above line content</param>
        private void InsertOneTimeCard(StringBuilder aBuilder, KeyValuePair<DateTime, string> aCard, bool noHeader)
        {
            if (!noHeader)
            {
                string aHeaderLine = GetTimeCardHeader(aCard.Key);
                aBuilder.AppendLine(aHeaderLine);
            }

            aBuilder.AppendLine(aCard.Value);
        }

        private string GetTimeCardHeader(DateTime time)
        {
            // Example with field units: start 2020-01-01 and time 2020-03-01 12:00 give 12
            // remaining hours, so the date part is "2020 3 1.5" and the header is "DATE 2020 3 1.5
            // **TIME = 60.5". In lab units, 45.5 minutes after the start gives "TIME 45.5".
            double elapsedTime = this.isLabUnit ? (time - this.simulationStart).TotalMinutes : (time - this.simulationStart).TotalDays;
            string header;
            if (this.isLabUnit)
            {
                header = string.Format("TIME {0}", elapsedTime.ToString("G7", CultureInfo.InvariantCulture));
            }
            else
            {
                var dateTimeRounded = new DateTime(time.Year, time.Month, time.Day);
                var hoursRemaining = (time - dateTimeRounded).TotalHours;
                var dayTime = time.ToString("yyyy M d", CultureInfo.InvariantCulture) + (hoursRemaining / 24).ToString(".###", CultureInfo.InvariantCulture);

                header = string.Format("DATE {0} **TIME = {1}", dayTime, elapsedTime.ToString("G7", CultureInfo.InvariantCulture));
            }
            return header;
        }

        private static bool CheckIfLineContainsDateTimeKeyword(string aLine)
        {
            // Whole-line comments and RESULTS lines are rejected first. The rest of the check
            // ignores anything after **.
            string tempLine = aLine.ToUpper().TrimStart();
            //much easier to detect RESULTS DATE
            if (tempLine.StartsWith("RESULTS") || tempLine.StartsWith("**"))
            {
                return false;
            }

            string lineWithoutComment = (!tempLine.Contains("**")) ? tempLine : tempLine.Substring(0, tempLine.IndexOf("**"));

            if (lineWithoutComment.Contains("DATE") || lineWithoutComment.Contains("TIME"))
            {
                // Only the first token counts, so a line such as WELL 'DATE1' is not a keyword
                // line.
                string firstToken = lineWithoutComment.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries)[0];
                if (firstToken == "DATE" || firstToken == "*DATE" || firstToken == "TIME" || firstToken == "*TIME")
                {
                    return true;
                }
            }

            return false;
        }

        private DateTime GetTimePointFromTimeLine(string aLine, DateTime SimulationStartTime)
        {
            DateTime result = DateTime.MinValue;
            bool isTimeLine = false;

            string tempLine = aLine.Trim().ToUpper();
            string splitLine = (tempLine.Contains("**")) ? tempLine.Substring(0, tempLine.IndexOf("**")) : tempLine;
            // TIME anywhere before the comment marks a TIME line. Otherwise the text after DATE is
            // read as year, month, day and an optional day fraction.
            if (splitLine.Contains("Time".ToUpper()))
            {
                isTimeLine = true;
            }

            if (!isTimeLine)
            {
                Regex dateRegex = new Regex(@"(?<=date)[\s\t]*\d*\s*\d*\s*\d*\.?\d*",
                                      RegexOptions.IgnoreCase);
                Match dateMatch = dateRegex.Match(splitLine);
                if (dateMatch.Success)
                {
                    // Example: " 2020 3 1.5" splits into "2020 3 1", which is parsed as the date,
                    // and a fraction of 0.5, which adds half a day.
                    if (dateMatch.Value.Contains("."))
                    {
                        string date = dateMatch.Value.Split(".".ToArray())[0];
                        double days = double.Parse("0." + dateMatch.Value.Split(".".ToArray())[1], CultureInfo.InvariantCulture);
                        result = DateTime.Parse(date, CultureInfo.InvariantCulture) + TimeSpan.FromDays(days);
                    }
                    else
                    {
                        result = DateTime.Parse(dateMatch.Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            else
            {
                Regex timeRegex = new Regex(@"(?<=time)[\s\t]*\d+\.?\d*", RegexOptions.IgnoreCase);
                Match timeMatch = timeRegex.Match(splitLine);
                if (timeMatch.Success)
                {
                    double aValue = double.Parse(timeMatch.Value, CultureInfo.InvariantCulture);
                    // TIME values are offsets from the simulation start, in minutes for lab units
                    // and days otherwise, matching GetTimeCardHeader.
                    if (isLabUnit)
                    {
                        result = simulationStart + TimeSpan.FromMinutes(aValue);
                    }
                    else
                    {
                        result = simulationStart + TimeSpan.FromDays(aValue);
                    }
                }
            }
            return result;
        }

        private Dictionary<DateTime, string> GenerateNewTimeCards(WellRecurrentEvent we)
        {
            var aDict = new Dictionary<DateTime, string>();

            //Generate at least one event
            int index = 0;

            DateTime eventTime = GetDateTimeInCurrentCycle(we, index);
            // A one-time event gives one card at its start, and only when that start is not after
            // the simulation end. The start is not checked against the simulation start.
            if (we.IsOneTime)
            {
                if (eventTime <= this.simulationEnd)
                {
                    string neweventCardContent = GetContentOfNewTimeCard(we, eventTime);
                    aDict.Add(eventTime, neweventCardContent);
                }
            }
            else
            {
                // Example: start 0, frequency 30 days and end 100 days give cards at days 0, 30,
                // 60 and 90. The end is already capped at the simulation end.
                DateTime endEventTime = GetEndDateTime(we);
                // Recurring events repeat from start to end, both included. A frequency of zero or
                // less gives the first event only.
                while (eventTime <= endEventTime && (index == 0 || GetFrequency(we) > 0))
                {
                    string aNewEventCardContent = GetContentOfNewTimeCard(we, eventTime);
                    if (!aDict.ContainsKey(eventTime))
                    {
                        aDict.Add(eventTime, aNewEventCardContent);
                    }
                    index++;

                    eventTime = GetDateTimeInCurrentCycle(we, index);

                }
            }

            return aDict;
        }

        private string GetContentOfNewTimeCard(WellRecurrentEvent we, DateTime dateTime)
        {
            // Formula events are evaluated at each event time, so the occurrences can differ.
            // Other events repeat the same text.
            var content = we.IsUseFormula ? GenerateContentFromFormula(we, dateTime) : we.Content;
            var commentsBegin = "**[Start] Generated by CMOST AI Well & Recurrent Event: '" + we.Name + "'" + Environment.NewLine;
            var commentsEnd = "**[End]   Generated by CMOST AI Well & Recurrent Event: '" + we.Name + "'" + Environment.NewLine;

            return (commentsBegin + content + Environment.NewLine + commentsEnd);
        }

        private string GenerateContentFromFormula(WellRecurrentEvent we, DateTime dateTime)
        {
            // A copy is used, so the elapsed-time variables for this time replace same-named
            // parameters without changing parValues.
            var dict = new Dictionary<string, string>(this.parValues);
            foreach (var elapsedTimeVar in we.GetElapsedTimeVarsValues(dateTime))
            {
                if (dict.ContainsKey(elapsedTimeVar.Key))
                {
                    dict.Remove(elapsedTimeVar.Key);
                }
                dict.Add(elapsedTimeVar.Key, elapsedTimeVar.Value);
            }

            var cmostFormula = new CmostFormula(we.Formula, dict, this.language);
            string newFormula;
            // A failed evaluation puts the error message itself into the card instead of stopping
            // generation.
            if (!cmostFormula.EvaluateToString(out newFormula, out string errMessage))
            {
                newFormula = errMessage;
            }

            return newFormula;
        }

        private DateTime GetDateTimeInCurrentCycle(WellRecurrentEvent we, int index)
        {
            if (we.IsOneTime)
            {
                return GetStartDateTime(we);
            }
            // Each occurrence is computed from the start as index times frequency, rather than
            // added to the previous time, so rounding does not accumulate.
            return GetStartDateTime(we) + (isLabUnit ? TimeSpan.FromMinutes(index * GetFrequency(we)) : TimeSpan.FromDays(index * GetFrequency(we)));
        }

        private DateTime GetStartDateTime(WellRecurrentEvent we)
        {
            // The start is an offset from the simulation start, taken from a parameter value or
            // from the fixed value on the event.
            double parameterValue = (we.IsStartUseParameter) ? GetParameterDoubleValue(we.StartParameterGuid) : we.StartTimeDoubleValue;
            return (this.isLabUnit) ? (this.simulationStart + TimeSpan.FromMinutes(parameterValue)) : (this.simulationStart + TimeSpan.FromDays(parameterValue));
        }

        private DateTime GetEndDateTime(WellRecurrentEvent we)
        {
            double endTimeFromForm = we.GetEndTimeDoubleValue(this.simulationStart, this.simulationEnd, this.isLabUnit);
            double parameterValue = (we.IsEndUseParameter) ? GetParameterDoubleValue(we.EndParameterGuid) : endTimeFromForm;
            DateTime dateTime = (this.isLabUnit)
                                    ? (this.simulationStart + TimeSpan.FromMinutes(parameterValue))
                                    : (this.simulationStart + TimeSpan.FromDays(parameterValue));
            // The end is capped at the simulation end, so no recurring card goes past it.
            return (dateTime <= this.simulationEnd) ? dateTime : this.simulationEnd;
        }

        private double GetFrequency(WellRecurrentEvent we)
        {
            return (!we.IsFreqUseParameter) ? we.FrequencyDayOrMin : GetParameterDoubleValue(we.FreqParameterGuid);
        }

        private double GetParameterDoubleValue(Guid parameterGuid)
        {
            string name = this.parameters.Find(x => x.Guid == parameterGuid)?.Name;
            double value;
            // Returns 0.0 when no parameter has the guid or its value is not numeric. For a
            // frequency this leaves only the first occurrence, and for a start it places the event
            // at the simulation start.
            return name == null || !this.parValues[name].CmostIsDouble(out value) ? 0.0 : value;
        }

        private readonly List<Parameter> parameters;
        private readonly Dictionary<string, string> parValues;
        private readonly List<WellRecurrentEvent> wellEvents;
        private readonly FormulaLanguages language;
        private readonly DateTime simulationStart;
        private readonly DateTime simulationEnd;
        private readonly bool isLabUnit;
    }
}
