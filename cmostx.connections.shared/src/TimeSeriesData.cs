/*
 * Holds a time series as an ordered list of TsPoint time/value pairs with descriptive metadata,
 * and builds such lists from simulator records, user-defined formulas and unit changes. Simulator
 * records enter through the first Create overload, which validates them, places their numeric
 * times relative to ReferenceTime (minutes in Lab units, days otherwise), optionally thins them
 * with RamerDouglasPeucker and, for Daily, Monthly, Quarterly or Yearly properties, reshapes them
 * into steps. User-defined series are evaluated point by point from a formula and then optionally
 * averaged, differentiated or integrated. For storage, PrepareForSerialization packs TsPoints into
 * two Base64 arrays relative to ReferenceTime and CompleteDeserialization rebuilds them, so
 * ReferenceTime must match on both sides. GetTsPoint and the interpolation behind GetYValueAt
 * share one remembered search index, previousFindIndex.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using SYVOLIA.CmostPlus.MathPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace cmostx.connections.shared
{

    /// <summary>
    /// This class is used for connections.
    /// </summary>

    [XmlInclude(typeof(WeightedTimeSeriesData))]
    public class TimeSeriesData : VectorData
    {
        #region Fields

        /// <summary>
        /// ReferenceTime anchors every stored offset: imported record times and the serialized
        /// DaysOffsetBase64 values are both measured from it, so changing it after serialization
        /// shifts every rebuilt point.
        /// </summary>
        protected DateTime referenceTime = Constants.VeryOldDateTime;
        protected string yUnitLabel = string.Empty;
        /// <summary>
        /// These two strings carry TsPoints in serialized form: PrepareForSerialization writes them
        /// and CompleteDeserialization reads them, and they are not updated when TsPoints changes
        /// in between.
        /// </summary>
        protected string daysOffsetBase64 = string.Empty;
        protected string yValuesBase64 = string.Empty;

        private readonly CancellationTokenSource myUtsCalculationCancellationTokenSource;
        /// <summary>
        /// Cache for GetCoalescenceData; because T1 starts at VeryNewDateTime, T2 at
        /// VeryOldDateTime and the array is null, the first call always computes.
        /// </summary>
        private double[] coalescenceData;
        private DateTime coalescenceDataT1 = Constants.VeryNewDateTime;
        private DateTime coalescenceDataT2 = Constants.VeryOldDateTime;
        #endregion

        #region Public Properties

        /// <summary>
        /// base time for the times offset array.
        /// </summary>
        public DateTime ReferenceTime
        {
            get { return referenceTime; }
            set { referenceTime = value; }
        }

        /// <summary>
        /// Y-axis unit label.
        /// </summary>
        public string YUnitLabel
        {
            get { return yUnitLabel; }
            set { yUnitLabel = value; }
        }

        /// <summary>
        /// Serialized Base64 string of the daysOffsetArray.
        /// </summary>
        public string DaysOffsetBase64
        {
            // Holds whatever PrepareForSerialization last wrote; CompleteDeserialization reads it
            // as is.
            get { return daysOffsetBase64; }
            set { daysOffsetBase64 = value; }
        }

        /// <summary>
        /// Serialized Base64 string of the yValueArray.
        /// </summary>
        public string YValuesBase64
        {
            get { return yValuesBase64; }
            set { yValuesBase64 = value; }
        }

        /// <summary>
        /// The all important DateTime and Y value containers.
        /// </summary>
        [XmlIgnore]
        public List<TsPoint> TsPoints { get; } = new List<TsPoint>();

        /// <summary>
        /// The first TS point or null.
        /// </summary>
        public TsPoint FirstTsPoint => TsPoints.Count < 1 ? null : TsPoints[0];

        /// <summary>
        /// The last TS point or null.
        /// </summary>
        public TsPoint LastTsPoint => TsPoints.Count < 1 ? null : TsPoints[TsPoints.Count - 1];

        /// <summary>
        /// Title of the TimeSeriesData used as the Time-Axis title for plots.
        /// </summary>
        public string TimeAxisTitle => "Time";

        /// <summary>
        /// Title of the TimeSeriesData used as the Y-Axis title for plots.
        /// </summary>
        public string YAxisTitle {
            get {
                // Example: OriginName "P1", PropertyName "Oil Rate" and yUnitLabel "bbl/day" give
                // "P1 Oil Rate (bbl/day)"; an empty OriginName gives "Oil Rate (bbl/day)", and an
                // empty label drops the parentheses.
                string title = string.IsNullOrEmpty(OriginName) ? PropertyName : OriginName + " " + PropertyName;
                if (!string.IsNullOrEmpty(yUnitLabel))
                    title += " (" + yUnitLabel + ")";
                return title;
            }
        }
        #endregion

        /// <inheritdoc/>
        public TimeSeriesData() : base() { }

        #region Public Static Methods

        /// <summary>
        /// Create a new CmostTSData from a time series record from study file.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="unit"></param>
        /// <param name="filtering"></param>
        /// <returns></returns>
        public static TimeSeriesData Create(TsRecordEntity record, WorkingUnits unit, bool filtering)
        {
            // The initializer copies identity fields from the record and names the series
            // FamilyName_ItsKey; Creator is set to Simulator here, which is what later lets
            // importEntityRecordData apply the step reshaping.
            var newTs = new TimeSeriesData() { Creator = DataCreator.Simulator, DataSource = record.Source, OriginType = record.OriginType, OriginName = record.OriginName, PropertyName = record.PropertyName, UnitSystem = unit, SeriesShortName = record.FamilyName, SeriesName = record.FamilyName + "_" + record.ItsKey };
            // Validation comes before import because the XY conversion indexes Times and Values
            // together and assumes both are non-null and equally long; an invalid record throws
            // instead of producing an empty series.
            if (ValidateEntityRecord(record))
                newTs.importEntityRecordData(record, filtering);
            else
                throw new SYVOLIASr3FhfDataException($"Time series record is invalid for '{record.FamilyName}'{Environment.NewLine}Data ID={record.ItsKey}");

            return newTs;
        }

        /// <summary>
        /// Builds a series by evaluating a user-defined formula over the store's calculation times;
        /// OriginName is always UserDefinedTimeSeries.UserDefinedOriginName, and the short name is
        /// the file-name part of vdrFullPath.
        /// </summary>
        public static TimeSeriesData Create(CmostVectorDataStore vdr, FormulaLanguages lan, WorkingUnits unit, UserDefinedTimeSeries uts, string vdrFullPath)
        {
            var newTs = new TimeSeriesData() { Creator = DataCreator.Simulator, DataSource = uts.FieldDataIdentifier.Source, OriginType = uts.FieldDataIdentifier.OriginType, OriginName = UserDefinedTimeSeries.UserDefinedOriginName, PropertyName = uts.Name, UnitSystem = unit, YUnitLabel = uts.UnitLabel, SeriesShortName = System.IO.Path.GetFileName(vdrFullPath) };
            // The token passed here is a default CancellationToken, which never signals, so the
            // calculation loop runs over every calculation time.
            newTs.calculateUserDefined(vdr, unit, lan, uts, new CancellationToken());
            // update series name
            newTs.SeriesName = $"{newTs.SeriesShortName}_{newTs.DataSource}_{newTs.OriginType}_{newTs.OriginName}_{newTs.PropertyName}";
            return newTs;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new object and leaves this one untouched; the target created here is a plain
        /// TimeSeriesData, which matters for the weighted branch of ConvertDataToNewUnits.
        /// </summary>
        public virtual TimeSeriesData ConvertToNewUnits(WorkingUnits newUnits)
        {
            var newTimeSeries = new TimeSeriesData();
            ConvertDataToNewUnits(this, newTimeSeries, newUnits);
            return newTimeSeries;
        }

        /// <summary>
        /// Copies metadata, rebuilds the unit label and converts each Y value from the source's
        /// UnitSystem to newUnits while keeping the times; the target's TsPoints are cleared first,
        /// so earlier content is replaced, not merged.
        /// </summary>
        public static void ConvertDataToNewUnits(TimeSeriesData tsOldUnits, TimeSeriesData tsNewUnits, WorkingUnits newUnits)
        {
            tsNewUnits.Creator = tsOldUnits.Creator;
            tsNewUnits.SolutionCategory = tsOldUnits.SolutionCategory;
            tsNewUnits.DataSource = tsOldUnits.DataSource;
            tsNewUnits.OriginType = tsOldUnits.OriginType;
            tsNewUnits.OriginName = tsOldUnits.OriginName;
            tsNewUnits.PropertyName = tsOldUnits.PropertyName;
            tsNewUnits.UnitSystem = newUnits;
            tsNewUnits.YUnitLabel = tsOldUnits.YUnitLabel;
            tsNewUnits.SeriesShortName = tsOldUnits.SeriesShortName;
            tsNewUnits.SeriesName = tsOldUnits.SeriesName;
            tsNewUnits.ExperimentID = tsOldUnits.ExperimentID;

            // The label is rebuilt from the dimension list in the new unit system rather than
            // converted from the old label; for example, a string "m3 / day" would become "m³/day"
            // after the replacements.
            var newUnitsLabel = UnitConversions.GetUnitString(tsOldUnits.PropertyUnitDims, newUnits).Replace(" / ", "/");
            newUnitsLabel = newUnitsLabel.Replace("m3", "m³"); // regular fonts do not have 'm3' as a single character, but do have 'm³'.
            newUnitsLabel = newUnitsLabel.Replace("ft3", "ft³");
            tsNewUnits.YUnitLabel = newUnitsLabel;

            // Clearing before AddRange makes the target end with exactly the source's dimensions,
            // even if it was reused.
            tsNewUnits.PropertyUnitDims.Clear();
            tsNewUnits.PropertyUnitDims.AddRange(tsOldUnits.PropertyUnitDims); // value of the y-variable will be the same, but units will now be different.

            tsNewUnits.TsPoints.Clear();
            foreach (var tspoint in tsOldUnits.TsPoints)
                tsNewUnits.TsPoints.Add(new TsPoint(tspoint.Time, UnitConversions.ConvertValue<float>(tspoint.Y, tsOldUnits.PropertyUnitDims, tsOldUnits.UnitSystem, newUnits)));

            //also convert the weighted ts in mcyh file if there's any
            if (tsOldUnits is WeightedTimeSeriesData weightedTsOldUnits)
            {
                // The cast expects a WeightedTimeSeriesData target whenever the source is
                // weighted; a plain target gives null here and the next line throws
                // NullReferenceException.
                var weightedTsNewUnits = tsNewUnits as WeightedTimeSeriesData;
                // Weights and compressed weights are copied unchanged; only the weighted Y values
                // are unit-converted, using the source's dimensions and unit system.
                weightedTsNewUnits.CompressedWeights = weightedTsOldUnits.CompressedWeights;
                weightedTsNewUnits.WeightedTsPoints.Clear();
                foreach (var tspoint in weightedTsOldUnits.WeightedTsPoints)
                    weightedTsNewUnits.WeightedTsPoints.Add(new WeightedTsPoint(tspoint.Time, UnitConversions.ConvertValue<float>(tspoint.Y, weightedTsOldUnits.PropertyUnitDims, weightedTsOldUnits.UnitSystem, newUnits), tspoint.Weight));
            }
        }

        public override void PrepareForSerialization()
        {
            // Offsets are taken against the current ReferenceTime, so the same ReferenceTime must
            // be in place when CompleteDeserialization runs; otherwise every rebuilt time shifts
            // by the difference.
            DaysOffsetBase64 = CompressUtilities.WriteDoubleArrayToBase64String(GetDaysOffsetArray(ReferenceTime));
            YValuesBase64 = CompressUtilities.WriteFloatArrayToBase64String(GetYValueArray());
        }

        protected override void CompleteDeserialization()
        {
            // TsPoints is rebuilt from scratch. The two arrays must be equally long, because vals
            // is indexed over the length of days and a shorter vals throws
            // IndexOutOfRangeException; an offset of 1.5 puts a point 36 hours after
            // ReferenceTime.
            TsPoints.Clear();
            var days = CompressUtilities.ReadDoubleArrayFromBase64String(DaysOffsetBase64);
            var vals = CompressUtilities.ReadFloatArrayFromBase64String(YValuesBase64);
            for (int i = 0; i < days.Length; i++)
                TsPoints.Add(new TsPoint(ReferenceTime.AddDays(days[i]), vals[i]));
        }

        public void DoCompleteDeserialization()
        {
            // Makes the protected rebuild callable from outside, for code that sets ReferenceTime
            // and the two Base64 properties itself and then needs TsPoints filled.
            this.CompleteDeserialization();
        }

        public override string ComposeDataKey()
        {
            // The key uses only Source, OriginType, OriginName and PropertyName, so series that
            // differ just in unit system or creator share a key.
            return CmostVectorDataStore.ComposeTsDataKey(this.Source, this.OriginType, this.OriginName, this.PropertyName);
        }

        /// <summary>
        /// Overwrites the identity fields, unit label and dimensions from the record and replaces
        /// all points.
        /// </summary>
        protected void importEntityRecordData(TsRecordEntity record, bool dataFiltering)
        {
            this.DataSource = record.Source;
            this.OriginType = record.OriginType;
            this.OriginName = record.OriginName;
            this.PropertyName = record.PropertyName;
            this.YUnitLabel = record.PropertyStringUnit;
            this.PropertyUnitDims.Clear();
            this.PropertyUnitDims.AddRange(record.PropertyUnitDims); // value of the y-variable will be the same, but units will now be different.

            // This must precede the point loop, because convertDoubleToDateTime adds each record
            // time to ReferenceTime.
            ReferenceTime = DateConversionExtension.CmostParseDoubleDate(record.StartTime);

            var tsXYPoints = convertEntityRecordToXYPoints(record, dataFiltering);

            TsPoints.Clear();
            for (int i = 0; i < tsXYPoints.Length; i++)
            {
                var xyPoint = tsXYPoints[i];

                // X counts minutes in Lab units and days otherwise; Y is the record's float,
                // possibly after thinning.
                TsPoints.Add(new TsPoint(convertDoubleToDateTime(xyPoint.X), xyPoint.Y));
            }

            // handle Daily, Monthly, Quarterly and Yearly for simulator results only                                                                                                  
            if (this.Creator == DataCreator.Simulator)
                handleDailyMonthlyQuarterlyYearly();
        }

        /// <summary>
        /// Pairs Times and Values by index, then thins them with RamerDouglasPeucker unless
        /// filtering is off or there are fewer than 50 points.
        /// </summary>
        private DoubleFloatXYPoint[] convertEntityRecordToXYPoints(TsRecordEntity record, bool dataFiltering)
        {
            // at this point the x & y arrays are by definition; 1) the same length and 2) not null

            int length = record.Times.Length;
            var tsXYPoints = new DoubleFloatXYPoint[length];
            for (int i = 0; i < length; i++)
                tsXYPoints[i] = new DoubleFloatXYPoint(record.Times[i], record.Values[i]);

            // Data is usually monotonically increasing, so the RDP algorithm does not have
            // a good chance of removing many points. For this reason, we should throw away
            // some points in advance. 
            // http://en.wikipedia.org/wiki/Ramer%E2%80%93Douglas%E2%80%93Peucker_algorithm#Reasons_for_limiting_the_number_of_computations
            float epsilon = 0.0035f;

            if (tsXYPoints.Length < 50 || (dataFiltering == false))
                return tsXYPoints; // never filter the data in this case

            // For Daily properties with more than 1000 points, epsilon grows with the count: 2000
            // points give 0.0035 + 2000 × 0.001 × 0.02 = 0.0435, so longer series are thinned
            // harder.
            if (!string.IsNullOrEmpty(PropertyName) && PropertyName.CmostContainsIgnoreCase("Daily") && tsXYPoints.Length > 1000)
                epsilon = 0.0035f + (tsXYPoints.Length * 0.001f * 0.02f);

            return RamerDouglasPeucker.ReducePoints(tsXYPoints, epsilon);
        }

        /// <summary>
        /// Returns true at the first NaN or infinite Y; an empty list returns false.
        /// </summary>
        public bool HasInvalidTsPoint()
        {
            foreach (var point in TsPoints)
            {
                if (float.IsNaN(point.Y) || float.IsInfinity(point.Y))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Value of the point with the smallest y-value.
        /// </summary>
        /// <returns></returns>
        public float GetMinimumY()
        {
            // Enumerable.Min on an empty sequence throws InvalidOperationException, so callers
            // need at least one point; the same holds for GetMaximumY.
            return TsPoints.Min(point => point.Y);
        }

        /// <summary>
        /// Value of the point with the largest y-value.
        /// </summary>
        /// <returns></returns>
        public float GetMaximumY()
        {
            return TsPoints.Max(point => point.Y);
        }

        /// <summary>
        /// Get interpolated Y value at the requested DateTime.
        /// </summary>
        /// <param name="theDateTime"></param>
        /// <returns></returns>
        public double GetYValueAt(DateTime theDateTime)
        {
            // With fewer than two points, WinsmorPV data answers only near its single point, other
            // creators treat one point as a constant, and an empty series gives NaN.
            if (TsPoints.Count < 2)
            {
                if (Creator == DataCreator.WinsmorPV)
                {
                    if (FirstTsPoint == null)
                        return double.NaN;

                    var delta = theDateTime - FirstTsPoint.Time;
                    var deltaT = Math.Abs(delta.TotalSeconds);
                    // Example: for a single point at T, a query at T+4 s returns its Y, while a
                    // query at T−6 s returns NaN because the absolute gap is 6 s.
                    return deltaT <= 5 ? FirstTsPoint.Y : double.NaN;  // within 5 seconds of the single time-point
                }

                if (TsPoints.Count == 1)
                    return FirstTsPoint.Y;  // constant value for CMOST and CMOCOMP

                return double.NaN;
            }

            // Both bounds are inclusive, so a query exactly at the first or last time is
            // interpolated and returns that point's Y.
            if ((theDateTime >= FirstTsPoint.Time) && (theDateTime <= LastTsPoint.Time))
                return doInterpolation(theDateTime);  // interpolate

            if (Creator == DataCreator.WinsmorPV)
                return double.NaN;

            // Outside the range, non-WinsmorPV series clamp: earlier queries get the first Y and
            // later ones the last Y.
            return theDateTime < FirstTsPoint.Time ? FirstTsPoint.Y : LastTsPoint.Y; // no need to interpolate.
        }

        /// <summary>
        /// Get the simulation time-span.
        /// </summary>
        public TimeSpan GetSimulationTimeSpan()
        {
            // Uses list order, not the minimum and maximum times, so the result is the true span
            // only when TsPoints is in time order; fewer than two points give a zero span.
            if (TsPoints.Count >= 2)
            {
                var firstTime = TsPoints[0].Time;
                var lastTime = TsPoints[TsPoints.Count - 1].Time;
                return lastTime - firstTime;
            }

            return new TimeSpan(0);
        }

        /// <summary>
        /// Points are matched with TsPoint.MatchTime, which accepts a gap under 0.5 s or under
        /// 0.001 percent of the query's distance from ReferenceTime plus 1 s; for a query 1000 days
        /// after ReferenceTime, that tolerance is about 864 s. Returns null if no point matches.
        /// </summary>
        public TsPoint GetTsPoint(DateTime theTime)
        {
            // We know here that, we are dealing with relatively small number of points (say 300-ish), but on lower end, it could be as small as 10 or so.
            // For a list of 300 items, binary search will not really achieve `maximum benefit`, therefore, linear search was chosen here. 
            // However, on a list of 10 items, caching the previous search index will gain benefit. 

            for (int i = previousFindIndex; i < TsPoints.Count; i++)
            {
                var tspoint = TsPoints[i];
                if (tspoint.MatchTime(theTime, ReferenceTime))
                {
                    // Remembering the hit lets lookups in ascending time order start at or near
                    // the right index; doInterpolation moves the same index, so mixed calls can
                    // send this search into its second pass.
                    previousFindIndex = i;
                    return tspoint;
                }
            }

            // forward search failed, do search again but in reverse 
            for (int i = 0; i < Math.Min(previousFindIndex, TsPoints.Count); i++)
            {
                var tspoint = TsPoints[i];
                if (tspoint.MatchTime(theTime, ReferenceTime))
                {
                    previousFindIndex = i;
                    return tspoint;
                }
            }

            return null;
        }

        public bool IsDailyMonthlyQuarterlyYearly()
        {
            // Any of the four words found in PropertyName through CmostContainsIgnoreCase marks
            // the series; a null or empty name is never marked.
            if (!string.IsNullOrEmpty(PropertyName))
                if (PropertyName.CmostContainsIgnoreCase("Daily") || PropertyName.CmostContainsIgnoreCase("Monthly") || PropertyName.CmostContainsIgnoreCase("Quarterly") || PropertyName.CmostContainsIgnoreCase("Yearly"))
                    return true;
            return false;
        }

        /// <summary>
        /// Return an array of time offsets, relative to the specified reference time.
        /// </summary>
        /// <param name="theReferenceTime"></param>
        /// <returns></returns>
        public double[] GetDaysOffsetArray(DateTime theReferenceTime)
        {
            // Example: a point 36 hours after theReferenceTime gives 1.5, and points before it
            // give negative offsets.
            var daysOffset = new double[TsPoints.Count];
            for (int i = 0; i < TsPoints.Count; i++)
                daysOffset[i] = (TsPoints[i].Time - theReferenceTime).TotalDays;
            return daysOffset;
        }

        public float[] GetYValueArray()
        {
            return TsPoints.Select(point => point.Y).ToArray();
        }

        public List<DateTime> GetDateTimesList()
        {
            return TsPoints.Select(point => point.Time).ToList();
        }

        public void CancelUserDefinedCalculation()
        {
            myUtsCalculationCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Samples GetYValueAt at CoalescenceDataPoints evenly spaced times from t1 to t2, with
        /// both ends included; the returned array is the cached instance itself, so changes a
        /// caller makes to it persist in later results for the same window.
        /// </summary>
        public double[] GetCoalescenceData(DateTime t1, DateTime t2)
        {
            if (coalescenceDataT1 != t1 || coalescenceDataT2 != t2 || coalescenceData == null) // only recalculate if time span changed.
            {
                coalescenceDataT1 = t1;
                coalescenceDataT2 = t2;

                coalescenceData = new double[CoalescenceDataPoints]; // scan with 200 points

                // With N samples the step is the window divided by N−1; for example, 11 samples
                // over 10 days give 1-day steps, starting at t1 and ending exactly at t2.
                double timeDiff = (coalescenceDataT2 - coalescenceDataT1).TotalDays / (coalescenceData.Length - 1);
                for (int i = 0; i < coalescenceData.Length; i++)
                    coalescenceData[i] = GetYValueAt(coalescenceDataT1.AddDays(i * timeDiff));
            }

            return coalescenceData;
        }
        #endregion

        /// <summary>
        /// These checks are the preconditions convertEntityRecordToXYPoints relies on: both arrays
        /// present, non-empty and equally long; a null record fails here instead of throwing.
        /// </summary>
        public static bool ValidateEntityRecord(TsRecordEntity record)
        {
            if (record == null)
                return false;
            if (record.Times == null)
                return false;
            if (record.Values == null)
                return false;
            if (record.Times.Length == 0)
                return false;
            if (record.Values.Length == 0)
                return false;
            if (record.Times.Length != record.Values.Length)
                return false;
            return true;
        }

        /// <summary>
        /// Evaluates the formula once per calculation time with that time's variables, keeps only
        /// evaluations that succeed and are not NaN, then applies the configured transformation; an
        /// invalid definition leaves TsPoints untouched.
        /// </summary>
        private void calculateUserDefined(CmostVectorDataStore vdr, WorkingUnits unit, FormulaLanguages lan, UserDefinedTimeSeries uts, CancellationToken token)
        {
            if (uts.IsValid())
            {
                List<TsPoint> calculatedValues = new List<TsPoint>();
                foreach (var time in uts.GetCalculationTimes(vdr, unit))
                {
                    var runModeVariables = uts.GetRunModeDataTransferVars(vdr, time, unit);
                    if (new CmostFormula(uts.Formula, runModeVariables, lan).EvaluateToDouble(out double result, out string _))
                    {
                        if (!double.IsNaN(result))
                            calculatedValues.Add(new TsPoint(time, (float)result));
                    }
                    if (token.IsCancellationRequested)
                        break; // This means we are switching via hot-reload and we are going to schedule a new calculation very soon. So save some time by not completing this calc.
                }

                // The transformation runs even after an early break, so a cancelled run still ends
                // with a transformed partial series.
                var transformedPoints = transformationCalculation(calculatedValues, uts);  // apply transformation

                TsPoints.Clear();
                TsPoints.AddRange(transformedPoints);
            }

            // If TsPoints ends empty, for example when every evaluation failed or differentiation
            // got fewer than two points, one placeholder point of 0 is added, so GetYValueAt
            // treats the series as a constant 0 for non-WinsmorPV creators.
            if (TsPoints.Count <= 0)
            {
                // handle nonsense situations.
                TsPoints.Add(new TsPoint(Constants.VeryOldDateTime, 0));
            }
        }

        /// <summary>
        /// Dispatches on the transformation option; each branch keeps every point's original time,
        /// and the default branch returns originalList itself rather than a copy.
        /// </summary>
        private List<TsPoint> transformationCalculation(List<TsPoint> originalList, UserDefinedTimeSeries uts)
        {
            List<TsPoint> resultTsPoints = new List<TsPoint>();
            var originalListYPoints = originalList.Select(aTspoint => aTspoint.Y).Select(y => (double)y).ToList();
            switch (uts.TransformationOption)
            {
                case TransformationOptions.MovingAverage:
                    // The cast assumes TransformationSetting matches the chosen option; a
                    // mismatched settings type throws InvalidCastException.
                    int window = ((MovingAverageSettings)uts.TransformationSetting).MovingAverageWindowPoints;
                    double[] averagedValues = new double[0];
                    double[] unusedSecond = new double[0];
                    // averagedValues is read at every original index, so it must be at least
                    // originalList.Count long. If the average fails, the result is empty.
                    if (AverageMethod.CalculateMovingAverage(originalListYPoints.ToArray(), window, ref averagedValues, ref unusedSecond))
                    {
                        for (int i = 0; i < originalList.Count; i++)
                        {
                            TsPoint newPoint = new TsPoint(originalList[i].Time, (float)averagedValues[i]);
                            resultTsPoints.Add(newPoint);
                        }
                    }
                    break;

                case TransformationOptions.NumericalDifferentiation:
                    NumericalDifferentiationSettings differentiationSettings = (NumericalDifferentiationSettings)uts.TransformationSetting;
                    resultTsPoints = calculateDifferentiation(originalList, differentiationSettings);
                    break;

                case TransformationOptions.NumericalIntegration:
                    NumericalIntegrationSettings integrationSettings = (NumericalIntegrationSettings)uts.TransformationSetting;
                    resultTsPoints = calculateIntegration(originalList, integrationSettings);
                    break;

                default:
                    resultTsPoints = originalList;
                    break;
            }

            return resultTsPoints;
        }

        /// <summary>
        /// Produces a running total that starts at 0 on the first point and adds one term per
        /// interval, with the width taken from getTimeUnitValue in the chosen unit. Example with Y
        /// 2 then 4 one day apart and TimeUnit Day: trapezoidal gives 0, 3; backward rectangle 0,
        /// 4; forward rectangle 0, 2.
        /// </summary>
        private List<TsPoint> calculateIntegration(List<TsPoint> originalList, NumericalIntegrationSettings integrationSettings)
        {
            var result = new List<TsPoint>();

            // less than 2 points, 這些點不足以做積分
            if (originalList.Count < 2)
                return result;

            double integrationValue = double.NaN;
            for (int i = 0; i < originalList.Count; i++)
            {
                if (i == 0)
                {
                    integrationValue = 0;
                }
                else
                {
                    double unitValue = getTimeUnitValue(originalList[i].Time, originalList[i - 1].Time, integrationSettings.TimeUnit);
                    // An unlisted integration option adds nothing, so the total stays at 0.
                    switch (integrationSettings.IntegrationOption)
                    {
                        case NumericalIntegrationOptions.BackwardRectangle:
                            integrationValue += originalList[i].Y * unitValue;
                            break;
                        case NumericalIntegrationOptions.ForwardRectangle:
                            integrationValue += originalList[i - 1].Y * unitValue;
                            break;
                        case NumericalIntegrationOptions.TrapezoidalRule:
                            integrationValue += (originalList[i].Y + originalList[i - 1].Y) * unitValue / 2;
                            break;
                    }
                }
                // The total is narrowed to float when stored, so long running totals keep only
                // about seven significant digits.
                TsPoint newPoint = new TsPoint(originalList[i].Time, (float)integrationValue);
                result.Add(newPoint);
            }
            return result;
        }

        /// <summary>
        /// Endpoints always use one-sided differences (forward at the first point, backward at the
        /// last); only interior points follow the selected option. Example with Y 1, 3, 7 at days
        /// 0, 1, 2 and TimeUnit Day: the ends give 2 and 4, and the middle gives 4 forward, 2
        /// backward or 3 central.
        /// </summary>
        private List<TsPoint> calculateDifferentiation(List<TsPoint> originalList, NumericalDifferentiationSettings differentiationSettings)
        {
            var result = new List<TsPoint>();

            // less than 2 points, 這些點不足以做微分
            if (originalList.Count < 2)
                return result;

            double derivativeValue = double.NaN;
            for (int i = 0; i < originalList.Count; i++)
            {
                double unitValue = double.NaN;
                if (i == 0)
                {
                    unitValue = getTimeUnitValue(originalList[1].Time, originalList[0].Time, differentiationSettings.TimeUnit);
                    // Two points at the same time make unitValue 0, so the double division yields
                    // infinity or NaN, which is then stored as a float.
                    derivativeValue = (originalList[1].Y - originalList[0].Y) / unitValue;
                }

                else if (i == originalList.Count - 1)
                {
                    unitValue = getTimeUnitValue(originalList[i].Time, originalList[i - 1].Time, differentiationSettings.TimeUnit);
                    derivativeValue = (originalList[i].Y - originalList[i - 1].Y) / unitValue;
                }

                else
                {
                    switch (differentiationSettings.FiniteDifferenceOption)
                    {
                        case FiniteDifferenceOptions.ForwardDifference:
                            unitValue = getTimeUnitValue(originalList[i + 1].Time, originalList[i].Time, differentiationSettings.TimeUnit);
                            derivativeValue = (originalList[i + 1].Y - originalList[i].Y) / unitValue;
                            break;

                        case FiniteDifferenceOptions.BackwardDifference:
                            unitValue = getTimeUnitValue(originalList[i].Time, originalList[i - 1].Time, differentiationSettings.TimeUnit);
                            derivativeValue = (originalList[i].Y - originalList[i - 1].Y) / unitValue;
                            break;

                        case FiniteDifferenceOptions.CentralDifference:
                            unitValue = getTimeUnitValue(originalList[i + 1].Time, originalList[i - 1].Time, differentiationSettings.TimeUnit);
                            derivativeValue = (originalList[i + 1].Y - originalList[i - 1].Y) / unitValue;
                            break;
                    }
                }
                TsPoint newPoint = new TsPoint(originalList[i].Time, (float)derivativeValue);
                result.Add(newPoint);
            }
            return result;
        }

        /// <summary>
        /// Returns the absolute gap between the two times, so argument order does not matter and a
        /// derivative's sign comes from the Y difference alone; an unknown unit gives NaN.
        /// </summary>
        private double getTimeUnitValue(DateTime time, DateTime otherTime, TimeUnits timeUnits)
        {
            var deltaT = (otherTime >= time) ? (otherTime - time) : (time - otherTime);

            switch (timeUnits)
            {
                case TimeUnits.Second:
                    return deltaT.TotalSeconds;

                case TimeUnits.Minute:
                    return deltaT.TotalMinutes;

                case TimeUnits.Hour:
                    return deltaT.TotalHours;

                case TimeUnits.Day:
                    return deltaT.TotalDays;

                // Month and Quarter use one twelfth and one quarter of the 365.25-day year used
                // for Year; 45 days come to about 1.48 months.
                case TimeUnits.Month:
                    return deltaT.TotalDays / 30.4375;

                case TimeUnits.Quarter:
                    return deltaT.TotalDays / 91.3125;

                case TimeUnits.Year:
                    return deltaT.TotalDays / 365.25;

                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Example: a record time of 1.5 becomes ReferenceTime plus 90 seconds in Lab units and
        /// plus 36 hours otherwise.
        /// </summary>
        private DateTime convertDoubleToDateTime(double tValue)
        {
            if (this.UnitSystem == WorkingUnits.Lab) // unit Minute is used
                return ReferenceTime.AddMinutes(tValue);
            else // unit Day is used
                return ReferenceTime.AddDays(tValue);
        }

        /// <summary>
        /// Turns samples into steps: each point at time t yields (t − 1 s, its own Y) and, except
        /// the last, (t + 1 s, the next point's Y), so n points become 2n − 1. Example: (A, 10),
        /// (B, 20) becomes (A − 1 s, 10), (A + 1 s, 20), (B − 1 s, 20), so interpolation holds 20
        /// flat across the interval ending at B.
        /// </summary>
        private void handleDailyMonthlyQuarterlyYearly()
        {
            if (IsDailyMonthlyQuarterlyYearly() == false) // only for daily, monthly, quarterly and yearly
                return;

            var originalPoints = new List<TsPoint>();
            // A copy is taken first because TsPoints is cleared and refilled while the originals
            // are still being read.
            originalPoints.AddRange(TsPoints);

            TsPoints.Clear();
            for (int i = 0; i < originalPoints.Count; i++)
            {
                DateTime oneSecondEarlier = originalPoints[i].Time.AddSeconds(-1.0);
                float valueAtTime = originalPoints[i].Y;
                TsPoints.Add(new TsPoint(oneSecondEarlier, valueAtTime));

                if (i + 1 <= originalPoints.Count - 1)
                {
                    DateTime oneSecondLater = originalPoints[i].Time.AddSeconds(1.0);
                    float nextValueAtTime = originalPoints[i + 1].Y;
                    TsPoints.Add(new TsPoint(oneSecondLater, nextValueAtTime));
                }
            }
        }

        protected string getContentIdString()
        {
            // Joins Creator, Source, OriginType, OriginName, PropertyName and UnitSystem with
            // underscores, so unlike ComposeDataKey it distinguishes unit systems and creators.
            return $"{Creator}_{Source}_{OriginType}_{OriginName}_{PropertyName}_{UnitSystem}";
        }

        /// <summary>
        /// Scans segments from previousFindIndex forward, then the segments before it, and returns
        /// the first segment that contains the time, saving its index; NaN means no segment
        /// contains it.
        /// </summary>
        private double doInterpolation(DateTime theDateTime)
        {
            // start from the previously found segment
            for (int i = previousFindIndex; i < TsPoints.Count - 1; i++)
            {
                double value = tryInterpolate(i, i + 1, theDateTime);
                if (!double.IsNaN(value))
                {
                    previousFindIndex = i;
                    return value;
                }
            }

            for (int i = 0; i < Math.Min(previousFindIndex, TsPoints.Count - 1); i++)
            {
                double value = tryInterpolate(i, i + 1, theDateTime);
                if (!double.IsNaN(value))
                {
                    previousFindIndex = i;
                    return value;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Both ends are inclusive, so a time on a shared boundary is answered by whichever segment
        /// is checked first. Example: (0 h, 10) and (10 h, 20) queried at 4 h give fraction 0.4 and
        /// value 14.
        /// </summary>
        private double tryInterpolate(int i1, int i2, DateTime theDateTime)
        {
            var point1 = TsPoints[i1];
            var point2 = TsPoints[i2];
            if (theDateTime >= point1.Time && theDateTime <= point2.Time)
            {
                // Equal times would make the fraction's divisor zero, so the two values are
                // averaged instead.
                if (point1.Time == point2.Time)
                    return 0.5 * (point1.Y + point2.Y);

                double fraction = (theDateTime - point1.Time).TotalHours / (point2.Time - point1.Time).TotalHours;
                return point1.Y + (point2.Y - point1.Y) * fraction;
            }

            return double.NaN;
        }
    }

}
