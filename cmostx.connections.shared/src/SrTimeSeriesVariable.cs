using SYVOLIA.CmostPlus.Basics;

using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace cmostx.connections.shared
{
   /// <summary>
   /// Represent a simple time series that is created from database with a local variable name.
   /// </summary>
   public class SrTimeSeriesVariable : SrTimeSeries
   {
      /// <summary>
      /// Gets or sets a local variable to represent this simple time series so that it can be accessed from a ChainSCON script.
      /// </summary>
      public string VarName
      {
         get
         {
            return varName;
         }

         // Null or empty values are ignored rather than stored, so VarName can never be set back
         // to empty once it has a value.
         set
         {
            // The new value must be different from the current value.
            if (System.Object.Equals(value, varName) == false && string.IsNullOrEmpty(value) == false)
            {
               // Update the current value by the new value.
               varName = value;
               // Only VarName is raised here, so a grid bound to VarNameForUI is not told about
               // changes made through this setter.
               notifyPropertyChanged("VarName");

            }
         }
      }



      //#################################################################################################################
      // Class methods
      //#################################################################################################################

      protected SrTimeSeriesVariable()
      {
          // Make it single line for auto coverage.
      }

      /// <summary>
      /// Create a new instance of SrTimeSeriesVariable.
      /// </summary>
      /// <param name="myName">The local variable in SCON to represent this SrTimeSeriesVariable.</param>
      /// <returns></returns>
      public static SrTimeSeriesVariable CreateNew(string myName)
      {
         // The initializer goes through the VarName setter, so a null or empty myName leaves
         // VarName as the empty string.
         return new SrTimeSeriesVariable { VarName = myName };
      }

      //#################################################################################################################
      // Class fields
      //#################################################################################################################

      private string varName = string.Empty;

      [DisplayName("VarName")]
      [NeedDataGridViewColumn(50)]
      [XmlIgnore]
      public string VarNameForUI
      {
         get
         {
            return varName;
         }

         // Unlike VarName, this path passes the value through CmostGetValidName, so text typed in
         // the grid may be stored differently from what was entered.
         set
         {
            // The new value must be different from the current value.
            if (System.Object.Equals(value, varName) == false && string.IsNullOrEmpty(value) == false)
            {
               // Update the current value by the new value.
               varName = value.CmostGetValidName();
               // Both names are raised because they read the same field; a binding on either one
               // must refresh.
               notifyPropertyChanged("VarName");
               notifyPropertyChanged("VarNameForUI");

            }
         }
      }
   }
}
