using SYVOLIA.CmostPlus.Basics;

using System;
using System.Collections.Generic;
using System.Linq;

namespace cmostx.connections.shared
{
   /// <summary>
   /// Provide commonly used calls for references ITimeSeries.
   /// </summary>
   public static class SrTimeSeriesExtensions
   {
      /// <summary>
      /// Get a list of ISrTimeSeries that are defined in the given CmostObjectCollection. This is used primarily for history completion that provide the repeater functions.  This method does not repeat the same definition of ITimeSeries.
      /// </summary>
      /// <param name="cmostObjectCollection">The CmostObjectCollection to search for.</param>
      /// <returns>The found ISrTimeSeries in a new List.</returns>
      public static List<ISrTimeSeries> GetTsDefinitionsNoDuplicate(this CmostObjectCollection cmostObjectCollection)
      {
         // Get all valid ISrTimeSeries objects //
         List<ISrTimeSeries> allTsList = GetAllTsDefinitions(cmostObjectCollection).Where(x => x.CheckIsValid()).ToList();
         // Duplicates are keyed by GetItsKey, so two distinct objects with the same key count as
         // one definition and only the first met in traversal order is kept.
         List<ISrTimeSeries> duplicatedTsList = new List<ISrTimeSeries>();   // Keep a list of duplicated definitions //
         // Contains on a list makes the duplicate check quadratic in the number of definitions.
         List<string> itsKeyList = new List<string>();                       // Keep a list of primary keys for ISrTimeSeries //

         // For each of the ISrTimeSeries definitions, check if it's a duplicated definition //
         foreach (ISrTimeSeries srTimeSeries in allTsList)
         {
            // Get the key of the ISrTimeSeries instance //
            string itsKey = srTimeSeries.GetItsKey();

            // check if the key value is already added to the key list //
            if (itsKeyList.Contains(itsKey))
            {
               // Add this to the duplicated definition list, so that it can be removed in allTsList //
               duplicatedTsList.Add(srTimeSeries);
            }
            else
            {
               // Add the primary key of this ISrTimeSeries to itsKeyList for checking //
               itsKeyList.Add(itsKey);
            }
         }

         // Remove all the duplicated definitions one by one //
         duplicatedTsList.ForEach(x => allTsList.Remove(x));

         // Return the final list //
         return allTsList;
      }

      /// <summary>
      /// Get all of the ISrTimeSeries stored directly or indirectly (nested CmostObjectCollections) in the given CmostObjectCollection.
      /// </summary>
      /// <param name="cmostObjectCollection">The CmostObjectCollection to search for.</param>
      /// <returns>The instances of ISrTimeSeries stored in the current CmostObjectCollection in a new List.</returns>
      public static List<ISrTimeSeries> GetAllTsDefinitions(this CmostObjectCollection cmostObjectCollection)
      {
         // Keep the list of returned objects in a separate list //
         List<ISrTimeSeries> returnedDefinitions = new List<ISrTimeSeries>();

         // Get all the objects in the given CmostObjectCollection //
         List<CmostRootObject> allCmostRootObjects = cmostObjectCollection.GetAllCmostObjects();

         // For each of the objects in cmostObjectCollection, check if it's an instance of ISrTimeSeries //
         foreach (CmostRootObject cmostRootObject in allCmostRootObjects)
         {
            // In the case cmostRootObject is an ISrTimeSeries, add it to the return list directly //
            if (cmostRootObject is ISrTimeSeries srTimeSeries)
            {
               // An object that is both an ISrTimeSeries and a CmostObjectCollection is added
               // itself and its nested definitions are also collected.
               returnedDefinitions.Add(srTimeSeries);
            }

            // In the case cmostRootObject is a CmostObjectCollection, it's a nested one, make a recursion call //
            if (cmostRootObject is CmostObjectCollection nestedCollection)
            {
               // Recursion depth follows the nesting depth of collections; a collection that
               // contains itself would never return.
               returnedDefinitions.AddRange(nestedCollection.GetAllTsDefinitions());
            }
         }

         // Return the list of ISrTimeSeries definitions to caller //
         return returnedDefinitions;
      }
   }
}
