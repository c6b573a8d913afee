/*
 * Identifies field data and simulator time series by data source, origin type, origin name and
 * property name, combined into an underscore-joined key. FieldDataIdentification and the
 * ISrTimeSeries extensions build that key in the same format, so matching values give matching
 * keys. SrTimeSeries shows those four values in a grid, where choosing a data source picks an
 * origin type and choosing an origin type clears the names. It also sorts by its key and can be
 * copied for another origin name. SrFixedTimeResultVariable adds a simulation date to a variable.
 */
using System;
using System.Linq;

using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;
using SYVOLIA.CmostPlus.Exceptions;
using System.ComponentModel;
using System.Reflection;


namespace cmostx.connections.shared
{
  public class FieldDataIdentification : CmostRootObject
  {
    private string originName = string.Empty;
    private string propertyName = string.Empty;
    private OriginTypes originType;

    private DataSource source;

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
          notifyPropertyChanged(() => Source);
        }
      }
    }

    public OriginTypes OriginType
    {
      get
      {
        return originType;
      }
      set
      {
        if (value != originType)
        {
          originType = value;
          notifyPropertyChanged(() => OriginType);
        }
      }
    }


    public string OriginName
    {
      get
      {
        return originName;
      }
      set
      {
        if (value != originName && value != null)
        {
          originName = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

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

    public string ItsKey
    {
      get
      {
        return $"{Source}_{OriginType}_{OriginName}_{PropertyName}";
      }
    }

    public bool CheckIsValid()
    {
      if (string.IsNullOrEmpty(OriginName) || string.IsNullOrEmpty(PropertyName))
      {
        return false;
      }
      // Special origins are valid only under the exact, case-sensitive name "Special History";
      // other origin types only need both names.
      if (OriginType == OriginTypes.SPECIALS && OriginName != "Special History")
      {
        return false;
      }

      return true;
    }
  }

  /// <summary>
  /// Description of ISrTimeSeriesExtensions.
  /// </summary>
  public static class ISrTimeSeriesExtensions
  {
    public static string GetItsKey(this ISrTimeSeries its)
    {
      return $"{its.Source}_{its.OriginType}_{its.OriginName}_{its.PropertyName}";
    }

    public static bool CheckIsValid(this ISrTimeSeries its)
    {
      if (string.IsNullOrEmpty(its.OriginName) || string.IsNullOrEmpty(its.PropertyName))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Special origins cannot be repeated for another origin name; SrTimeSeries.CanRepeat applies
    /// the same rule.
    /// </summary>
    public static bool CheckCanRepeat(this ISrTimeSeries its)
    {
      if (string.IsNullOrEmpty(its.OriginName) || string.IsNullOrEmpty(its.PropertyName))
      {
        return false;
      }
      if (its.OriginType == OriginTypes.SPECIALS)
      {
        return false;
      }

      return true;
    }

    public static bool IsCumulative(this ISrTimeSeries its)
    {
      if (string.IsNullOrEmpty(its.PropertyName))
      {
        return false;
      }
      // The check ignores case and matches anywhere in the name, so "Cumulative Oil" and "cum
      // sctr" both count.
      string propName = its.PropertyName.ToUpperInvariant();
      if (propName.Contains("CUMULATIVE") || propName.Contains("CUM SCTR"))
      {
        return true;
      }
      return false;
    }
  }

  public class SrFixedTimeResultVariable : SrTimeSeriesVariable
  {
    private DateTime simulationDateTime = Constants.VeryOldDateTime;
    private SrFixedTimeResultVariable() { }
    
    /// <summary>
    /// The private constructor makes this the only way to create one from outside. The date goes
    /// straight to the field, so no change notification is raised.
    /// </summary>
    public static SrFixedTimeResultVariable CreateNew(string myName, DateTime simDateTime)
    {
      SrFixedTimeResultVariable result = new SrFixedTimeResultVariable();
      result.VarName = myName;
      result.simulationDateTime = simDateTime;
      return result;
    }
    [DisplayName("Simulation Date Time")]
    [NeedDataGridViewColumn(80)]
    public DateTime SimulationDateTime
    {
      get
      {
        return simulationDateTime;
      }
      set
      {
        if (value != simulationDateTime)
        {
          simulationDateTime = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }
  }

  public class SrTimeSeries
  : CmostRootObject,
    ISrTimeSeries,
    IRepeatableBaseData,
   IComparable<SrTimeSeries>
  {
    protected DataSource source;
    protected OriginTypes originType;
    protected string originName = string.Empty;
    protected string propertyName = string.Empty;

    protected SrTimeSeries()
    { }

    /// <summary>
    /// Assigns fields directly, so no notifications are raised and, unlike the setters, null names
    /// are stored as given.
    /// </summary>
    public SrTimeSeries(DataSource dataSource, OriginTypes oType, string oName, string pName)
    {
      source = dataSource;
      originType = oType;
      originName = oName;
      propertyName = pName;
    }

    public static SrTimeSeries CreateNew()
    {
      return new SrTimeSeries();
    }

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
          notifyPropertyChanged(() => Source);
        }
      }
    }

    /// <summary>
    /// This and OriginTypeForUI are hidden from XML serialization, so stored data goes through
    /// Source and OriginType, whose setters have no side effects.
    /// </summary>
    [DisplayName("Data Source")]
    [NeedDataGridViewColumn(60)]
    [System.Xml.Serialization.XmlIgnore]
    public DataSource SourceForUI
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
          // Geomechanics switches the origin type to SPECIALS and any other source to WELL,
          // through OriginTypeForUI. That setter clears both names only when the type actually
          // changes; if the type already matches, the names are kept.
          OriginTypeForUI = source == DataSource.Geomechanics? OriginTypes.SPECIALS : OriginTypes.WELL;
          notifyPropertyChanged(() => Source);
          notifyPropertyChanged(() => SourceForUI);
        }
      }
    }

    public OriginTypes OriginType
    {
      get
      {
        return originType;
      }
      set
      {
        if (value != originType)
        {
          originType = value;
          notifyPropertyChanged(() => OriginType);
        }
      }
    }

    
    [DisplayName("Origin Type")]
    [NeedDataGridViewColumn(60)]
    [System.Xml.Serialization.XmlIgnore]
    public OriginTypes OriginTypeForUI
    {
      get
      {
        return originType;
      }
      set
      {
        if (value != originType)
        {
          originType = value;
          // The names are cleared whenever the type changes through this property; OriginType
          // changes the type alone and keeps them.
          originName = string.Empty;
          propertyName = string.Empty;
          notifyPropertyChanged(() => OriginType);
          notifyPropertyChanged(() => OriginTypeForUI);
          notifyPropertyChanged(() => OriginName);
          notifyPropertyChanged(() => PropertyName);
        }
      }
    }


    [Required]
    [DisplayName("Origin Name")]
    [NeedDataGridViewColumn(60, StandardValuesType.OriginNameWithoutBlock)]
    public string OriginName
    {
      get
      {
        return originName;
      }
      set
      {
        if (value != originName && value != null)
        {
          originName = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [Required]
    [DisplayName("Property")]
    [NeedDataGridViewColumn(80, StandardValuesType.PropertyOrStaticProperty)]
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

    public override string ToString()
    {
      return this.GetItsKey();
    }

    /// <summary>
    /// Orders by the key string from ToString, using string.CompareTo, which is culture-sensitive.
    /// </summary>
    public int CompareTo(SrTimeSeries anotherTs)
    {
      return this.ToString().CompareTo(anotherTs.ToString());
    }

    /// <summary>
    /// Applies the same rule as CheckCanRepeat.
    /// </summary>
    public bool CanRepeat()
    {
      if (string.IsNullOrEmpty(OriginName) || string.IsNullOrEmpty(PropertyName))
      {
        return false;
      }
      if (OriginType == OriginTypes.SPECIALS)
      {
        return false;
      }

      return true;
    }

    public IRepeatableBaseData RepeatForAnotherOriginName(string anotherOriginName)
    {
      SrTimeSeries result = (SrTimeSeries)this.CloneWithNewGuid();
      // Like the property-versus-distance series, this copy takes the new origin name.
      result.OriginName = anotherOriginName;

      // The OriginName setter ignores null, so a null argument leaves the copy with the original
      // origin name.
      return result;
    }
  }
}
