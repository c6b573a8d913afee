/*
 * Holds one discrete candidate: a text form, a numeric form and a prior probability, each exposed
 * as a property that raises a change notification through notifyPropertyChanged only after its
 * stored value is replaced. Text is trimmed on assignment and, unless it already starts with a
 * double quote, converted with CmostToLiteral before being stored.
 */
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Validation;
using SYVOLIA.CmostPlus.MathPlus;
using SYVOLIA.CmostPlus.Exceptions;
using System.ComponentModel;
using System.Reflection;

namespace cmostx.connections.shared
{
    public class DiscreteText : CmostRootObject, IDiscreteCandidate
    {
        [DisplayName("Text Value")]
        [NeedDataGridViewColumn(100, true)]
        public string TextValue
        {
            get { return textValue; }
            set
            {
                if (value != textValue)
                {
                    // Null is stored as an empty string, so the getter never returns null.
                    if (value == null)
                        textValue = string.Empty;
                    else
                    {
                        textValue = value.Trim();
                        // Text that trims to empty is stored as empty without conversion; text
                        // starting with a quote is kept as trimmed.
                        if (!string.IsNullOrEmpty(textValue) && textValue[0] != '"')
                            textValue = textValue.CmostToLiteral();
                    }

                    notifyPropertyChanged(MethodBase.GetCurrentMethod()!);
                }
            }
        }
        [DisplayName("Numerical Value")]
        [NeedDataGridViewColumn(100)]
        public double NumericalValue
        {
            get { return numericalValue; }
            set
            {
                // Because NaN never equals NaN, assigning NaN while the field is still NaN passes
                // this test and notifies on every such assignment.
                if (value != numericalValue)
                {
                    numericalValue = value;
                    notifyPropertyChanged(MethodBase.GetCurrentMethod()!);
                }
            }
        }
        [DisplayName("Prior Probability")]
        [NeedDataGridViewColumn(100)]
        public double PriorProbability
        {
            get { return priorProbability; }
            set
            {
                // A negative value is dropped without error and fires no change. The field starts
                // as NaN; a NaN assignment fails the range test and is dropped as well.
                if (value != priorProbability && value >= 0)
                {
                    priorProbability = value;
                    notifyPropertyChanged(MethodBase.GetCurrentMethod()!);
                }
            }
        }
        /// <summary>
        /// Starts empty, so TextValue never reads null even before any assignment.
        /// </summary>
        private string textValue = string.Empty;
        private double numericalValue = double.NaN;
        private double priorProbability = double.NaN;
    }
}
