/*
 * Describes one property-versus-distance series: its data source, the origin or well it comes
 * from, the property, the recorded time, and options for path type, TVD or MD, block centers, flow
 * and smoothing. Every setter stores a changed value and raises a change notification, and the
 * UI-facing path type also clears the well and property names. Equals, GetPvdKey, the clone
 * methods and the validity checks all read these settings, so a new setting usually has to be
 * added to each of them.
 */
using System;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;
using System.ComponentModel;
using System.Reflection;

using RequiredAttribute = SYVOLIA.CmostPlus.Validation.RequiredAttribute;
using System.Linq.Expressions;
using SYVOLIA.CmostPlus.MathPlus;


namespace cmostx.connections.shared
{
  public class SrPropertyVsDistance : CmostNamedRootObject
  {
    private DataSource source;
    private string wellName = string.Empty;
    private string propertyName = string.Empty;
    private PropVsDistType alongPath = PropVsDistType.AlongWellPath;
    private DateTime recDateTime = Constants.VeryOldDateTime;
    private DistancePath tvdorMD;
    private bool useBlockCenter = true;
    private bool useAccumulationFlow;
    private bool useNormalizedFlow;
    private CurveSmoothingMethod smoothingMethod;

    protected SrPropertyVsDistance()
    { }

    /// <summary>
    /// Values go through the setters, so null names are ignored and the fields keep their empty
    /// defaults.
    /// </summary>
    public SrPropertyVsDistance(DataSource source, string wellName, string propertyName, DateTime time)
    {
      Source = source;
      WellName = wellName;
      PropertyName = propertyName;
      RecDateTime = time;
    }

    [DisplayName("Data Source")]
    [NeedDataGridViewColumn(80)]
    public DataSource Source
    {
      get
      {
        return source;
      }
      set
      {
        if (value != source)
        {
          source = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Data Path")]
    [NeedDataGridViewColumn(80)]
    public PropVsDistType AlongPathForUI
    {
      get
      {
        return alongPath;
      }
      set
      {
        if (value != alongPath)
        {
          // Changing the path type here also empties the well and property names. It writes the
          // fields directly and then raises all four notifications; AlongPath changes the type
          // alone.
          alongPath = value;
          wellName = string.Empty;
          propertyName = string.Empty;
          notifyPropertyChanged(() => AlongPath);
          notifyPropertyChanged(() => AlongPathForUI);
          notifyPropertyChanged(() => WellName);
          notifyPropertyChanged(() => PropertyName);
        }
      }
    }

    public PropVsDistType AlongPath
    {
      get
      {
        return alongPath;
      }
      set
      {
        if (value != alongPath)
        {
          alongPath = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [Required]
    [DisplayName("Origin Name")]
    [NeedDataGridViewColumn(80, StandardValuesType.PvdOriginName)]
    public string WellName
    {
      get
      {
        return wellName;
      }
      set
      {
        // Null is ignored, so WellName is never null after a set; PropertyName follows the same
        // rule.
        if (value != wellName && value != null)
        {
          wellName = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [Required]
    [DisplayName("Property")]
    [NeedDataGridViewColumn(120, StandardValuesType.PvdProperty)]
    public string PropertyName
    {
      get
      {
        return propertyName;
      }
      set
      {
        if (value != propertyName && value != null)
        {
          propertyName = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Log Date Time")]
    [NeedDataGridViewColumn(80)]
    public DateTime RecDateTime
    {
      get
      {
        return recDateTime;
      }
      set
      {
        if (value != recDateTime)
        {
          recDateTime = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("TVD or MD")]
    [NeedDataGridViewColumn(60)]
    public DistancePath TVDorMD
    {
      get
      {
        return tvdorMD;
      }
      set
      {
        if (value != tvdorMD)
        {
          tvdorMD = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }
    
    [DisplayName("Use Block Center")]
    [NeedDataGridViewColumn(50)]
    public bool UseBlockCenter
    {
      get => useBlockCenter;
      set
      {
        if (value != useBlockCenter)
        {
          useBlockCenter = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Use Accumulation Flow")]
    [NeedDataGridViewColumn(50)]
    public bool UseAccumulationFlow
    {
      get => useAccumulationFlow;
      set
      {
        if (useAccumulationFlow != value)
        {
          useAccumulationFlow = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Use Normalized Flow")]
    public bool UseNormalizedFlow
    {
      get => useNormalizedFlow;
      set
      {
        if (value != useNormalizedFlow)
        {
          useNormalizedFlow = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Smoothing Method")]
    public CurveSmoothingMethod SmoothingMethod
    {
      get => smoothingMethod;
      set
      {
        if (value != smoothingMethod)
        {
          smoothingMethod = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    public override string ToString()
    {
      return "Property vs. Distance Series: " + this.Name;
    }

    public SrPropertyVsDistance CloneWithSameGuidPvd()
    {
      // MemberwiseClone copies every field as it is, base-class fields included, so the copy keeps
      // the same identity and shares any referenced objects.
      return (SrPropertyVsDistance)this.MemberwiseClone();
    }

    /// <summary>
    /// Compares the series settings but not Source or Name, so two series from different data
    /// sources can be equal; GetPvdKey, by contrast, includes Source.
    /// </summary>
    public bool Equals(SrPropertyVsDistance pvdSeries)
    {
      if (WellName != pvdSeries.WellName)
      {
        return false;
      }
      if (PropertyName != pvdSeries.PropertyName)
      {
        return false;
      }
      if (RecDateTime != pvdSeries.RecDateTime)
      {
        return false;
      }
      if (AlongPath != pvdSeries.AlongPath)
      {
        return false;
      }
      if (TVDorMD != pvdSeries.TVDorMD)
      {
        return false;
      }
      if (UseAccumulationFlow != pvdSeries.UseAccumulationFlow)
      {
        return false;
      }
      if (UseNormalizedFlow != pvdSeries.UseNormalizedFlow)
      {
        return false;
      }
      if (UseBlockCenter != pvdSeries.UseBlockCenter)
      {
        return false;
      }
      if (SmoothingMethod != pvdSeries.SmoothingMethod)
      {
        return false;
      }
      return true;
    }

    public bool MissWellNameOrPropertyName()
    {
      if (String.IsNullOrEmpty(WellName))
      {
        return true;
      }
      if (String.IsNullOrEmpty(PropertyName))
      {
        return true;
      }
      return false;
    }

    public string GetPvdKey()
    {
      // The settings are joined with underscores, with the time written by CmostToIsoFormat(false)
      // and booleans as True or False; Name is not part of the key.
      return $"{Source}_{WellName}_{PropertyName}_{RecDateTime.CmostToIsoFormat(false)}_{AlongPath}_{TVDorMD}_{UseAccumulationFlow}_{UseNormalizedFlow}_{UseBlockCenter}_{SmoothingMethod}";
    }

    /// <summary>
    /// The copy gets a new identity and takes the new origin name as its well name.
    /// </summary>
    public SrPropertyVsDistance RepeatForAnotherOriginName(string anotherOriginName)
    {
      SrPropertyVsDistance result = (SrPropertyVsDistance) CloneWithNewGuid();
      // The setter ignores null, so passing null leaves the copied well name in place.
      result.WellName = anotherOriginName;
      return result;
    }

    /// <summary>
    /// This is the inverse of MissWellNameOrPropertyName: a series is valid only when both names
    /// are non-empty.
    /// </summary>
    public bool CheckIsValid()
    {
      if (String.IsNullOrEmpty(WellName))
      {
        return false;
      }
      if (String.IsNullOrEmpty(PropertyName))
      {
        return false;
      }
      return true;
    }
  }
}
