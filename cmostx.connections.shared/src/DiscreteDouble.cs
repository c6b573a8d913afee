/*
 * A real-valued candidate for a discrete parameter, paired with its prior probability. Both are
 * shown as grid columns, and each raises a notification only when an accepted new value is stored.
 */
using System.ComponentModel;
using System.Reflection;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared
{
    public class DiscreteDouble : CmostRootObject, IDiscreteCandidate
    {
        private double doubleValue;
        /// <summary>
        /// NaN means no probability has been given yet. The setter rejects negatives and NaN,
        /// because NaN &gt;= 0 is false, so a stored value cannot be reset to NaN through the
        /// property.
        /// </summary>
        private double priorProbability = double.NaN;

        [DisplayName("Real Value")]
        [NeedDataGridViewColumn(100)]
        public double DoubleValue
        {
            get { return doubleValue; }
            set
            {
                if (value != doubleValue)
                {
                    doubleValue = value;
                    notifyPropertyChanged(MethodInfo.GetCurrentMethod());
                }
            }
        }

        /// <summary>
        /// Text form produced by CmostToG8, the same formatting Perturbate uses for continuous
        /// values.
        /// </summary>
        public string TextValue=>doubleValue.CmostToG8();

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
