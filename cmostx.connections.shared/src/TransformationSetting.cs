/*
 * Holds per-option settings for time series transformations: one subclass for each of none,
 * numerical integration, numerical differentiation and moving average, all sharing an abstract
 * base that reports which option the subclass stands for. The XmlInclude attributes let
 * XmlSerializer write and read these subclasses through a reference typed as the base class. Each
 * setter raises a change notification only when the value really changes. Two EnumConverter
 * subclasses map enum values to display text and back, each through a static map filled once per
 * process.
 */
using SYVOLIA.CmostPlus.Basics;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace cmostx.connections.shared
{
   #region <Transformation Settings Classes>
   /// <summary>
   /// To specify a subtype of transformation setting.
   /// </summary>
   [XmlInclude(typeof(NoTransformationSettings))]
   [XmlInclude(typeof(NumericalIntegrationSettings))]
   [XmlInclude(typeof(NumericalDifferentiationSettings))]
   [XmlInclude(typeof(MovingAverageSettings))]
   public abstract class TransformationSettings : CmostRootObject
   {
      /// <summary>
      /// Specify its TransformationOption.
      /// </summary>
      [DisplayName("Transformation Option")]
      public abstract TransformationOptions TransformationOption { get; }
   }

   /// <summary>
   /// A class to hold NoTransformation setting.
   /// </summary>
   public class NoTransformationSettings : TransformationSettings
   {
      /// <summary>
      /// XmlSerializer needs a public parameterless constructor to rebuild this subclass when
      /// reading settings back.
      /// </summary>
      public NoTransformationSettings()
      {
      }
      
      /// <summary>
      /// Fixed per subclass; a lookup that takes the first setting whose option matches, as
      /// UserDefinedTimeSeries.TransformationSetting does, can only find this instance if no other
      /// subclass returns the same option.
      /// </summary>
      public override TransformationOptions TransformationOption 
      { 
         get
         {
            return TransformationOptions.None; 
         }
      }
   }
   
   /// <summary>
   /// A class to hold TransformationOptionNumericalIntegration setting.
   /// </summary>
   public class NumericalIntegrationSettings : TransformationSettings
   {
      public NumericalIntegrationSettings()
      {
      }
      public override TransformationOptions TransformationOption
      {
         get
         {
            return TransformationOptions.NumericalIntegration;
         }
      }
      /// <summary>
      /// The nested numerical integration option.
      /// </summary>
      [DisplayName("Numerical Integration Option")]
      [DefaultValue(NumericalIntegrationOptions.BackwardRectangle)]
      public NumericalIntegrationOptions IntegrationOption
      {
         get
         {
            return integrationOption;
         }
         set
         {
            // Skipping equal values keeps observers from getting a notification when nothing
            // changed.
            if (value != integrationOption)
            {
               integrationOption = value;
               notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }

      /// <summary>
      /// The time interval unit in the integration.
      /// </summary>
      [DisplayName("Time Interval Unit")]
      [DefaultValue(TimeUnits.Day)]
      public TimeUnits TimeUnit
      {
         // XmlSerializer leaves a member out of its output when it equals its [DefaultValue], so
         // Day is only written if another unit is chosen.
         get
         {
            return timeUnit;
         }
         set
         {
            if (value != timeUnit)
            {
               timeUnit = value;
               notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// No initializer, so this starts at the enum's zero value; [DefaultValue] only informs
      /// designers and serializers and never assigns the field.
      /// </summary>
      private NumericalIntegrationOptions integrationOption;
      /// <summary>
      /// Starts at Day, the same value [DefaultValue] names on the property.
      /// </summary>
      private TimeUnits timeUnit = TimeUnits.Day;
   }

   /// <summary>
   /// A class to hold TransformationOptionNumericalDifferentiation setting.
   /// </summary>
   public class NumericalDifferentiationSettings : TransformationSettings
   {
      public NumericalDifferentiationSettings()
      {
      }
      public override TransformationOptions TransformationOption
      {
         get
         {
            return TransformationOptions.NumericalDifferentiation;
         }
      }
      /// <summary>
      /// The nested finite difference option.
      /// </summary>
      [DisplayName("Finite Difference Option")]
      [DefaultValue(FiniteDifferenceOptions.BackwardDifference)]
      public FiniteDifferenceOptions FiniteDifferenceOption
      {
         get
         {
            return finiteDifferenceOption;
         }
         set
         {
            if (value != finiteDifferenceOption)
            {
               finiteDifferenceOption = value;
               notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }

      /// <summary>
      /// The time interval unit in the differentiation
      /// </summary>
      [DisplayName("Time Interval Unit")]
      [DefaultValue(TimeUnits.Day)]
      public TimeUnits TimeUnit
      {
         get
         {
            return timeUnit;
         }
         set
         {
            if (value != timeUnit)
            {
               timeUnit = value;
               notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Starts at the enum's zero value, as the field has no initializer.
      /// </summary>
      private FiniteDifferenceOptions finiteDifferenceOption;
      private TimeUnits timeUnit = TimeUnits.Day;
   }

   /// <summary>
   /// A class to hold MovingAverage setting.
   /// </summary>
   public class MovingAverageSettings : TransformationSettings
   {
      public MovingAverageSettings()
      {
      }
      public override TransformationOptions TransformationOption
      {
         get
         {
            return TransformationOptions.MovingAverage;
         }
      }
      /// <summary>
      /// The window width or number of points in the moving average.
      /// </summary>
      [DisplayName("Moving Average Window (Number of Points)")]
      [DefaultValue(10)]
      public int MovingAverageWindowPoints
      {
         get
         {
            return movingAverageWindowPoints;
         }
         set
         {
            // Values below 2 are dropped without notice: setting 1 or 0 keeps the current window
            // (10 at first) and raises no change, so the window always holds at least two points.
            if (value != movingAverageWindowPoints && value >= 2)
            {
               movingAverageWindowPoints = value;
               notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      private int movingAverageWindowPoints = 10;
   }
   #endregion

   #region <TypeConverters>
   /// <summary>
   /// For UI display of enum type TransformationOptions.
   /// </summary>
   public class TransformationOptionsConverter : EnumConverter
   {
      public TransformationOptionsConverter(Type enumType) : base(enumType)
      {
         // The map is static and shared by every instance, so it is filled only on the first
         // construction for this enum type; the Count check stops a second construction from
         // calling Add with keys already present, which would throw.
         if (enumType == typeof(TransformationOptions) && map.Count == 0)
         {
            map.Add(TransformationOptions.None, "None");
            map.Add(TransformationOptions.NumericalIntegration, "Numerical Integration");
            map.Add(TransformationOptions.NumericalDifferentiation, "Numerical Differentiation");
            map.Add(TransformationOptions.MovingAverage, "Moving Average");
         }
      }
      private static readonly Dictionary<TransformationOptions, string> map = new Dictionary<TransformationOptions, string>();

      /// <summary>
      /// Only a TransformationOptions value bound for string uses the map; any other value or
      /// target type goes to EnumConverter. A value missing from the map would make the indexer
      /// throw KeyNotFoundException.
      /// </summary>
      public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
      {
         if (value is TransformationOptions option)
         {
            if (destinationType == typeof(string))
            {
               return map[option];
            }
         }
         return base.ConvertTo(context, culture, value, destinationType);
      }

      /// <summary>
      /// Display text is compared exactly and case-sensitively, so "Moving Average" maps to
      /// MovingAverage; text not in the map, such as the enum name "MovingAverage", falls through
      /// to EnumConverter, which parses enum names.
      /// </summary>
      public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
      {
         string? svalue = value as string;
         if (svalue != null)
         {
            // The loop returns on its first match, so it acts as a first-or-none lookup over the
            // four entries.
            foreach (TransformationOptions matching in map.Keys.Where(key => map[key].Equals(svalue)))
            {
               return matching;
            }
         }
         return base.ConvertFrom(context, culture, value);
      }
   }

   /// <summary>
   /// For UI display of enum type CalculationFrequencies.
   /// </summary>
   public class CalculationFrequenciesConverter : EnumConverter
   {
      public CalculationFrequenciesConverter(Type enumType) : base(enumType)
      {
         // Same one-time fill as the transformation converter; the seven display strings differ,
         // so reverse lookup never finds two matches.
         if (enumType == typeof(CalculationFrequencies) && map.Count == 0)
         {
            map.Add(CalculationFrequencies.EveryCommonDataPoint, "Every Common Data Point");
            map.Add(CalculationFrequencies.EveryDay, "Every Day");
            map.Add(CalculationFrequencies.EveryHour, "Every Hour");
            map.Add(CalculationFrequencies.EveryMinute, "Every Minute");
            map.Add(CalculationFrequencies.EveryMonth, "Every Month");
            map.Add(CalculationFrequencies.EveryQuarter, "Every Quarter");
            map.Add(CalculationFrequencies.EveryYear, "Every Year");
         }
      }
      private static readonly Dictionary<CalculationFrequencies, string> map = new Dictionary<CalculationFrequencies, string>();

      public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
      {
         if (value is CalculationFrequencies frequency)
         {
            if (destinationType == typeof(string))
            {
               // Only CalculationFrequencies values going to string use the map; other conversions
               // are left to EnumConverter.
               return map[frequency];
            }
         }
         return base.ConvertTo(context, culture, value, destinationType);
      }

      public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
      {
         string? svalue = value as string;
         if (svalue != null)
         {
            // Returns the first key whose display text equals the input, for example "Every
            // Quarter" gives EveryQuarter; with no match control reaches the base conversion
            // below.
            foreach (CalculationFrequencies matching in map.Keys.Where(key => map[key].Equals(svalue)))
            {
               return matching;
            }
         }
         return base.ConvertFrom(context, culture, value);
      }
   }
   #endregion

}
