using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace cmostx.connections.shared {
  /// <summary>
  /// Container object for a collection of Property vs distance records.
  /// </summary>
  [XmlInclude(typeof(WeightedPvdData))]
  public class PvdData : VectorData {
    #region Fields

    /// <summary>
    /// The list of PVD points that make up this collection
    /// </summary>
    [XmlIgnore]
    public List<PvdPoint> PvdPoints { get; } = new List<PvdPoint>();

    private SrPropertyVsDistance pvdDefinition;

    protected string distanceUnitLabel = string.Empty;

    protected string propertyUnitLabel = string.Empty;

    protected DateTime recordDateTime = Constants.VeryOldDateTime;

    protected string distancesBase64 = string.Empty;

    protected string propertiesBase64 = string.Empty;

    private double[] coalescenceData;

    private double coalescenceZmin = double.MaxValue;

    private double coalescenceZmax = double.MinValue;

    #endregion


    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public PvdData() {
      OriginType = OriginTypes.WELLS;
    }

    /// <summary>
    /// Creates a new <see cref="PvdData"/> object using the specified <see cref="PvdRecordEntity"/> and <see cref="SrPropertyVsDistance"/> and <see cref="WorkingUnits"/>
    /// </summary>
    public static PvdData Create(PvdRecordEntity record, SrPropertyVsDistance pvd, WorkingUnits units) {
      var pvdData = new PvdData {
        Creator = DataCreator.Simulator,
        pvdDefinition = pvd.CloneWithSameGuidPvd(),
        DataSource = record.Source,
        OriginType = OriginTypes.WELLS,
        OriginName = record.OriginName,
        PropertyName = record.PropertyName,
        UnitSystem = units,
        SeriesShortName = record.FamilyName,
        SeriesName = $"{record.FamilyName}_{record.OriginName}_{record.PropertyName}_{pvd.RecDateTime.CmostToIsoFormat()}"
      };

      // The record must have non-null, non-empty distance and value arrays of equal length, or an
      // exception naming the family and key is thrown.
      if (ValidateEntityRecord(record)) {
        //import pvd point
        pvdData.importEntityRecordData(record);
      }
      else {
        throw new SYVOLIASr3FhfDataException($"Property vs. Distance data record is invalid for '{record.FamilyName}'{Environment.NewLine}Data ID={record.PvdKey}");
      }

      return pvdData;
    }

    /// <summary>
    /// Returns a new instance of <see cref="PvdData"/> in the new unit system.
    /// </summary>
    /// <param name="newUnits">New unit system to use</param>
    public virtual PvdData ConvertToNewUnits(WorkingUnits newUnits) {
      var newData = new PvdData();
      ConvertDataToNewUnits(this, newData, newUnits);
      return newData;
    }

    /// <summary>
    /// Converts the specified <see cref="PvdData"/> to specified unit system.
    /// </summary>
    public static void ConvertDataToNewUnits(PvdData pvdOldUnits, PvdData pvdNewUnits, WorkingUnits newUnits) {
      pvdNewUnits.Creator = pvdOldUnits.Creator;
      pvdNewUnits.ExperimentID = pvdOldUnits.ExperimentID;
      // The definition is cloned with the same GUID so that ComposeDataKey gives the same key
      // after conversion.
      pvdNewUnits.pvdDefinition = pvdOldUnits.pvdDefinition?.CloneWithSameGuidPvd();
      pvdNewUnits.DataSource = pvdOldUnits.DataSource;
      pvdNewUnits.OriginType = pvdOldUnits.OriginType;
      pvdNewUnits.OriginName = pvdOldUnits.OriginName;
      pvdNewUnits.PropertyName = pvdOldUnits.PropertyName;
      pvdNewUnits.UnitSystem = newUnits;
      pvdNewUnits.SeriesShortName = pvdOldUnits.SeriesShortName;
      pvdNewUnits.SeriesName = pvdOldUnits.SeriesName;
      // Labels follow the new unit system, while the dimension list is copied unchanged because
      // only the unit system differs.
      pvdNewUnits.PropertyUnitLabel = UnitConversions.GetUnitString(pvdOldUnits.PropertyUnitDims, newUnits);
      pvdNewUnits.DistanceUnitLabel = UnitConversions.GetUnitString(UnitConversions.DistanceDims, newUnits);
      pvdNewUnits.PropertyUnitDims.Clear();
      pvdNewUnits.PropertyUnitDims.AddRange(pvdOldUnits.PropertyUnitDims);

      // Convert sample data
      pvdNewUnits.PvdPoints.Clear();
      foreach (PvdPoint pt in pvdOldUnits.PvdPoints) {
        // Values are converted using the old object's unit system and stored back as float.
        float distNew = UnitConversions.ConvertValue<float>(pt.ZValue, UnitConversions.DistanceDims,
                                                            pvdOldUnits.UnitSystem, newUnits);
        float propNew = UnitConversions.ConvertValue<float>(pt.PValue, pvdOldUnits.PropertyUnitDims,
                                                            pvdOldUnits.UnitSystem, newUnits);
        pvdNewUnits.PvdPoints.Add(new PvdPoint(distNew, propNew));
      }

      // Special Case: Weighted Pvd
      if (pvdOldUnits is WeightedPvdData oldWeightedData) {
        // The weighted branch expects pvdNewUnits to be a WeightedPvdData as well. Weights are
        // carried over without conversion.
        var newWeightedData = pvdNewUnits as WeightedPvdData;
        newWeightedData.CompressedWeights = oldWeightedData.CompressedWeights;
        newWeightedData.WeightedPvdPoints.Clear();

        for (int i = 0; i < oldWeightedData.WeightedPvdPoints.Count; ++i) {
          var oldWPt = oldWeightedData.WeightedPvdPoints[i];
          var distNew = UnitConversions.ConvertValue<float>(oldWPt.ZValue, UnitConversions.DistanceDims,
                                                            oldWeightedData.UnitSystem, newUnits);
          var propNew = UnitConversions.ConvertValue<float>(oldWPt.PValue, oldWeightedData.PropertyUnitDims,
                                                            oldWeightedData.UnitSystem, newUnits);
          newWeightedData.WeightedPvdPoints.Add(new WeightedPvdPoint(distNew, propNew, oldWPt.Weight));
        }
      }
    }

    /// <summary>
    /// Gets/Sets the pvd definition for this pvd data.
    /// </summary>
    public SrPropertyVsDistance PvdDefinition {
      get => pvdDefinition;
      set => pvdDefinition = value;
    }

    /// <summary>
    /// Gets/Sets the distance unit label.
    /// </summary>
    public string DistanceUnitLabel {
      get => distanceUnitLabel;
      set {
        // Null is ignored so the labels never become null, and the axis titles can concatenate
        // them directly.
        if (value != null) {
          distanceUnitLabel = value;
        }
      }
    }

    /// <summary>
    /// Gets/Sets the property unit label.
    /// </summary>
    public string PropertyUnitLabel {
      get => propertyUnitLabel;
      set {
        if (value != null) {
          propertyUnitLabel = value;
        }
      }
    }

    /// <summary>
    /// Gets/Sets the record date time.
    /// </summary>
    public DateTime RecordDateTime {
      get { return recordDateTime; }
      set { recordDateTime = value; }
    }

    /// <summary>
    /// Gets or sets the base 64 string that represents a serialized
    /// array of zValues or distances.
    /// </summary>
    public string DistancesBase64 {
      get => distancesBase64;
      set => distancesBase64 = value;
    }

    /// <summary>
    /// Gets or sets the base 64 string that represents a serialized
    /// array of property values.
    /// </summary>
    public string PropertiesBase64 {
      get => propertiesBase64;
      set => propertiesBase64 = value;
    }

    /// <summary>
    /// Returns the distance axis title
    /// </summary>
    public string DistanceAxisTitle {
      get { return "Distance (" + distanceUnitLabel + ")"; }
    }

    /// <summary>
    /// Returns the property axis title
    /// </summary>
    public string PropertyAxisTitle {
      get {
        // The origin is prefixed only when present, and the unit is appended only when known. An
        // example is "P1 Pressure (kPa)".
        string propAxisTitle = string.IsNullOrEmpty(OriginName) ? PropertyName : OriginName + " " + PropertyName;
        if (!string.IsNullOrEmpty(propertyUnitLabel)) {
          propAxisTitle = propAxisTitle + " (" + propertyUnitLabel + ")";
        }
        return propAxisTitle;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// PvdPoints is excluded from XML, so this must run before serializing or the saved strings
    /// will hold stale points.
    /// </summary>
    public override void PrepareForSerialization() {
      DistancesBase64 = CompressUtilities.WriteFloatArrayToBase64String(GetDistanceArray());
      PropertiesBase64 = CompressUtilities.WriteFloatArrayToBase64String(GetPropertyArray());
    }

    protected override void CompleteDeserialization() {
      PvdPoints.Clear();
      float[] dists = CompressUtilities.ReadFloatArrayFromBase64String(DistancesBase64);
      float[] props = CompressUtilities.ReadFloatArrayFromBase64String(PropertiesBase64);
      // The point count comes from the distance array, so the property array must be at least as
      // long.
      for (int ptIndex = 0; ptIndex < dists.Length; ptIndex++) {
        PvdPoints.Add(new PvdPoint(dists[ptIndex], props[ptIndex]));
      }
    }

    public void DoCompleteDeserialization() => CompleteDeserialization();

    /// <summary>
    /// Composes and returns a data key from inherent data properties.
    /// </summary>
    public override string ComposeDataKey() {
      // Without a definition, the key is composed from source, origin, property and record date.
      if (pvdDefinition == null)
        return CmostVectorDataStore.ComposeFieldPvdDataKey(this.DataSource, OriginName, PropertyName, recordDateTime);
      else
        return pvdDefinition.GetPvdKey();
    }


    protected void importEntityRecordData(PvdRecordEntity record) {
      DataSource = record.Source;
      OriginName = record.OriginName;
      PropertyName = record.PropertyName;

      distanceUnitLabel = record.DistanceUnitString;
      propertyUnitLabel = record.PropertyUnitString;
      recordDateTime = record.RecordDateTime.CmostParseDoubleDate();

      PropertyUnitDims.Clear();
      PropertyUnitDims.AddRange(record.PropertyDims);

      PvdPoints.Clear();

      if (record.Distances.Length < 1)
        return;

      // Values is indexed in step with Distances. This relies on the equal lengths checked in
      // ValidateEntityRecord.
      PvdPoints.Add(new PvdPoint(record.Distances[0], record.Values[0]));
      for (int i = 1; i < record.Distances.Length; i++) {
        var distance = record.Distances[i];
        // A duplicate distance is nudged by one millionth of the previous point's distance so that
        // every point keeps a distinct distance after sorting. For example, 100, 100, 100 becomes
        // about 100, 100.0001 and 100.0002. The comparison uses the raw record values, while the
        // nudge builds on the already nudged previous point. When the previous distance is 0 the
        // nudge is 0, so the duplicate stays.
        if (Math.Abs(record.Distances[i] - record.Distances[i - 1]) <= float.Epsilon) {
          // Repeats at or above the first distance are pushed up and repeats below it are pushed
          // down. This keeps the nudged point on the same side of the first point as its original.
          if (record.Distances[i] >= record.Distances[0]) {
            distance = PvdPoints[i - 1].ZValue + (1e-6f * Math.Abs(PvdPoints[i - 1].ZValue));
          }
          else {
            distance = PvdPoints[i - 1].ZValue - (1e-6f * Math.Abs(PvdPoints[i - 1].ZValue));
          }
        }

        PvdPoints.Add(new PvdPoint(distance, record.Values[i]));
      }

      // Interpolation, clamping and GetPvdPoint all expect ascending distance order, which
      // PvdPoint.CompareTo provides.
      PvdPoints.Sort();
    }

    /// <summary>
    /// Returns the property value at the specified distance
    /// </summary>
    /// <param name="distance">The distance where you want to interpolate property value</param>
    /// <returns>Interpolated value</returns>
    public double GetPropertyValueAt(double distance) {

      // An empty profile gives NaN. A single point gives its value at every distance, and
      // distances outside the range are clamped to the end values.
      if (PvdPoints.Count <= 0) {
        return double.NaN;
      }

      if (PvdPoints.Count == 1) {
        return PvdPoints[0].PValue;
      }

      if (distance < PvdPoints[0].ZValue) {
        return PvdPoints[0].PValue;
      }

      if (distance > PvdPoints[PvdPoints.Count - 1].ZValue) {
        return PvdPoints[PvdPoints.Count - 1].PValue;
      }

      return doInterpolation(distance);
    }

    /// <summary>
    /// Returns the minimum Property value
    /// </summary>
    /// <returns>Minimum property value</returns>
    public float GetMinimumPropertyValue() => PvdPoints.Min(point => point.PValue);

    /// <summary>
    /// Returns the maximum Property value
    /// </summary>
    /// <returns>Maximum property value</returns>
    public float GetMaximumPropertyValue() => PvdPoints.Max(point => point.PValue);

    public float GetMinimumDistance() => PvdPoints.Min(point => point.ZValue);

    public float GetMaximumDistance() => PvdPoints.Max(point => point.ZValue);

    /// <summary>
    /// Returns the total depth of the pvd = maximumDistance - minimumDistance.
    /// </summary>
    /// <returns>The total depth</returns>
    public float GetTotalDepth() {
      return GetMaximumDistance() - GetMinimumDistance();
    }

    public float[] GetDistanceArray()
      => PvdPoints.Select(point => point.ZValue).ToArray();

    public float[] GetPropertyArray()
      => PvdPoints.Select(point => point.PValue).ToArray();

    public PvdPoint GetPvdPoint(float theDistance) {
      float totalDepth = GetTotalDepth();
      // The depth is floored at 1 so the tolerance in MatchDistance never divides by zero or
      // shrinks below 0.0005.
      totalDepth = totalDepth > 1.0f ? totalDepth : 1.0f;
      for (int i = previousFindIndex; i < PvdPoints.Count; i++) {
        PvdPoint pt = PvdPoints[i];
        if (pt.MatchDistance(theDistance, totalDepth)) {
          previousFindIndex = i;
          return pt;
        }
      }
      // Wraps around to the points before the cursor. Null means that no point lies within the
      // tolerance.
      for (int i = 0; i < previousFindIndex; i++) {
        PvdPoint pt = PvdPoints[i];
        if (pt.MatchDistance(theDistance, totalDepth)) {
          previousFindIndex = i;
          return pt;
        }
      }
      return null;
    }

    public double[] GetCoalescenceData(double zMin, double zMax) {
      // The samples are recomputed only when the range changes. The first call always computes
      // them because the array starts null and the cached bounds start at the extreme values.
      if (!coalescenceZmin.CmostEquals(zMin) || !coalescenceZmax.CmostEquals(zMax) || coalescenceData == null) {
        coalescenceZmin = zMin;
        coalescenceZmax = zMax;

        const int NUM_PTS = CoalescenceDataPoints;
        coalescenceData = new double[NUM_PTS];
        // The 200 samples include both ends. For zMin 0 and zMax 199 the step is 1. The cached
        // array itself is returned, so a caller that changes it changes later results.
        double zStep = (coalescenceZmax - coalescenceZmin) / (NUM_PTS - 1);
        for (int i = 0; i < NUM_PTS; ++i) {
          coalescenceData[i] = GetPropertyValueAt(coalescenceZmin + i * zStep);
        }
      }
      return coalescenceData;
    }
    #endregion

    #region Private methods
    /// <summary>
    /// To check if pvd entity is valid or not
    /// </summary>
    /// <param name="record">The entity to validate</param>
    /// <returns>True if it is valid</returns>
    public static bool ValidateEntityRecord(PvdRecordEntity record) {
      if (record == null) {
        return false;
      }
      if (record.Distances == null) {
        return false;
      }
      if (record.Values == null) {
        return false;
      }
      if (record.Distances.Length == 0) {
        return false;
      }
      if (record.Values.Length == 0) {
        return false;
      }
      if (record.Distances.Length != record.Values.Length) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns a content string which can be used to identify a unique data.
    /// </summary>
    /// <returns>Returns a string that says creator_origin_property_recDateTime_unit.</returns>
    protected string getContentIdString() {
      // The record date and the unit system are included, so the same property at another time or
      // in other units gives a different string.
      return $"{Creator}_{OriginName}_{PropertyName}_{recordDateTime.CmostToIsoFormat()}_{UnitSystem}";
    }

    /// <summary>
    /// Does the interpolation when all reasonable start point lookups have been made and the direction unknown
    /// </summary>
    private double doInterpolation(double distance) {
      // previousFindIndex is a search cursor shared with GetPvdPoint. Scanning starts at the last
      // segment that matched and wraps to the start, so runs of nearby queries usually stop on the
      // first segment checked.
      for (int i = previousFindIndex; i < PvdPoints.Count - 1; ++i) {
        double interpolatedValue = tryInterpolate(i, i + 1, distance);
        if (!double.IsNaN(interpolatedValue)) {
          previousFindIndex = i;
          return interpolatedValue;
        }
      }
      for (int i = 0; i < previousFindIndex; ++i) {
        double interpolatedValue = tryInterpolate(i, i + 1, distance);
        if (!double.IsNaN(interpolatedValue)) {
          previousFindIndex = i;
          return interpolatedValue;
        }
      }
      return double.NaN;
    }

    private double tryInterpolate(int i1, int i2, double distance) {
      PvdPoint pt1 = PvdPoints[i1];
      PvdPoint pt2 = PvdPoints[i2];
      // Both segment ends are inclusive, so a distance equal to a shared point matches the lower
      // segment first. For points (10, 2) and (20, 6), distance 15 gives a fraction of 0.5 and a
      // value of 4.
      if (distance >= pt1.ZValue && distance <= pt2.ZValue) {
        // straight line interpolation
        if (Math.Abs(pt2.ZValue - pt1.ZValue) <= double.Epsilon)
          return 0.5 * (pt1.PValue + pt2.PValue);
        double fraction = (distance - pt1.ZValue) / (pt2.ZValue - pt1.ZValue);
        return pt1.PValue + (pt2.PValue - pt1.PValue) * fraction;
      }
      else
        return double.NaN;
    }
    #endregion
  }

  /// <summary>
  /// Represents a single point in the Pvd series.
  /// </summary>
  public class PvdPoint : IComparable<PvdPoint> {
    [DisplayName("Distance"), NeedDataGridViewColumn(100)]
    public float ZValue { get; private set; }

    [DisplayName("Property"), NeedDataGridViewColumn(100)]
    public float PValue { get; private set; }

    protected PvdPoint() {
    }

    /// <summary>
    /// The main constructor
    /// </summary>
    /// <param name="zValue">The distance value</param>
    /// <param name="pValue">The property value</param>
    public PvdPoint(float zValue, float pValue) {
      ZValue = zValue;
      PValue = pValue;
    }

    public void UpdatePropertyValue(float pValueNew) {
      PValue = pValueNew;
    }

    /// <summary>
    /// Comparison function to sort points by ascending distance.
    /// </summary>
    public int CompareTo(PvdPoint anotherPoint) {
      return ZValue.CompareTo(anotherPoint.ZValue);
    }

    /// <summary>
    /// Match distance
    /// </summary>
    public bool MatchDistance(float distanceToMatch, float totalDepth) {
      // A match is any distance within 0.05 percent of the total depth. For a depth of 1000 that
      // is within 0.5.
      if ((100.0f * Math.Abs(ZValue - distanceToMatch) / totalDepth) < 0.05f) {
        return true;
      }
      else {
        return false;
      }
    }

    public override string ToString() {
      return $"({ZValue:G6}, {PValue:G6})";
    }
  }

  /// <summary>
  /// This is a PVD entity class
  /// </summary>
  public class PvdRecordEntity {
    /// <summary>
    /// Get the Family name
    ///</summary>
    public string FamilyName { get; private set; }

    /// <summary>
    /// Get the Pvd Key
    /// </summary>
    public string PvdKey { get; private set; }

    /// <summary>
    /// Source of simulation
    /// </summary>
    public DataSource Source { get; private set; }

    /// <summary>
    /// Get Wellname
    /// </summary>
    public string OriginName { get; private set; }

    /// <summary>
    /// Get Propertyname
    /// </summary>
    public string PropertyName { get; private set; }

    /// <summary>
    /// The date of the pvd as a double value
    /// </summary>
    public double RecordDateTime { get; private set; }

    /// <summary>
    /// The distance unit string
    /// </summary>
    public string DistanceUnitString { get; set; }

    /// <summary>
    /// The property unit string
    /// </summary>
    public string PropertyUnitString { get; set; }

    /// <summary>
    /// The property dims
    /// </summary>
    public List<sbyte> PropertyDims { get; set; }

    /// <summary>
    /// Get the distance array
    /// </summary>
    public float[] Distances { get; set; }

    /// <summary>
    /// Get the property array
    /// </summary>
    public float[] Values { get; set; }

    /// <summary>
    /// Main Constructor
    /// </summary>
    public PvdRecordEntity(string familyName, SrPropertyVsDistance pvd)
    {
      // Distances, Values, unit strings and dimensions are not set here and must be assigned
      // before the record is validated.
      FamilyName = familyName;
      PvdKey = pvd.GetPvdKey();
      Source = pvd.Source;
      OriginName = pvd.WellName;
      PropertyName = pvd.PropertyName;
      RecordDateTime = pvd.RecDateTime.CmostToDoubleDateTime();
    }
  }

}
