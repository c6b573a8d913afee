/*
 * Holds series data and helper types for the CMOST connections. VectorData is the abstract base
 * for a series and carries its identity and metadata. Two field-data subclasses wrap each point of
 * their base series with a weight, keep those points in a working list, pack them into Base64
 * strings for XML, and find points by distance or time through a search index that is remembered
 * between calls. Create must run before use, PrepareForSerialization before writing, and
 * CompleteDeserialization after reading. Enum converters map enum values to fixed display strings,
 * and BlockUba is a validated block address that raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared
{
    /// <summary>
    /// An abstract base class.
    /// </summary>
    public abstract class VectorData : ISrTimeSeries
    {
        /// <summary>
        ///  The data source.
        /// </summary>
        public DataSource DataSource
        {
            get; set;
        }
        /// <summary>
        /// Read-only alias of DataSource with no storage of its own, so assigning DataSource
        /// changes what Source returns.
        /// </summary>
        public DataSource Source
        {
            get { return DataSource; }
        }
        /// <summary>
        /// The data creator. Field or Simulator.
        /// </summary>
        public DataCreator Creator { get; set; } = DataCreator.Simulator;
        /// <summary>
        /// SolutionCategory in this VectorData object
        /// </summary>
        [XmlIgnore]
        public CmostSolutionCategory SolutionCategory { get; set; }  = CmostSolutionCategory.Undefined;
        /// <summary>
        /// Origin type for ProductionTimeSeries data. Origin type is well,  block etc
        /// </summary>
        public OriginTypes OriginType
        {
            get;set;
        }

        /// <summary>
        /// ID used for mapping this object to the underline database table.(simulator=-1)
        /// </summary>
        public int ExperimentID { get; set; } = -1;
        /// <summary>
        /// In this list, we only store coalesced true data point.
        /// </summary>
        [XmlIgnore]
        public List<int> CoalescedIDs { get; } = new List<int>();
        /// <summary>
        /// Series Name. Could be property+ origin if name is undefined.
        /// </summary>
        public string SeriesName
        {
            get; set;
        } = "Undefined";
        /// <summary>
        /// Series short name. for use in display to conserve space
        /// </summary>
        public string SeriesShortName
        {
            get; set;
        } = "Undefined";
        /// <summary>
        /// Origin name.
        /// </summary>
        public string OriginName
        {
            get; set;
        } = string.Empty;
        /// <summary>
        /// Required field.
        /// </summary>
        public string PropertyName
        {
            get; set;
        } = string.Empty;
        /// <summary>
        /// Dimension code for land units.
        /// </summary>
        public List<sbyte> PropertyUnitDims { get; } = new List<sbyte>();
        /// <summary>
        /// Working unit system for this vector data.
        /// </summary>
        public WorkingUnits UnitSystem { get; set; }

        /// <summary>
        /// Index of the point that matched the last lookup in the derived classes. The next lookup
        /// starts scanning here and wraps around, so repeated queries for the same key or the next
        /// key find it after few comparisons. Each instance keeps its own value.
        /// </summary>
        protected int previousFindIndex = 0;

        /// <summary>
        /// Protected, so only derived types can be created.
        /// </summary>
        protected VectorData()
        {
        }

        /// <summary>
        /// Comparison usable by List.Sort. It orders by SolutionCategory first, and by ExperimentID
        /// inside the same category: two Field series with IDs 3 and 1 compare as 3.CompareTo(1),
        /// which is positive. If either argument is null it returns 0, so a null counts as equal to
        /// anything.
        /// </summary>
        public static int CompareVectorDataBySolutionCategory(VectorData vd1, VectorData vd2)
        {
            if (vd1 != null && vd2 != null)
            {
                if (vd1.SolutionCategory == vd2.SolutionCategory)
                {
                    return vd1.ExperimentID.CompareTo(vd2.ExperimentID);
                }
                else
                {
                    return vd1.SolutionCategory.CompareTo(vd2.SolutionCategory);
                }
            }
            return 0;
        }


        public const int CoalescenceDataPoints = 200;//  We want to coalesce data points so that the final amount of data points is less than this number in any problem situation.This number serves as a threshold for triggering the coalescence algorithm.

        /// <summary>
        /// Derived classes copy their in-memory points into the string properties that get
        /// serialized. Call it before writing, or the strings hold stale data.
        /// </summary>
        public abstract void PrepareForSerialization();

        /// <summary>
        /// Counterpart of PrepareForSerialization: it rebuilds the in-memory points from the
        /// deserialized strings.
        /// </summary>
        protected abstract void CompleteDeserialization();

        /// <summary>
        /// Builds the key that identifies this series. WeightedPvdData also returns it from
        /// ToString.
        /// </summary>
        public abstract string ComposeDataKey();
    }

    /// <summary>
    /// PvdData with a weight for each point. WeightedPvdPoints is the list that gets edited. For
    /// XML it travels as the base's DistancesBase64 and PropertiesBase64 plus CompressedWeights,
    /// three arrays matched by index.
    /// </summary>
    public class WeightedPvdData : PvdData
    {
        /// <summary>
        /// array length should be consistent with DistancesBase64/PropertiesBase64.
        /// </summary>
        public string CompressedWeights { get; set; } = string.Empty;
        /// <summary>
        /// Excluded from XML because CompleteDeserialization rebuilds it from the three Base64
        /// strings.
        /// </summary>
        [XmlIgnore]
        public BindingList<WeightedPvdPoint> WeightedPvdPoints { get; } = new BindingList<WeightedPvdPoint>();

        /// <summary>
        /// Private, so instances come only from Create and ConvertToNewUnits. Both start with Field
        /// as creator and solution category.
        /// </summary>
        private WeightedPvdData()
        {
            Creator = DataCreator.Field;
            SolutionCategory = CmostSolutionCategory.Field;
        }

        /// <summary>
        /// Builds a weighted series from an imported record. importEntityRecordData must run first
        /// because SeriesName and the point copy read OriginName, PropertyName, RecordDateTime and
        /// PvdPoints, which the import fills. SeriesShortName is only the file name, so a path
        /// ending in w1.las gives w1.las.
        /// </summary>
        public static WeightedPvdData Create(string logFullPath, WorkingUnits unit, PvdRecordEntity record)
        {
            var weightedPvdData = new WeightedPvdData
            {
                Creator = DataCreator.Field,
                DataSource = record.Source,
                UnitSystem = unit,
                SeriesShortName = System.IO.Path.GetFileName(logFullPath)
            };
            weightedPvdData.importEntityRecordData(record);
            // Joins the full path, source, origin, property and ISO record time with underscores,
            // so two logs from different paths get different names.
            weightedPvdData.SeriesName =
                $"{logFullPath}_{weightedPvdData.DataSource}_{weightedPvdData.OriginName}_{weightedPvdData.PropertyName}_{weightedPvdData.RecordDateTime.CmostToIsoFormat(false)}";

            weightedPvdData.WeightedPvdPoints.Clear();
            for (int i = 0; i < weightedPvdData.PvdPoints.Count; i++)
            {
                var point = weightedPvdData.PvdPoints[i];
                // Each base point is copied with weight 1, so a newly imported series starts
                // unweighted.
                weightedPvdData.WeightedPvdPoints.Add(new WeightedPvdPoint(point.ZValue, point.PValue, 1));                
            }
            return weightedPvdData;
        }

        /// <summary>
        /// Creates an empty WeightedPvdData and lets the base helper ConvertDataToNewUnits fill it
        /// from this instance. The caller gets it typed as PvdData.
        /// </summary>
        public override PvdData ConvertToNewUnits(WorkingUnits newUnits)
        {
            var pvdData = new WeightedPvdData();
            ConvertDataToNewUnits(this, pvdData, newUnits);
            return pvdData;
        }
        public override void PrepareForSerialization()
        {
            // Builds three arrays in list order, so index i in each one belongs to the same point.
            // CompleteDeserialization relies on that alignment.
            var distances = WeightedPvdPoints.Select(x => x.ZValue).ToArray();
            var propertyValues = WeightedPvdPoints.Select(x => x.PValue).ToArray();
            var weights = WeightedPvdPoints.Select(x => x.Weight).ToArray();
            DistancesBase64 = distances.WriteFloatArrayToBase64String();
            PropertiesBase64 = propertyValues.WriteFloatArrayToBase64String();
            CompressedWeights = weights.WriteFloatArrayToBase64String();
        }

        /// <summary>
        /// The base restores its own state first. The loop then runs over the distance count and
        /// reads properties[i] and weights[i]. If either of those arrays is shorter, an
        /// IndexOutOfRangeException is thrown, and a partly rebuilt list is left behind.
        /// </summary>
        protected override void CompleteDeserialization()
        {
            base.CompleteDeserialization();
            WeightedPvdPoints.Clear();

            var distances = DistancesBase64.ReadFloatArrayFromBase64String();
            var properties = PropertiesBase64.ReadFloatArrayFromBase64String();
            var weights = CompressedWeights.ReadFloatArrayFromBase64String();
            for (int i = 0; i < distances.Length; i++)
            {
                WeightedPvdPoints.Add(new WeightedPvdPoint(distances[i], properties[i], weights[i]));
            }
        }
        /// <summary>
        /// Shows the data key, for example when the object appears in a list.
        /// </summary>
        public override string ToString()
        {
            return ComposeDataKey();
        }

        /// <summary>
        /// WeightedPvdData is different with PvdData. zValue can be repetition, gaps etc.
        /// We don't have to care about PvdData. We can just walk through all the points to find.
        /// </summary>
        /// <param name="theDistance"></param>
        /// <returns></returns>
        public WeightedPvdPoint GetWeightedPvdPoint(float theDistance)
        {
            // The span of all ZValues is passed to MatchDistance as a scale, with a floor of 1. If
            // Z runs from 100 to 100.5 the span is 0.5, so 1 is used. Max and Min throw
            // InvalidOperationException when the list is empty.
            float range = WeightedPvdPoints.Max(point => point.ZValue) - WeightedPvdPoints.Min(point => point.ZValue);
            range = range > 1 ? range : 1;
            // Scans from the remembered index to the end, then from the start up to that index.
            // The first match wins and its index is saved. Because ZValues may repeat, which of
            // two matching points is found depends on where the last search stopped. The method
            // returns null when nothing matches.
            for (int i = previousFindIndex; i < WeightedPvdPoints.Count; i++)
            {
                WeightedPvdPoint point = WeightedPvdPoints[i];
                if (point.MatchDistance(theDistance, range))
                {
                    previousFindIndex = i;
                    return point;
                }
            }

            // Math.Min keeps this loop inside the list if the list has shrunk below the remembered
            // index.
            for (int i = 0; i < Math.Min(previousFindIndex, WeightedPvdPoints.Count); i++)
            {
                WeightedPvdPoint point = WeightedPvdPoints[i];
                if (point.MatchDistance(theDistance, range))
                {
                    previousFindIndex = i;
                    return point;
                }
            }
            return null;
        }

        /// <summary>
        /// The bounds are inclusive at both ends. The result is a new list that holds the same
        /// point objects, sorted by WeightedPvdPoint's own ordering. The points stored in this
        /// instance keep their order.
        /// </summary>
        public List<WeightedPvdPoint> GetWeightedPvdPointsForDistanceRange(float minDistance, float maxDistance)
        {
            var weightedPvdPoints = new List<WeightedPvdPoint>();
            foreach (WeightedPvdPoint point in WeightedPvdPoints)
            {
                if (point.ZValue >= minDistance && point.ZValue <= maxDistance)
                {
                    weightedPvdPoints.Add(point);
                }
            }
            weightedPvdPoints.Sort();
            return weightedPvdPoints;
        }
    }

    /// <summary>
    /// TimeSeriesData with a weight for each point. It works like WeightedPvdData, but times are
    /// stored as day offsets from referenceTime next to YValuesBase64 and CompressedWeights.
    /// </summary>
    public class WeightedTimeSeriesData : TimeSeriesData
    {
        /// <summary>
        /// CompressedWeights must be same length with DaysOffsetBase64/YValuesBase64
        /// </summary>
        public string CompressedWeights { get; set; } = String.Empty;
        /// <summary>
        /// Excluded from XML because CompleteDeserialization rebuilds it from the Base64 strings.
        /// </summary>
        [XmlIgnore]
        public BindingList<WeightedTsPoint> WeightedTsPoints { get; } = new BindingList<WeightedTsPoint>();

        private WeightedTimeSeriesData()
        {
            Creator = DataCreator.Field;
            SolutionCategory = CmostSolutionCategory.Field;
        }
        /// <summary>
        /// Builds a weighted series from an imported record. The import must run first because
        /// SeriesName and the point copy depend on it. Unlike the PVD name, this SeriesName
        /// includes OriginType and no record time.
        /// </summary>
        public static WeightedTimeSeriesData Create(string fhfFullPath, WorkingUnits unit, TsRecordEntity record)
        {
            var weightedTimeSeries = new WeightedTimeSeriesData
            {
                Creator = DataCreator.Field,
                DataSource = record.Source,
                UnitSystem = unit,
                SeriesShortName = System.IO.Path.GetFileName(fhfFullPath)
            }; 
            weightedTimeSeries.importEntityRecordData(record, false);
            weightedTimeSeries.SeriesName = $"{fhfFullPath}_{weightedTimeSeries.DataSource}_{weightedTimeSeries.OriginType}_{weightedTimeSeries.OriginName}_{weightedTimeSeries.PropertyName}";
            
            weightedTimeSeries.WeightedTsPoints.Clear();
            for (int i = 0; i < weightedTimeSeries.TsPoints.Count; i++)
            {
                var point = weightedTimeSeries.TsPoints[i];
                // Each point is copied with weight 1, so the imported series starts unweighted.
                weightedTimeSeries.WeightedTsPoints.Add(new WeightedTsPoint(point.Time, point.Y, 1));
            }
            return weightedTimeSeries;
        }

        /// <summary>
        /// Creates an empty WeightedTimeSeriesData and lets the base helper fill it in the new
        /// units.
        /// </summary>
        public override TimeSeriesData ConvertToNewUnits(WorkingUnits newUnits)
        {
            var timeSeries = new WeightedTimeSeriesData();
            ConvertDataToNewUnits(this, timeSeries, newUnits);
            return timeSeries;
        }

        public override void PrepareForSerialization()
        {
            // Times are stored as fractional days relative to referenceTime, so a point 36 hours
            // after it is stored as 1.5. Offsets are doubles, while Y values and weights are
            // floats.
            var daysOffsets = WeightedTsPoints.Select(x => (x.Time - referenceTime).TotalDays).ToArray();
            var yValues = WeightedTsPoints.Select(x => x.Y).ToArray();
            var weights = WeightedTsPoints.Select(x => x.Weight).ToArray();
            DaysOffsetBase64 = daysOffsets.WriteDoubleArrayToBase64String();
            YValuesBase64 = yValues.WriteFloatArrayToBase64String();
            CompressedWeights = weights.WriteFloatArrayToBase64String();
        }

        /// <summary>
        /// The base runs first so its state is restored before each time is rebuilt as
        /// referenceTime plus its day offset. The Y and weight arrays must be at least as long as
        /// the offsets array, or indexing throws.
        /// </summary>
        protected override void CompleteDeserialization()
        {
            base.CompleteDeserialization();

            WeightedTsPoints.Clear();
            var daysOffsets = DaysOffsetBase64.ReadDoubleArrayFromBase64String();
            var yValues = YValuesBase64.ReadFloatArrayFromBase64String();
            var weights = CompressedWeights.ReadFloatArrayFromBase64String();
            for (int i = 0; i < daysOffsets.Length; i++)
            {
                WeightedTsPoints.Add(new WeightedTsPoint(referenceTime.AddDays(daysOffsets[i]), yValues[i], weights[i]));
            }
        }

        /// <summary>
        /// Uses the same wrap-around search as GetWeightedPvdPoint, with MatchTime comparing
        /// against referenceTime. It returns null when no point matches.
        /// </summary>
        public WeightedTsPoint GetWeightedTsPoint(DateTime theTime)
        {            
            for (int i = previousFindIndex; i < WeightedTsPoints.Count; i++)
            {
                WeightedTsPoint point = WeightedTsPoints[i];
                if (point.MatchTime(theTime, referenceTime))
                {
                    previousFindIndex = i;
                    return point;
                }
            }

            // Math.Min keeps this loop inside the list if the list has shrunk below the remembered
            // index.
            for (int i = 0; i < Math.Min(previousFindIndex, WeightedTsPoints.Count); i++)
            {
                WeightedTsPoint point = WeightedTsPoints[i];
                if (point.MatchTime(theTime, referenceTime))
                {
                    previousFindIndex = i;
                    return point;
                }
            }
            return null;
        }

        /// <summary>
        /// For daily, monthly, quarterly or yearly series, each time is shifted by 45 minutes
        /// before the inclusive range test. The shift is backward when fhfDateMeansPeriodEnd is
        /// true and forward otherwise. For example, a point at midnight is tested as 23:15 of the
        /// previous day. Other series are not shifted.
        /// </summary>
        public List<WeightedTsPoint> GetWeightedTsPointsForTimeRange(DateTime start, DateTime end, bool fhfDateMeansPeriodEnd)
        {
            double tOffset = 0;
            if (IsDailyMonthlyQuarterlyYearly())
            {
                tOffset = fhfDateMeansPeriodEnd ? -45 : 45; // if date is period end, forecaster internal time is -0.5 of period
            }

            List<WeightedTsPoint> weightedTsPoints = new List<WeightedTsPoint>();
            foreach (WeightedTsPoint point in WeightedTsPoints)
            {
                DateTime time = point.Time.AddMinutes(tOffset);
                if (time >= start && time <= end)
                {
                    // The result holds new points carrying the shifted time, so the stored points
                    // keep their original times.
                    weightedTsPoints.Add(new WeightedTsPoint(time, point.Y, point.Weight));
                }
            }
            // Sorts the copies by WeightedTsPoint's own ordering and leaves the stored list as it
            // was.
            weightedTsPoints.Sort();
            return weightedTsPoints;
        }
    }  

    #region Converter
    /// <summary>
    /// The converter convert enum data type to a predetermined string recognized by GUI.
    /// </summary>
    public class CurveSmoothingMethodConverter : System.ComponentModel.EnumConverter
    {
        /// <summary>
        /// Static and shared by all instances. The first constructor call for CurveSmoothingMethod
        /// fills it, and later instances skip the fill because the count is no longer zero.
        /// </summary>
        static readonly Dictionary<CurveSmoothingMethod, string> map = new Dictionary<CurveSmoothingMethod, string>();

        public CurveSmoothingMethodConverter(Type enumType)
           : base(enumType)
        {
            if (enumType == typeof(CurveSmoothingMethod) && map.Count == 0)
            {
                map.Add(CurveSmoothingMethod.None, "None");
                map.Add(CurveSmoothingMethod.WeightedMovingAverage, "Weighted Moving Average");
                map.Add(CurveSmoothingMethod.AitkenInterpolation, "Aitken Interpolation");
                map.Add(CurveSmoothingMethod.AkimaInterpolation, "Akima Interpolation");
                map.Add(CurveSmoothingMethod.CubicSpline, "Cubic Spline");
            }
        }
        /// <summary>
        /// Handles only conversion to string, by map lookup. A value with no entry in the map
        /// throws KeyNotFoundException. Any other destination type goes to EnumConverter.
        /// </summary>
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is CurveSmoothingMethod enumValue && destinationType == typeof(string))
            {
                return map[enumValue];
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Looks for the display text with an exact, case-sensitive match, so "Cubic Spline" gives
        /// CubicSpline. Text that matches nothing, such as the member name "CubicSpline", is handed
        /// to the base EnumConverter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (var pair in map)
                {
                    if (pair.Value == text)
                    {
                        return pair.Key;
                    }

                }

            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// The converter convert enum data type to a predetermined string recognized by GUI.
    /// </summary>
    public class DistancePathConverter : System.ComponentModel.EnumConverter
    {
        /// <summary>
        /// Filled once by the first constructor call for DistancePath, with the display labels MD
        /// and TVD.
        /// </summary>
        static readonly Dictionary<DistancePath, string> map = new Dictionary<DistancePath, string>();

        public DistancePathConverter(Type enumType)
           : base(enumType)
        {
            if (enumType == typeof(DistancePath) && map.Count == 0)
            {
                map.Add(DistancePath.Md, "MD");
                map.Add(DistancePath.Tvd, "TVD");
            }
        }
        /// <summary>
        /// Converting to string looks the value up in the map; anything else falls through to the
        /// base converter.
        /// </summary>
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is DistancePath enumValue && destinationType == typeof(string))
            {
                return map[enumValue];
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Reverse lookup by exact display text; text that is not in the map goes to the base
        /// converter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (var pair in map)
                {
                    if (pair.Value == text)
                    {
                        return pair.Key;
                    }

                }

            }
            return base.ConvertFrom(context, culture, value);
        }
    }    

    public class PropertyFilterConverter : System.ComponentModel.EnumConverter
    {
        /// <summary>
        /// Filled once, on the first constructor call whose type is NpvDefinitionPropertyFilter;
        /// shared by all instances.
        /// </summary>
        static readonly Dictionary<NpvDefinitionPropertyFilter, string> map =
           new Dictionary<NpvDefinitionPropertyFilter, string>();

        public PropertyFilterConverter(Type enumType)
           : base(enumType)
        {
            // The early returns do the same as the combined condition in the other converters: the
            // fill is skipped for any other enum type or when the map is already filled.
            if (enumType != typeof(NpvDefinitionPropertyFilter))
                return;

            if (map.Count > 0)
                return;

            map.Add(NpvDefinitionPropertyFilter.AllProperties, "All Properties");
            map.Add(NpvDefinitionPropertyFilter.DailyRate, "Daily Rate");
            map.Add(NpvDefinitionPropertyFilter.InstantaneousRate, "Instantaneous Rate");
            map.Add(NpvDefinitionPropertyFilter.MonthlyRate, "Monthly Rate");
            map.Add(NpvDefinitionPropertyFilter.QuarterlyRate, "Quarterly Rate");
            map.Add(NpvDefinitionPropertyFilter.YearlyRate, "Yearly Rate");
        }
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture,
           object value, Type destinationType)
        {
            // Only an NpvDefinitionPropertyFilter going to a string uses the map. An enum value
            // with no entry throws KeyNotFoundException.
            if (value is NpvDefinitionPropertyFilter enumValue)
            {
                if (destinationType == typeof(string))
                    return map[enumValue];
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture,
           object value)
        {
            // Exact text match against the display names; unmatched text goes to EnumConverter.
            if (value is string text)
            {
                foreach (var pair in map)
                {
                    if (pair.Value == text)
                    {
                        return pair.Key;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);

        }
    }

    public class PropVsDistTypeConverter : System.ComponentModel.EnumConverter
    {
        /// <summary>
        /// Filled once, on the first constructor call for PropVsDistType; shared by all instances.
        /// </summary>
        static readonly Dictionary<PropVsDistType, string> map = new Dictionary<PropVsDistType, string>();

        public PropVsDistTypeConverter(Type enumType)
           : base(enumType)
        {
            if (enumType == typeof(PropVsDistType) && map.Count == 0)
            {
                map.Add(PropVsDistType.AlongLinearPath, "Along linear path");
                map.Add(PropVsDistType.AlongWellPath, "Along well path");
                map.Add(PropVsDistType.AlongWellTrajectory, "Along trajectory");
            }
        }
        /// <summary>
        /// Returns the display string for a PropVsDistType converted to string; everything else
        /// goes to the base converter.
        /// </summary>
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture,
           object value, Type destinationType)
        {
            if (value is PropVsDistType enumValue && destinationType == typeof(string))
            {
                return map[enumValue];
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Display text is mapped back by an exact match; any other text is parsed by the base
        /// converter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture,
           object value)
        {
            if (value is string text)
            {
                foreach (var pair in map)
                {
                    if (pair.Value == text)
                    {
                        return pair.Key;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
    public class WellTrajFileTypeConverter : System.ComponentModel.EnumConverter
    {
        /// <summary>
        /// Filled once with the nine file format display names, on the first constructor call for
        /// WellTrajFileType.
        /// </summary>
        static readonly Dictionary<WellTrajFileType, string> map = new Dictionary<WellTrajFileType, string>();

        public WellTrajFileTypeConverter(Type enumType)
           : base(enumType)
        {
            if (enumType == typeof(WellTrajFileType) && map.Count == 0)
            {
                map.Add(WellTrajFileType.ProductionAnalyst, "Production Analyst Format");
                map.Add(WellTrajFileType.Table, "Table Format");
                map.Add(WellTrajFileType.Zmap, "ZMAP format");
                map.Add(WellTrajFileType.Gocad, "GOCAD Format");
                map.Add(WellTrajFileType.Rms, "RMS Format");
                map.Add(WellTrajFileType.EarthVision, "EarthVision Format");
                map.Add(WellTrajFileType.Las, "LAS Format");
                map.Add(WellTrajFileType.EclWellConnection, "ECL Well Connection Format");
                map.Add(WellTrajFileType.OilFieldManager, "Oil Field Manager(OFM) Format");
            }
        }
        /// <summary>
        /// Map lookup for string output; an enum value with no entry throws KeyNotFoundException.
        /// </summary>
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture,
           object value, Type destinationType)
        {
            if (value is WellTrajFileType enumValue && destinationType == typeof(string))
            {
                return map[enumValue];
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Matches the full display text, such as "LAS Format". Other input goes to the base
        /// converter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture,
           object value)
        {
            if (value is string text)
            {
                foreach (var pair in map)
                {
                    if (pair.Value == text)
                    {
                        return pair.Key;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
    #endregion

    /// <summary>
    /// A block address with reservoir and geomechanics flags. The three attributed properties are
    /// shown as 100-wide grid columns under their DisplayName headers, and each setter raises a
    /// change notification only when the value actually changes.
    /// </summary>
    public class BlockUba:CmostRootObject
    {
        /// <summary>
        /// Leaves the defaults: an empty address, a reservoir flag of true and a geomechanics flag
        /// of false.
        /// </summary>
        private BlockUba()
        {
        }
        /// <summary>
        /// Stores the address as given. Only the Uba setter applies CmostMakeProperUbaString.
        /// </summary>
        public BlockUba(string uba)
        {
            this.uba = uba;
        }
        /// <summary>
        /// Copies the address field directly and the two flags through their setters. ReservoirName
        /// keeps its default.
        /// </summary>
        public BlockUba(BlockUba other)
        {
            this.uba = other.uba;
            this.IsForGeomechanics = other.IsForGeomechanics;
            this.IsForReservoir = other.IsForReservoir;
        }

        /// <summary>
        /// The reservoir flag is written to its field, so it raises no notification. The
        /// geomechanics flag goes through its setter.
        /// </summary>
        public BlockUba(string uba, bool isForReservoir, bool isForGeomechanics)
        {
            this.uba = uba;
            this.isForReservoir = isForReservoir;
            this.IsForGeomechanics = isForGeomechanics;
        }
        
        [System.ComponentModel.DisplayName("Block UBA")]
        [NeedDataGridViewColumn(100)]
        public string Uba
        {
            get => uba;
            set
            {
                // The raw incoming value is compared with the stored normalized one. A value that
                // differs only before normalization is therefore stored again, and a notification
                // is raised.
                if (uba != value)
                {
                    uba = value.CmostMakeProperUbaString();
                    // Passes the setter's MethodBase so the base class can tell which property
                    // changed.
                    notifyPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod());
                }
            }
        }

        [System.ComponentModel.DisplayName("Reservoir")]
        [NeedDataGridViewColumn(100)]
        public bool IsForReservoir
        {
            get => isForReservoir;
            set
            {
                if (isForReservoir != value)
                {
                    isForReservoir = value;
                    notifyPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod());
                }
            }
        }
        [System.ComponentModel.DisplayName("Geomechanics")]
        [NeedDataGridViewColumn(100)]
        public bool IsForGeomechanics
        {
            get => isForGeomechanics;
            set
            {
                if (isForGeomechanics != value)
                {
                    isForGeomechanics = value;
                    notifyPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod());
                }
            }
        }

        public string ReservoirName { get; set; } = String.Empty;

        public override string ToString()
        {
            return "Block " + this.Uba;
        }
        /// <summary>
        /// Returns an empty collection when the address passes CmostIsValidUbaString. Otherwise it
        /// returns one Error result that names the address and points back to this object.
        /// </summary>
        public override SYVOLIA.CmostPlus.Validation.ValidationResults GetValidationResults()
        {
            SYVOLIA.CmostPlus.Validation.ValidationResults results = new SYVOLIA.CmostPlus.Validation.ValidationResults();
            if(!this.Uba.CmostIsValidUbaString())
            {
                var result = new SYVOLIA.CmostPlus.Validation.ValidationResult(SYVOLIA.CmostPlus.Validation.ValidationType.Error,"Block UBA address " + this.Uba + " is invalid.") { Object = this };
                results.Add(result);

            }
            return results;
        }

        private string uba = string.Empty;
        /// <summary>
        /// New blocks are marked for the reservoir unless a constructor or setter says otherwise.
        /// The geomechanics flag defaults to false.
        /// </summary>
        private bool isForReservoir = true;
        private bool isForGeomechanics;

    }
}
