/*
 * Describes a named well and recurrent event: formula and content text, an active flag, a comment
 * and an IsOneTime flag. It also holds start, end and frequency settings, kept both as numbers and
 * as parameter Guids, with a flag for each saying whether a parameter is used. The event owns a
 * list of elapsed-time variables whose names act as the formula's local variable names, and any
 * change to that list is reported as a change of ElapsedTimeVariables. Those names feed
 * unique-name generation, edit-mode variable values and elapsed values for a given time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared
{
    public class WellRecurrentEvent: CmostNamedObjectCollection, IFormulaHost
    {
        private string formula= string.Empty;
        private bool isOneTime= true;
        private bool isUseFormula;
        private bool active = true;
        private string content= string.Empty;
        private bool isStartUseParameter;
        private bool isEndUseParameter;
        private bool isFreqUseParameter;
        private string comments;

        private double startTimeDoubleValue;
        private double endTimeDoubleValue;

        private Guid startParameterGuid;
        private Guid endParameterGuid;
        private Guid freqParameterGuid;

        /// <summary>
        /// Starts at 1, and the setter keeps it strictly positive.
        /// </summary>
        private double freqDayOrMin = 1;

        public BindingList<ElapsedTimeVariable> ElapsedTimeVariables { get; } = new BindingList<ElapsedTimeVariable>();

        /// <summary>
        /// Subscribing here means every instance, including those made by CreateNew, reports edits
        /// of the variable list.
        /// </summary>
        private WellRecurrentEvent()
        {
            ElapsedTimeVariables.ListChanged += elapsedTimeVariables_ListChanged;
        }

        public static WellRecurrentEvent CreateNew(string name)
        {
            // The object initializer sets Name after the constructor has attached the list
            // handler.
            return new WellRecurrentEvent { Name = name };
        }

        /// <summary>
        /// Constant: every event reports the NewObjectStructure context for formula editing.
        /// </summary>
        public FormulaEditContextTypes FormulaEditContextType => FormulaEditContextTypes.NewObjectStructure;
        
        [DisplayName("Active")]
        [NeedDataGridViewColumn(40)]
        public bool Active
        {
            get => active;
            set
            {
                if (active != value)
                {
                    active = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        [DisplayName("Comment")]
        [NeedDataGridViewColumn(80)]
        public string Comments
        {
            get => comments;
            set
            {
                if (comments != value)
                {
                    comments = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        public bool IsOneTime
        {
            get => isOneTime;
            set
            {
                if (value != isOneTime)
                {
                    isOneTime = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        public bool IsUseFormula
        {
            get => isUseFormula;
            set
            {
                if (value != isUseFormula)
                {
                    isUseFormula = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        [DisplayName("Well & Recurrent Event Formula")]
        public string Formula
        {
            get => formula;
            set
            {
                if (formula != value)
                {
                    formula = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        [DisplayName("Well & Recurrent Event Content")]
        public string Content
        {
            get => content;
            set
            {
                if (content != value)
                {
                    content = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        public bool IsStartUseParameter
        {
            get => isStartUseParameter;
            set
            {
                if (value != isStartUseParameter)
                {
                    isStartUseParameter = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        public bool IsEndUseParameter
        {
            get => isEndUseParameter;
            set
            {
                if (value != isEndUseParameter)
                {
                    isEndUseParameter = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        public bool IsFreqUseParameter
        {
            get => isFreqUseParameter;
            set
            {
                if (value != isFreqUseParameter)
                {
                    isFreqUseParameter = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        /// <summary>
        /// The three Guid setters store any value; the matching Is...UseParameter flags do not gate
        /// them.
        /// </summary>
        [DisplayName("Start Time")]
        public Guid StartParameterGuid
        {
            get => startParameterGuid;
            set
            {
                if (value != startParameterGuid)
                {
                    startParameterGuid = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        [DisplayName("End Time")]
        public Guid EndParameterGuid
        {
            get => endParameterGuid;
            set
            {
                if (value != endParameterGuid)
                {
                    endParameterGuid = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        [DisplayName("Frequency")]
        public Guid FreqParameterGuid
        {
            get => freqParameterGuid;
            set
            {
                if (value != freqParameterGuid)
                {
                    freqParameterGuid = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }


        public  double StartTimeDoubleValue
        {
            get => startTimeDoubleValue;
            set
            {
                // Only values from 0 up to, but not including, 1e6 are stored. Negatives, NaN and
                // larger values are dropped with no notification.
                if (!(value >= 0 && value < 1e+6)) return;
                if (value == startTimeDoubleValue) return;
                startTimeDoubleValue = value;
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        public double EndTimeDoubleValue
        {
            get => endTimeDoubleValue;

            set
            {
                if (!(value >= 0 && value < 1e+6)) return;
                if (value == endTimeDoubleValue) return;
                endTimeDoubleValue = value;
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        public double FrequencyDayOrMin
        {
            get => freqDayOrMin;
            set
            {
                // Zero is rejected here, unlike for the start and end times, so the frequency
                // stays above 0.
                if (!(value > 0 && value < 1e+6)) return;
                if (value == freqDayOrMin) return;
                freqDayOrMin = value;
                notifyPropertyChanged(MethodInfo.GetCurrentMethod());
            }
        }

        public string GetNextUniqueLocalVariableName(string prefix)
        {
            // Uniqueness is checked case-insensitively against the names of the elapsed-time
            // variables.
            return GetAllLocalVariableNames().CmostGetUniqueNameIgnoreCase(prefix);
        }

        public List<string> GetAllLocalVariableNames()
        {
            return ElapsedTimeVariables.Select(tVar => tVar.VarName).ToList();
        }
        public override string ToString()
        {
            return $@"Well & Recurrent Event: {Name}";
        }

        public Dictionary<string, string> GetEditModeDataTransferVars(object context)
        {
            // Any other context gives null. The dictionary returned by the delegate is extended in
            // place and returned: each local name it lacks gets a value from
            // RandomService.NextDouble(0.0, 1.0), formatted with CmostToG8. The filter is
            // evaluated lazily, so a name repeated among the local variables is added only once.
            if (context is GetParDataTransferVarsAllDelegate getParDataTransferVarsAllDelegate)
            {
                var transferVars = getParDataTransferVarsAllDelegate();

                foreach (var varName in GetAllLocalVariableNames().Where(varName => !transferVars.ContainsKey(varName)))
                {
                    transferVars.Add(varName,RandomService.NextDouble(0.0, 1.0).CmostToG8());
                }

                return transferVars;

            }
            return null;
        }

        public override List<CmostRootObject> GetAllCmostObjects()
        {
            // Only the elapsed-time variables are reported as child objects.
            var result = new List<CmostRootObject>();
            result.AddRange(ElapsedTimeVariables);
            return result;
        }

        public Dictionary<string, string> GetElapsedTimeVarsValues(DateTime time)
        {
            var elapsedTimeValues = new Dictionary<string, string>();
            // The ContainsKey filter runs lazily as each entry is reached. When two variables
            // share a name, only the first one's value is kept, and no duplicate-key exception
            // arises.
            foreach (var elapsedTimeVar in ElapsedTimeVariables.Where(
                tVar => !elapsedTimeValues.ContainsKey(tVar.VarName)))
            {
                elapsedTimeValues.Add(elapsedTimeVar.VarName,elapsedTimeVar.GetElapsedTimeValue(time).CmostToG8());
            }

            return elapsedTimeValues;
        }


        public double GetEndTimeDoubleValue(DateTime simulationStart, DateTime simulationEnd, bool isLabUnit)
        {
            // Uses only the two dates, not the stored times. A 2-day span gives 2880 in lab units
            // (minutes) or 2 otherwise (days), and a start after the end gives a negative result.
            return isLabUnit ? (simulationEnd - simulationStart).TotalMinutes : (simulationEnd - simulationStart).TotalDays;
        }

        private void elapsedTimeVariables_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Any ListChanged event from the list is reported as a change of the whole
            // ElapsedTimeVariables property.
            notifyPropertyChanged(() => ElapsedTimeVariables);
        }
    }
}
