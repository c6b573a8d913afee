/*
 * A linear path runs between two block UBAs and can be enabled for the reservoir grid, the
 * geomechanics grid or both, through grid-bound properties that raise change notifications. The
 * name follows a default of the form "from to to" until the user replaces it. Each UBA setter
 * captures the old default before it stores the normalized address, then renews the name if the
 * name still equals that old default or is blank. The helper class turns lists of paths into
 * merged block lists and per-grid name lists, and clears grid flags for paths that leave a grid.
 */
using System.Collections.Generic;


using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;
using System.ComponentModel;
using System.Reflection;

namespace cmostx.connections.shared
{
  /// <summary>
  /// Description of LinearPath
  /// </summary>
  public class LinearPathInfo: CmostRootObject
  {
    #region Constructors

    public LinearPathInfo() : base()
    {
    }
    #endregion

    #region Fields


    string ubaFrom = string.Empty;
    string ubaTo = string.Empty;
    string originName = string.Empty;
    /// <summary>
    /// New paths start enabled for the reservoir only.
    /// </summary>
    bool isForReservoir = true;
    bool isForGeomechanics = false;

    public string ReservoirName { get; set; } = string.Empty;
    #endregion

    #region Public Behaviors
    [DisplayName("From")]
    [NeedDataGridViewColumn(100)]
    public string UbaFrom
    {
      get => ubaFrom;
      set
      {
        if (ubaFrom != value)
        {
          // This must be computed before ubaFrom changes, because it tells a default name apart
          // from one the user typed. Example: with From A, To B and the name still "A to B",
          // setting From to C renames the path "C to B"; a custom name is left alone.
          string previousDefaultOriginName = constructProperDefaultName();

          // The stored value is the normalized form, so reading UbaFrom back may not return the
          // exact text that was assigned.
          ubaFrom = UBAStringUtilities.CmostMakeProperUbaString(value);
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
          UpdateToProperDefaultOriginName(previousDefaultOriginName);
        }
      }
    }

    [DisplayName("To")]
    [NeedDataGridViewColumn(100)]
    public string UbaTo 
    {
      get => ubaTo;
      set
      {
        if (ubaTo != value)
        {
          // As in UbaFrom, the old default is captured before ubaTo is replaced.
          string previousDefaultOriginName = constructProperDefaultName();

          ubaTo = UBAStringUtilities.CmostMakeProperUbaString(value);
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
          UpdateToProperDefaultOriginName(previousDefaultOriginName);
        }
      }
    }

