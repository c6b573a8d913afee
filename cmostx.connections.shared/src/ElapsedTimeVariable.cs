using SYVOLIA.CmostPlus.Basics;

using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace cmostx.connections.shared
{
   /// <summary>
   /// Represent a simple elapsed time based on a given reference time in DateTime and time unit.
   /// </summary>
   public class ElapsedTimeVariable : CmostRootObject
   {

      //#################################################################################################################
      // Class properties
      //#################################################################################################################
      /// <summary>
      /// Gets or sets a local variable to represent this elapsed time variable so that it can be accessed from a ChainSCON script.
      /// </summary>
      public string VarName
      {
         get
         {
            return varName;
         }

         set
         {
            // The new value must be different from the current value.
            if (System.Object.Equals(value, varName) == false && string.IsNullOrEmpty(value) == false)
            {
               // Update the current value by the new value.
               varName = value;
               notifyPropertyChanged("VarName");

            }
         }
      }

      /// <summary>
      /// The reference point time (start of 0 time).
      /// </summary>
      [DisplayName("Reference Date Time")]
      [NeedDataGridViewColumn(100)]
      public DateTime TimeZeroDateTime
      {
         get
         {
            // Return the value.
            return this.timeZeroDateTime;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.timeZeroDateTime)
            {
               // Update the current value by the new value.
               this.timeZeroDateTime = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }

      /// <summary>
      /// Elapsed time unit.
      /// </summary>
      [DisplayName("Time Unit")]
      [NeedDataGridViewColumn(60)]
      public TimeUnits TimeUnit
      {
         get
         {
            // Return the value.
            return this.timeUnit;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.timeUnit)
            {
               // Update the current value by the new value.
               this.timeUnit = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }

      //#################################################################################################################
      // Class methods
      //#################################################################################################################

      private ElapsedTimeVariable()
      {
          // Make it single line for auto coverage.
      }

      /// <summary>
      /// Create a new instance of ElapsedTimeVariable.
      /// </summary>
      /// <param name="myName">The local variable in SCON to represent this ElapsedTimeVariable.</param>
      /// <param name="t0DateTime">The time reference (start of 0 time).</param>
      /// <returns></returns>
      public static ElapsedTimeVariable CreateNew(string myName, DateTime t0DateTime)
      {
         // The fields are written directly, bypassing the setter, so an empty or null name is
         // stored as given and no change notification is raised.
         return new ElapsedTimeVariable { varName = myName, timeZeroDateTime = t0DateTime };
      }

      /// <summary>
      /// Get elapsed time value in double with given time reference and time unit.
      /// </summary>
      /// <param name="time">The given DateTime instance.</param>
      /// <returns>The elapsed time value in double.</returns>
      public double GetElapsedTimeValue(DateTime time)
      {
         // The span is negative for times before the reference, so elapsed values can be negative.
         TimeSpan span = time - timeZeroDateTime;

         double valueInDouble;
         switch (this.timeUnit)
         {
            case TimeUnits.Year:
               // A year is taken as 365.2 days and a quarter as a quarter of that. For example,
               // 730.4 days gives 2.0 years or 8.0 quarters.
               valueInDouble = span.TotalDays / 365.2;
               break;
            case TimeUnits.Quarter:
               valueInDouble = span.TotalDays / (365.2 / 4.0);
               break;
            case TimeUnits.Month:
               // A month is a fixed 30.43 days, so 365.2 days comes out to about 12.0 months.
               valueInDouble = span.TotalDays / 30.43;
               break;
            case TimeUnits.Day:
               valueInDouble = span.TotalDays;
               break;
            case TimeUnits.Hour:
               valueInDouble = span.TotalHours;
               break;
            case TimeUnits.Minute:
               valueInDouble = span.TotalMinutes;
               break;
            case TimeUnits.Second:
               valueInDouble = span.TotalSeconds;
               break;
            default:
               valueInDouble = span.TotalDays;
               break;
         }

         return valueInDouble;
      }

      //#################################################################################################################
      // Class fields
      //#################################################################################################################
      private string varName = string.Empty;
      private DateTime timeZeroDateTime = Constants.VeryOldDateTime;
      /// <summary>
      /// Day is also the unit that the default branch uses.
      /// </summary>
      private TimeUnits timeUnit = TimeUnits.Day;

      [DisplayName("VarName")]
      [NeedDataGridViewColumn(80)]
      [XmlIgnore]
      public string VarNameForUI
      {
         get
         {
            return varName;
         }

         set
         {
            // The new value must be different from the current value.
            if (System.Object.Equals(value, varName) == false && string.IsNullOrEmpty(value) == false)
            {
               // Update the current value by the new value.
               varName = value.CmostGetValidName();
               // VarName is raised as well because both properties share varName.
               notifyPropertyChanged("VarName");
               notifyPropertyChanged("VarNameForUI");

            }
         }
      }

   }
}
