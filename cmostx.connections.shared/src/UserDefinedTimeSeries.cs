using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace cmostx.connections.shared
{
   /// <summary>
   /// Represent a user defined time series object.
   /// </summary>
   public class UserDefinedTimeSeries : CmostNamedObjectCollection, IFormulaHost, IRepeatableBaseData
   {
      //#################################################################################################################
      // Class methods
      //#################################################################################################################
      private UserDefinedTimeSeries()
      {
         #region Subscribe to the events
         // The collections and the initial identifier are forwarded as property changes of this
         // object so that observers of the definition see nested edits.
         SrTsVariables.ListChanged += (object o, ListChangedEventArgs e) =>
         {
            this.notifyPropertyChanged(() => SrTsVariables);
         };

         ElapsedTimeVariables.ListChanged += (object o, ListChangedEventArgs e) =>
         {
            this.notifyPropertyChanged(() => ElapsedTimeVariables);
         };

         AllTransformationSettings.ListChanged += (object o, ListChangedEventArgs e) =>
         {
            this.notifyPropertyChanged(() => AllTransformationSettings);
         };

         // Only the identifier created with the field is subscribed here; a replacement assigned
         // later subscribes through the setter.
         fieldDataIdentifier.PropertyChanged += fieldDataIdentifier_PropertyChanged;
         #endregion
      }
      /// <summary>
      /// Create a new instance of UserDefinedTimeSeries.
      /// </summary>
      /// <param name="myName">The name of this definition in the ChainSCON.</param>
      /// <returns></returns>
      public static UserDefinedTimeSeries CreateNew(string myName, SimulationMetadata meta)
      {
         // One settings object per transformation option is added, so TransformationSetting finds
         // a match for each TransformationOptions value.
         return new UserDefinedTimeSeries
         {
            Name = myName,
            CalculationStartDateTime = meta.StartDateTime,
            CalculationEndDateTime = meta.StopDateTime,
            AllTransformationSettings =
            {
               new NoTransformationSettings(),
               new NumericalIntegrationSettings(),
               new NumericalDifferentiationSettings(),
               new MovingAverageSettings()
            }
         };
      }


      //#################################################################################################################
      // Class constants
      //#################################################################################################################
      /// <summary>
      /// Origin name for user defined time series definitions.
      /// </summary>
      public static readonly string UserDefinedOriginName = "User Defined";

      //#################################################################################################################
      // Class properties
      //#################################################################################################################
      /// <summary>
      /// Gets or sets the simple list of Simulation Runner time series (with local variable names) to support the computation.
      /// </summary>
      public BindingList<SrTimeSeriesVariable> SrTsVariables { get; } = new BindingList<SrTimeSeriesVariable>();
      /// <summary>
      /// Gets or sets the simple list of elapsed time (with local variable names) to support the computation based on given time reference and time unit.
      /// </summary>
      public BindingList<ElapsedTimeVariable> ElapsedTimeVariables { get; } = new BindingList<ElapsedTimeVariable>();

      /// <summary>
      /// Gets the formula edit context of this formula host.
      /// </summary>
      public FormulaEditContextTypes FormulaEditContextType
      {
         get
         {
            return FormulaEditContextTypes.UserDefinedTimeSeries;
         }
      }

      /// <summary>
      /// Gets or sets the calculation frequency.
      /// </summary>
      [DisplayName("Calculation Frequency")]
      [NeedDataGridViewColumn(70)]
      public CalculationFrequencies CalculationFrequency
      {
         get
         {
            // Return the value.
            return calculationFrequency;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.calculationFrequency)
            {
               // Update the current value by the new value.
               this.calculationFrequency = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Gets or sets the formula.
      /// </summary>
      [Required]
      public string Formula
      {
         get
         {
            // Return the value.
            return this.formula;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != null && !string.Equals(value, this.formula))
            {
               // Update the current value by the new value.
               this.formula = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Gets or sets the process start date and time of this definitions.  Time series must know this beforehand for proper projections.
      /// </summary>
      [DisplayName("Calculation Start")]
      [NeedDataGridViewColumn(80)]
      [CalculationStartAndEndDateValidate]
      public DateTime CalculationStartDateTime
      {
         get
         {
            // Return the value.
            return this.calculationStartDateTime;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.calculationStartDateTime)
            {
               // Update the current value by the new value.
               this.calculationStartDateTime = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Gets or sets the process end date and time of this definitions.  Time series must know this beforehand for proper projections.
      /// </summary>
      [DisplayName("Calculation End")]
      [NeedDataGridViewColumn(80)]
      [CalculationStartAndEndDateValidate]
      public DateTime CalculationEndDateTime
      {
         get
         {
            // Return the value.
            return this.calculationEndDateTime;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.calculationEndDateTime)
            {
               // Update the current value by the new value.
               this.calculationEndDateTime = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Gets or sets the transformation option applied to this user defined time series.
      /// </summary>
      [DisplayName("Transformation")]
      [NeedDataGridViewColumn(80)]
      public TransformationOptions TransformationOption
      {
         get
         {
            // Return the value.
            return this.transformationOption;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.transformationOption)
            {
               // Update the current value by the new value.
               this.transformationOption = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Gets or sets the unit label of this output.
      /// </summary>
      [DisplayName("Unit Label")]
      [NeedDataGridViewColumn(50)]
      public string UnitLabel
      {
         get
         {
            // Return the value.
            return this.unitLabel;
         }

         set
         {
            // The new value must be different from the current value.
            if (value != this.unitLabel && value != null)
            {
               // Update the current value by the new value.
               this.unitLabel = value;

               // Notify observers.
               this.notifyPropertyChanged(MethodBase.GetCurrentMethod());
            }
         }
      }
      /// <summary>
      /// Gets the transformation setting according to current option.
      /// </summary>
      public TransformationSettings TransformationSetting
      {
         get
         {
            // This returns null when AllTransformationSettings holds no entry for the current
            // option, for example after a load that dropped the defaults.
            return this.AllTransformationSettings.FirstOrDefault(transform => transform.TransformationOption == transformationOption);
         }
      }
      public BindingList<TransformationSettings> AllTransformationSettings { get; } = new BindingList<TransformationSettings>();
      /// <summary>
      /// Gets or sets information on how to fetch time series on WellView 7x, PMDB, CDB or WOD.
      /// </summary>
      public FieldDataIdentification FieldDataIdentifier 
      { 
         get
         {
            return fieldDataIdentifier;
         }

         set
         {
            // Null and the same instance are ignored. The previous identifier is unsubscribed, so
            // edits to an identifier that has been replaced no longer raise FieldDataIdentifier here.
            if (value != null && value != fieldDataIdentifier)
            {
               fieldDataIdentifier.PropertyChanged -= fieldDataIdentifier_PropertyChanged;

               // Update the value //
               fieldDataIdentifier = value;

               // Subscribe the PropertyChanged event //
               fieldDataIdentifier.PropertyChanged += fieldDataIdentifier_PropertyChanged;

               // Notify observers //
               notifyPropertyChanged(() => FieldDataIdentifier);
            }
         }
      }

      private void fieldDataIdentifier_PropertyChanged(object o, PropertyChangedEventArgs e)
      {
         notifyPropertyChanged(() => FieldDataIdentifier);
      }

      public override List<CmostRootObject> GetAllCmostObjects()
      {
         List<CmostRootObject> allObjects = new List<CmostRootObject>();
         allObjects.AddRange(SrTsVariables);
         allObjects.AddRange(ElapsedTimeVariables);
         allObjects.AddRange(AllTransformationSettings);
         // The identifier is included so that GetAllTsDefinitions and other traversals reach it
         // along with the variables.
         allObjects.Add(fieldDataIdentifier);
         return allObjects;
      }

      //#################################################################################################################
      // Class fields
      //#################################################################################################################

      private CalculationFrequencies calculationFrequency;
      private string formula = string.Empty;
      /// <summary>
      /// The defaults are extreme dates until CreateNew fills them from the simulation metadata; a
      /// uniform schedule over this span would hit the step limit.
      /// </summary>
      private DateTime calculationStartDateTime = Constants.VeryOldDateTime;
      private DateTime calculationEndDateTime = Constants.VeryNewDateTime;
      private TransformationOptions transformationOption;
      private FieldDataIdentification fieldDataIdentifier = new FieldDataIdentification();
      private string unitLabel = string.Empty;

      #region  <<Cmost Class Methods>>

      /// <summary>
      /// Return the name of this origin name.
      /// </summary>
      /// <returns></returns>
      public override string ToString()
      {
         // An example is "User Defined_WOR" for a definition named WOR.
         return UserDefinedOriginName + "_" + Name;
      }

      #endregion

      /// <summary>
      /// Create a new instance of UserDefinedTimeSeries from this one, and the output name is new too. Useful for defined a definition in one well and copy it to a bunch of wells.
      /// </summary>
      /// <param name="anotherOriginName">The new origin name to create repeated UserDefinedTimeSeries.</param>
      /// <returns>A new repeated instance of UserDefinedTimeSeries, or null if not possible.</returns>
      public IRepeatableBaseData RepeatForAnotherOriginName(string anotherOriginName)
      {
         // We can only repeat if condition allows //
         if (this.CanRepeat())
         {
            // Clone a new instance with new Guid from this instance //
            UserDefinedTimeSeries newInstance = (UserDefinedTimeSeries)this.CloneWithNewGuid();

            // Create a new name from existing name, original origin name and current origin name //
            newInstance.Name = StringUtilities.GetNewNameWithMeaning(Name, SrTsVariables[0].OriginName, anotherOriginName);

            // Looping through every SrTimeSeriesVariable //
            foreach (SrTimeSeriesVariable srTimeSeriesVariable in newInstance.SrTsVariables)
            {
               // Update the current origin name with the new one //
               srTimeSeriesVariable.OriginName = anotherOriginName;
               
               // Update the Guid //
               srTimeSeriesVariable.Guid = Guid.NewGuid();
            }

            // Looping through every ElapsedTimeVariable //
            foreach (ElapsedTimeVariable elapsedTimeVariable in newInstance.ElapsedTimeVariables)
            {
               // Update the Guid //
               elapsedTimeVariable.Guid = Guid.NewGuid();
            }

            // Update the Guid in FieldDataIdentifier //
            newInstance.fieldDataIdentifier.Guid = Guid.NewGuid();
            // The identifier is retargeted even when it was not valid; CanRepeat checks its origin
            // only when CheckIsValid succeeds.
            newInstance.fieldDataIdentifier.OriginName = anotherOriginName;

            // Return this new instance //
            return newInstance;
         }

         // If CanRepeat() returns false, return null //
         return null;
      }
      /// <summary>
      /// Check if this instance of definition can repeat to another origin name.
      /// </summary>
      /// <returns>True/false based on given conditions.</returns>
      public bool CanRepeat(out OriginTypes myOriginType, out string myOriginName)
      {
         // Repeating needs at least one variable, and the first one fixes the origin type and name
         // that all the others must match.
         if (SrTsVariables.Count >= 1 && SrTsVariables[0].OriginType != OriginTypes.SPECIALS)
         {
            myOriginType = SrTsVariables[0].OriginType;
            myOriginName = SrTsVariables[0].OriginName;

            foreach (SrTimeSeriesVariable srTimeSeriesVariable in SrTsVariables)
            {
               // Origin name must be neither empty nor null //
               if (string.IsNullOrEmpty(srTimeSeriesVariable.OriginName))
               {
                  return false;
               }

               // All time series must have the same origin name and origin type //
               if (srTimeSeriesVariable.OriginType != myOriginType)
               {
                  return false;
               }

               if (srTimeSeriesVariable.OriginName != myOriginName)
               {
                  return false;
               }
            }

            if (fieldDataIdentifier.CheckIsValid())
            {
               // The origin type of fieldDataIdentifier must match that in time series //
               if (fieldDataIdentifier.OriginType != myOriginType)
               {
                  return false;
               }

               if (fieldDataIdentifier.OriginName != myOriginName)
               {
                  return false;
               }
            }

            return true;
         }

         // These out values are placeholders used on failure; they do not describe an actual
         // origin.
         myOriginType = OriginTypes.WELLS;
         myOriginName = string.Empty;
         return false;
      }
      public bool CanRepeat()
      {
         return this.CanRepeat(out _, out _);
      }

      /// <summary>
      /// Return the next available name for a local variable through all defined local variable names in this UserDefinedTimeSeries instance.
      /// </summary>
      /// <param name="prefix">The variable name prefix.</param>
      /// <returns>The next available name with given prefix.</returns>
      public string GetNextUniqueLocalVariableName(string prefix)
      {
         // Names are compared case-insensitively, and the search starts at suffix 1 after the
         // prefix.
         return GetAllLocalVariableNames().CmostGetUniqueNameIgnoreCase(prefix, 1);
      }
      /// <summary>
      /// Gets all local variables names used in this instance of definition.
      /// </summary>
      /// <returns></returns>
      public List<string> GetAllLocalVariableNames()
      {
         List<string> localVarNames = SrTsVariables.Select(tsVar => tsVar.VarName).ToList();
         localVarNames.AddRange(ElapsedTimeVariables.Select(tVar => tVar.VarName));

         return localVarNames;
      }
      /// <summary>
      /// A platform-neutral helper that generates a dummy data transfer variables for remote computation in the edit mode. This dictionary can be passed directly to remote computation resources.  Proper values will be assigned at run time by the remote resource itself.
      /// </summary>
      /// <returns>A dictionary of name and value of all needed variables in the data transferring.</returns>
      public Dictionary<string, string> GetEditModeDataTransferVars(object context)
      {
         List<string> variableNameList = this.GetAllLocalVariableNames();
         Dictionary<string, string> resultMap = new Dictionary<string, string>();
         foreach (string varName in variableNameList)
         {
            // Variables that share a name get a single entry, and the first one wins.
            if (resultMap.ContainsKey(varName) == false)
            {
               // Edit mode only needs placeholder values in the range 0 to 1; the real values are
               // supplied at run time.
               resultMap.Add(varName, RandomService.NextDouble(0, 1).CmostToG8());
            }
         }
         return resultMap;
      }
      /// <summary>
      /// Return a list of times in DateTime instances at which it should be calculated.
      /// </summary>
      /// <param name="vectorStore">The CmostVectorDataStore for workflow support.</param>
      /// <param name="unit"></param>
      /// <returns>A list of date times.</returns>
      public List<DateTime> GetCalculationTimes(CmostVectorDataStore vectorStore, WorkingUnits unit)
      {
         if (calculationFrequency == CalculationFrequencies.EveryCommonDataPoint)
         {
            return this.getCommonPointTimes(vectorStore, unit);
         }
         else
         {
            return this.getUniformIntervalTimes();
         }
      }
      /// <summary>
      /// A platform-neutral helper that generates a list of data transfer variables for remote computation in the run mode. This dictionary can be passed directly. This is a faster pre-process step specifically for the case of no Well of Date type local variables.  Connection service will look up the time series in vectorStore, and calculate them based on optional time axis type parameter and unit.
      /// </summary>
      /// <param name="vectorStore">The CmostVectorDataStore for workflow support.</param>
      /// <param name="time">The date time at which to generate data transfer variables.</param>
      /// <param name="unit">The working unit.</param>
      /// <returns>Return a data transfer variables that is ready for remote computation.</returns>
      public Dictionary<string, string> GetRunModeDataTransferVars(CmostVectorDataStore vectorStore, DateTime time, WorkingUnits unit)
      {
         Dictionary<string, string> dataTransferVars = new Dictionary<string, string>();

         // Calculate the data transfer variables by iterating over SrTimeSeriesVariable instances.
         foreach (SrTimeSeriesVariable srTimeSeriesVariable in SrTsVariables)
         {
            // A repeated VarName keeps the value of the first series that uses it, and a series
            // name shadows an elapsed-time variable of the same name.
            if (dataTransferVars.ContainsKey(srTimeSeriesVariable.VarName) == false)
            {
               // GetTsData can return null, as getCommonPointTimes also allows; a missing series
               // gives NaN, so the formula yields no point at this time.
               TimeSeriesData tsData = vectorStore.GetTsData(srTimeSeriesVariable, unit);
               dataTransferVars.Add(srTimeSeriesVariable.VarName, (tsData?.GetYValueAt(time) ?? double.NaN).CmostToG8());
            }
         }

         // Calculate the data transfer variables by iterating over ElapsedTimeVariable instances.
         foreach (ElapsedTimeVariable elapsedTimeVariable in ElapsedTimeVariables.Where(tVar => dataTransferVars.ContainsKey(tVar.VarName) == false))
         {
            // This check repeats the Where filter; it is still needed because the filter is
            // evaluated lazily while the dictionary grows.
            if (dataTransferVars.ContainsKey(elapsedTimeVariable.VarName) == false)
            {
               dataTransferVars.Add(elapsedTimeVariable.VarName, elapsedTimeVariable.GetElapsedTimeValue(time).CmostToG8());
            }
         }

         return dataTransferVars;
      }

      /// <summary>
      /// Create an equivalent ISrTimeSeries that can be used to query VDR.
      /// </summary>
      /// <returns>An instance of ISrTimeSeries which represents this object.</returns>
      public ISrTimeSeries GetEquivalentItsForVdrQuery()
      {
         FieldDataIdentification fdId = this.FieldDataIdentifier;
         // The query identity combines the identifier's source and origin type with the fixed
         // user-defined origin name and this definition's name.
         return new SrTimeSeries(fdId.Source, fdId.OriginType, UserDefinedOriginName, Name);
      }

      #region << Support Methods >>

      private List<DateTime> getUniformIntervalTimes()
      {
         // The start time is always the first entry, even when it is not earlier than the end
         // time.
         List<DateTime> calculationTimes = new List<DateTime>() { this.calculationStartDateTime };

         Func<DateTime, DateTime> nextDateTimeFunc;
         switch (calculationFrequency)
         {
            case CalculationFrequencies.EveryYear:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddYears(1); };
               break;
            case CalculationFrequencies.EveryQuarter:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddMonths(3); };
               break;
            case CalculationFrequencies.EveryMonth:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddMonths(1); };
               break;
            case CalculationFrequencies.EveryDay:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddDays(1); };
               break;
            case CalculationFrequencies.EveryHour:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddHours(1); };
               break;
            case CalculationFrequencies.EveryMinute:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddMinutes(1); };
               break;
            // EveryCommonDataPoint never arrives here; any other value falls back to daily steps.
            default:
               nextDateTimeFunc = (DateTime oldTime) => { return oldTime.AddDays(1); };
               break;
         }

         // This caps the list at about 100,000 generated steps. For example, every minute over 100
         // days would need 144,000 steps, so the later steps are silently left out before the end
         // time is appended.
         const int RepeatLimit = 99999;

         for (int i = 0; i <= RepeatLimit; i += 1)
         {
            DateTime nextTime = nextDateTimeFunc(calculationTimes[calculationTimes.Count - 1]);
            // A step that lands exactly on the end time is not added here, so the end time appears
            // only once, from the line below.
            if (nextTime >= calculationEndDateTime)
            {
               // If nextTime beyond the end of time, break from the for loop.
               break;
            }

            // Now we are OK to add this time into list.
            calculationTimes.Add(nextTime);
         }

         // Add the end time because end time is always considered as a common point.
         calculationTimes.Add(calculationEndDateTime);

         return calculationTimes;
      }
      private List<DateTime> getCommonPointTimes(CmostVectorDataStore vectorStore, WorkingUnits unit)
      {
         // The span is split into 50 equal steps. For example, 1000 days gives a step of 20 days
         // and 51 base times from start to end.
         double projectionIntervalInDays = (this.calculationEndDateTime - this.calculationStartDateTime).TotalDays / 50.0;
         List<DateTime> calculationTimes = new List<DateTime>() { this.calculationStartDateTime };
         for (int i = 1; i < 50;  i += 1)
         {
            calculationTimes.Add(this.calculationStartDateTime.AddDays(i * projectionIntervalInDays));
         }
         calculationTimes.Add(this.calculationEndDateTime);

         // Get all required TimeSeriesData instances in this list.
         List<TimeSeriesData> tsList = new List<TimeSeriesData>();
         foreach (SrTimeSeriesVariable srTimeSeriesVariable in SrTsVariables)
         {
            TimeSeriesData tsData = vectorStore.GetTsData(srTimeSeriesVariable, unit);
            if (tsData != null)
            {
               tsList.Add(tsData);
            }
         }

         const int pointLimit = 5000;

         // Only times present in every returned series are kept, using the first series as the
         // candidate set.
         if (tsList.Count >= 1)
         {
            List<DateTime> allTsDataDateTimesList = tsList[0].GetDateTimesList();

            // Remove the DateTime not belonging to common data points.
            List<DateTime> toRemove = new List<DateTime>();

            foreach (DateTime tsDataDateTime in allTsDataDateTimesList)
            {
               foreach (TimeSeriesData ts in tsList)
               {
                  // A point that is missing from any one series disqualifies that time.
                  if (ts.GetTsPoint(tsDataDateTime) == null)
                  {
                     toRemove.Add(tsDataDateTime);
                     break;
                  }
               }
            }
            
            foreach (var item in toRemove)
            {
                allTsDataDateTimesList.Remove(item);
            }

            // The 51 uniform times are always merged in, so the result includes them as well as
            // the common points, within start and end.
            calculationTimes.AddRange(allTsDataDateTimesList.FindAll(ct => ct >= this.calculationStartDateTime && ct <= this.calculationEndDateTime));

            // Sorting the list is required to make sure the calculationEndDateTime is at the end of the list if it happens to be one of common points.
            calculationTimes.Sort();

            // Points closer together than span/5000 are thinned out. For example, over 1000 days
            // any time within 0.2 days of the last kept time is skipped.
            double calculationIntervalInDays = (this.calculationEndDateTime - this.calculationStartDateTime).TotalDays / pointLimit;

            List<DateTime> realCalculationTimes = new List<DateTime>() { calculationTimes[0] };

            // The first and last sorted entries are kept unconditionally. An interior time equal
            // to the end time is also exempt only by position, so duplicates can remain.
            for (int i = 1; i < (calculationTimes.Count - 1); i += 1)
            {
               var lastAddedItem = realCalculationTimes[realCalculationTimes.Count - 1];

               var timeExamined = calculationTimes[i];

               if ((timeExamined - lastAddedItem).TotalDays >= calculationIntervalInDays)
               {
                  realCalculationTimes.Add(timeExamined);
               }
            }

            // The end time is always considered as a common point.
            realCalculationTimes.Add(calculationTimes[calculationTimes.Count - 1]);

            return realCalculationTimes;
         }
         else
         {
            // In the case of no available time series, uses 50 uniform intervals as return value. This should never happen if it's run by CmostChainSCON.
            return calculationTimes;
         }
      }
      #endregion << Support Methods >>
   }
}
