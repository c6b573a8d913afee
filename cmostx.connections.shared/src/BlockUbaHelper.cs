/*
 * Extension methods for lists of BlockUba entries and UBA strings: building suffixed names,
 * merging entries so each UBA appears once with combined reservoir and geomechanics flags,
 * checking or clearing flags against grid dimensions, and sorting in place by I, then J, then K.
 * The boundary checks take one IJKDims for the reservoir grid and one for the geomechanics grid,
 * and apply each only to entries flagged for that grid. UBAStringUtilities parses the UBA strings,
 * and sorting keys on the first entry returned by CmostParseUbaStringForRefinement.
 */
using System;
using System.Collections.Generic;


using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;

namespace cmostx.connections.shared
{
  public static class BlockUbaHelper
  {
    public static string CmostAddBlockUbaToOriginalString(this string originalString, string uba, OriginTypes originType)
    {
      string blockOnlyIJK = uba;

      // Only BLOCK origins get reshaped; any other origin type appends the UBA text unchanged
      // after an underscore.
      if (originType == OriginTypes.BLOCK)
      {
        // Trim strips braces only at the ends and Replace turns each comma-space into an
        // underscore, so "Oil" with "{1, 2, 3}" becomes "Oil_1_2_3"; a comma with no space after
        // it is kept.
        blockOnlyIJK = uba.Trim(new char[] { '{', '}' });
        blockOnlyIJK = blockOnlyIJK.Replace(", ", "_");
      }
      return originalString + "_" + blockOnlyIJK;
    }

    #region UBA

    public static bool CmostContainsUba(this IList<BlockUba> blockUbas, BlockUba anotherUba)
    {
      if (blockUbas == null || anotherUba == null)
      {
        return false;
      }

      foreach (BlockUba uba in blockUbas) 
      {
        // An entry matches only when the UBA string and both flags are equal; the string
        // comparison is ordinal and case-sensitive.
        if (uba.Uba == anotherUba.Uba
            && uba.IsForGeomechanics == anotherUba.IsForGeomechanics
            && uba.IsForReservoir == anotherUba.IsForReservoir)
        {
          return true;
        }
      }
      return false;
    }

    public static bool CmostMergeUba(this IList<BlockUba> blockUbas, BlockUba blockUba)
    {
      if (blockUbas == null || blockUba == null)
      {
        return false;
      }

      // An exact duplicate adds nothing, so it reports no change.
      if (blockUbas.CmostContainsUba(blockUba))
      {
        return false;
      }

      foreach (BlockUba uba in blockUbas)
      {
        bool changed = false;
        // Only the first entry with the same UBA string is updated. Flags are ORed into it and
        // never cleared: existing (reservoir) merged with (geomechanics) becomes (reservoir,
        // geomechanics) and returns true, while existing (reservoir, geomechanics) merged with
        // (reservoir) returns false.
        if (uba.Uba == blockUba.Uba)
        {
          if (blockUba.IsForReservoir && !uba.IsForReservoir)
          {
            changed = true;
            uba.IsForReservoir = true;
          }
          if (blockUba.IsForGeomechanics && !uba.IsForGeomechanics)
          {
            changed = true;
            uba.IsForGeomechanics = true;
          }
          return changed;
        }
      }
      // No entry shares the UBA string, so the incoming object itself joins the list.
      blockUbas.Add(blockUba);
      return true;
    }


    public static ValidationResults CmostValidateIfUbasInBoundary(this IList<BlockUba> blockUbas, IJKDims resDims, IJKDims geoDims)
    {
      ValidationResults results = new ValidationResults();
      if (blockUbas == null)
      {
        return results;
      }

      foreach (BlockUba uba in blockUbas)
      {
        // Only the first piece returned by the parser is checked, wrapped in a new BlockUba that
        // carries the original flags; a UBA that yields no pieces is skipped without an error.
        List<string> blockUbaStrs = UBAStringUtilities.CmostParseUbaStringForRefinement(uba.Uba);
        if (blockUbaStrs.Count > 0)
        {
          var justABlockUba = new BlockUba(blockUbaStrs[0], uba.IsForReservoir, uba.IsForGeomechanics);
          if (justABlockUba.IsForReservoir)
          {
            ValidationResult result = justABlockUba.CmostValidateBlockUbaBoundary(resDims, DataSource.Reservoir);
            // Successes are dropped, so an empty result means no checked UBA fell outside its
            // grid.
            if (result!= ValidationResult.Success)
            {
              results.Add(result);
            }
          }
          if (justABlockUba.IsForGeomechanics)
          {
            ValidationResult result = justABlockUba.CmostValidateBlockUbaBoundary(geoDims, DataSource.Geomechanics);
            if (result!= ValidationResult.Success)
            {
              results.Add(result);
            }
          }
        }
      }

      return results;
    }