    [DisplayName("Name")]
    [NeedDataGridViewColumn(100)]
    public string OriginName
    {
      get => originName;
      set
      {
        if (originName != value)
        {
          originName = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Reservoir")]
    [NeedDataGridViewColumn(100)]
    public bool IsForReservoir
    {
      get => isForReservoir;
      set
      {
        if (isForReservoir != value)
        {
          isForReservoir = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    [DisplayName("Geomechanics")]
    [NeedDataGridViewColumn(100)]
    public bool IsForGeomechanics
    {
      get => isForGeomechanics;
      set
      {
        if (isForGeomechanics != value)
        {
          isForGeomechanics = value;
          notifyPropertyChanged(MethodBase.GetCurrentMethod());
        }
      }
    }

    

    #endregion

    #region Private Behaviors

    private string constructProperDefaultName()
    {
      // No default exists until both ends are non-blank and pass CmostIsValidUbaString; after that
      // it is the two addresses joined by " to ".
      if (string.IsNullOrWhiteSpace(UbaFrom) || string.IsNullOrWhiteSpace(ubaTo))
      {
        return string.Empty;
      }

      if (UBAStringUtilities.CmostIsValidUbaString(UbaFrom) && UBAStringUtilities.CmostIsValidUbaString(ubaTo))
      {
        return ubaFrom + " to " + ubaTo;
      }
      return string.Empty;
    }



    private void UpdateToProperDefaultOriginName(string previousDefaultOriginName)
    {
      // A blank name is also filled. The assignment goes through OriginName so listeners are
      // notified, and if the new default is empty the name becomes empty.
      if (previousDefaultOriginName == originName || string.IsNullOrWhiteSpace(originName))
      {
        OriginName = constructProperDefaultName();
      }
    }
    #endregion

    public override ValidationResults GetValidationResults()
    {
      ValidationResults results = new ValidationResults();
      if (!UBAStringUtilities.CmostIsValidUbaString(UbaFrom))
      {
        results.Add(new ValidationResult(ValidationType.Error, "UBA start address is invalid."));
      }
      if (!UBAStringUtilities.CmostIsValidUbaString(UbaTo))
      {
        results.Add(new ValidationResult(ValidationType.Error, "UBA end address is invalid."));
      }

      // This compares the normalized strings and runs regardless of the checks above, so one bad
      // input can yield several errors.
      if (UbaFrom == UbaTo)
      {
        results.Add(new ValidationResult(ValidationType.Error, "UBA start and end address are the same."));
      }
      if (string.IsNullOrWhiteSpace(originName))
      {
        results.Add(new ValidationResult(ValidationType.Error, "The name cannot be empty."));
      }

      return results;
    }
  }


  public static class LinearPathInfoHelper
  {
    /// <summary>
    /// Each path enabled for at least one grid contributes both of its ends. The merge makes an
    /// address shared by several paths appear once with its flags combined: A to B for the
    /// reservoir and B to C for geomechanics give B both flags.
    /// </summary>
    public static BindingList<BlockUba> CmostGetAllEffectiveBlocks(this IList<LinearPathInfo> linearPaths)
    {
      BindingList<BlockUba> blocks = new BindingList<BlockUba>();

      foreach (LinearPathInfo path in linearPaths)
      {
        if (path.IsForGeomechanics || path.IsForReservoir)
        {
          blocks.CmostMergeUba(new BlockUba(path.UbaFrom, path.IsForReservoir, path.IsForGeomechanics));
          blocks.CmostMergeUba(new BlockUba(path.UbaTo, path.IsForReservoir, path.IsForGeomechanics));
        }
      }
      return blocks;
    }

    /// <summary>
    /// Returns the names of reservoir-enabled paths in list order, with duplicates kept; a null
    /// list gives an empty list.
    /// </summary>
    public static List<string> CmostGetLinearPathForReservoir(this IList<LinearPathInfo> linearPaths)
    {
      List<string > originNames = new List<string>();

      if (linearPaths != null)
      {
        foreach (LinearPathInfo path in linearPaths)
        {
          if (path.IsForReservoir)
          {
            originNames.Add(path.OriginName);
          }
        }
      }
      return originNames;
    }

    /// <summary>
    /// Does the same as the reservoir version, for paths enabled for geomechanics.
    /// </summary>
    public static List<string> CmostGetLinearPathForGeomechanics(this IList<LinearPathInfo> linearPaths)
    {
      List<string> originNames = new List<string>();

      if (linearPaths != null)
      {
        foreach (LinearPathInfo path in linearPaths)
        {
          if (path.IsForGeomechanics)
          {
            originNames.Add(path.OriginName);
          }
        }
      }
      return originNames;
    }

    public static void CmostUncheckOutOfBoundaryUbaLinearPath(this IList<LinearPathInfo> linearPaths, IJKDims resDims, IJKDims geoDims)
    {
      if (linearPaths == null)
      {
        return;
      }

      foreach (LinearPathInfo path in linearPaths)
      {
        if (path.IsForReservoir)
        {
          // A path loses a grid when either end falls outside that grid's NI, NJ and NK; the path
          // itself stays in the list.
          if (!path.UbaFrom.CmostIsBlockUbaInsideBoundary(resDims.NI, resDims.NJ, resDims.NK)
            || !path.UbaTo.CmostIsBlockUbaInsideBoundary(resDims.NI, resDims.NJ, resDims.NK))
          {
            path.IsForReservoir = false;
          }
        }
        if (path.IsForGeomechanics)
        {
          if (!path.UbaFrom.CmostIsBlockUbaInsideBoundary(geoDims.NI, geoDims.NJ, geoDims.NK)
            || !path.UbaTo.CmostIsBlockUbaInsideBoundary(geoDims.NI, geoDims.NJ, geoDims.NK))
          {
            path.IsForGeomechanics = false;
          }
        }
      }
    }
  }
}
