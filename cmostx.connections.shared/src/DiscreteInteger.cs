/*
 * An integer-valued candidate for a discrete parameter, paired with its prior probability. Both
 * are shown as grid columns, and each raises a notification only when an accepted new value is
 * stored.
 */
using System.ComponentModel;
using System.Reflection;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared
{
    public class DiscreteInteger: CmostRootObject, IDiscreteCandidate
    {
        private int integerValue;
        /// <summary>
        /// Starts as NaN, meaning no probability yet. Only values of zero or more are accepted, so
        /// negatives and NaN are ignored.
        /// </summary>
        private double priorProbability = double.NaN;

        [DisplayName("Integer Value")]
        [NeedDataGridViewColumn(100)]
        public int IntegerValue
        {
            get { return integerValue; }
            set
            {
                if (value != integerValue)
                {
                    integerValue = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        /// <summary>
        /// Plain interpolated text of the integer, whereas DiscreteDouble formats its value through
        /// CmostToG8.
        /// </summary>
        public string TextValue=>$@"{integerValue}";

        [DisplayName("Prior Probability")]
        [NeedDataGridViewColumn(100)]
        public double PriorProbability
        {
            get { return priorProbability; }
            set
            {
                if (value != priorProbability && value >= 0)
                {
                    priorProbability = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }
    }
}