    public static ValidationResult CmostValidateBlockUbaBoundary(this BlockUba blockUba, IJKDims ijkDims, DataSource source)
    {
      if (!blockUba.Uba.CmostIsBlockUbaInsideBoundary(ijkDims.NI, ijkDims.NJ, ijkDims.NK))
      {
        // The braces are passed as arguments because literal braces in a format string would need
        // escaping; with dimensions 10, 20 and 5 the message ends "out of boundary {10, 20, 5} for
        // Reservoir."
        string message = string.Format("UBA {0} is out of boundary {1}{2}, {3}, {4}{5} for {6}.",
          blockUba.Uba, "{", ijkDims.NI, ijkDims.NJ, ijkDims.NK, "}", source.ToString());
        return new ValidationResult(ValidationType.Error, message);
      }

      return ValidationResult.Success;
    }

    public static void CmostUncheckOutOfBoundaryUbaBlocks(this IList<BlockUba> blockUbas, IJKDims resDims, IJKDims geoDims)
    {
      if (blockUbas == null)
      {
        return;
      }

      foreach(BlockUba uba in blockUbas)
      {
        // Unlike the validation above, this checks the whole UBA string. A failing entry stays in
        // the list and only its failing flag is cleared.
        if (uba.IsForReservoir
            && uba.CmostValidateBlockUbaBoundary(resDims, DataSource.Reservoir) != ValidationResult.Success)
        {
          uba.IsForReservoir = false;
        }

        if (uba.IsForGeomechanics
            && uba.CmostValidateBlockUbaBoundary(geoDims, DataSource.Geomechanics) != ValidationResult.Success)
        {
          uba.IsForGeomechanics = false;
        }
      }
    }


    public static void CmostSortUbaBlocksOnIjk(this IList<BlockUba> blockUbas)
    {
      if (blockUbas == null)
      {
        return;
      }

      // Sorting a copy and refilling the original reorders the caller's own list instance,
      // whatever IList type it is.
      List<BlockUba> copyList = new List<BlockUba>();
      copyList.AddRange(blockUbas);
      copyList.Sort(Comparer);
      blockUbas.Clear();
      foreach (BlockUba uba in copyList)
      {
        blockUbas.Add(uba);
      }
    }

    #endregion

    /// <summary>
    /// Sorts BlockUba entries by passing their UBA text to the string comparer below.
    /// </summary>
    private static int Comparer(BlockUba uba1, BlockUba uba2)
    {
      return Comparer(uba1.Uba, uba2.Uba);
    }

    public static void CmostSortUbaBlocksOnIjk(this IList<String> blockUbas)
    {
      if (blockUbas == null)
      {
        return;
      }

      List<String> copyList = new List<string>();
      copyList.AddRange(blockUbas);
      copyList.Sort(Comparer);
      blockUbas.Clear();
      foreach (string uba in copyList)
      {
        blockUbas.Add(uba);
      }
    }

    /// <summary>
    /// Orders by I, then J, then K, so (2, 1, 5) sorts before (2, 3, 1). A UBA that cannot be
    /// parsed, or that does not give exactly three numbers, compares equal to everything. Because
    /// List.Sort is not stable, such entries may end up anywhere.
    /// </summary>
    private static int Comparer(String uba1String, String uba2String)
    {
      List<string> ubas1 = UBAStringUtilities.CmostParseUbaStringForRefinement(uba1String);
      List<string> ubas2 = UBAStringUtilities.CmostParseUbaStringForRefinement(uba2String);
      if (ubas1.Count == 0 || ubas2.Count == 0)
      {
        return 0;
      }

      List<int> ijk1 = UBAStringUtilities.CmostParseUbaString(ubas1[0]);
      List<int> ijk2 = UBAStringUtilities.CmostParseUbaString(ubas2[0]);

      if (ijk1.Count != 3 || ijk2.Count != 3)
      {
        return 0;
      }

      if (ijk1[0] < ijk2[0])
      {
        return -1;
      }
      if (ijk1[0] > ijk2[0])
      {
        return 1;
      }
      if (ijk1[1] < ijk2[1])
      {
        return -1;
      }
      if (ijk1[1] > ijk2[1])
      {
        return 1;
      }
      if (ijk1[2] < ijk2[2])
      {
        return -1;
      }
      if (ijk1[2] > ijk2[2])
      {
        return 1;
      }

      return 0;
    }
  }
}
