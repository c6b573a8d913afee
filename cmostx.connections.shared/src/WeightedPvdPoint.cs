/*
 * Adds a weight between 0 and 1 to a PvdPoint, shown as an "HM Weight" data-grid column, and
 * raises PropertyChanged when the weight changes.
 */
using SYVOLIA.CmostPlus.Validation;
using SYVOLIA.CmostPlus.Basics;
using System.ComponentModel;

namespace cmostx.connections.shared
{
    /// <summary>
    /// A PvdPoint with data for SVR optimization
    /// </summary>
    public class WeightedPvdPoint : PvdPoint, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts at 1, so a point built with a rejected weight, such as 1.5f, keeps weight 1.
        /// </summary>
        float weight = 1;

        WeightedPvdPoint() : base()
        {
            //for json serialize
        }

        public WeightedPvdPoint(float zValue, float pValue, float weight) : base(zValue, pValue)
        {
            this.Weight = weight;
        }

        [NeedDataGridViewColumnAttribute(50)]
        [DisplayName("HM Weight")]
        public float Weight
        {
            get { return this.weight; }
            // Values outside 0..1 are ignored without error, and so is NaN, which fails both
            // comparisons; the event fires only on an actual change.
            set { if (value >=0 && value<=1 && weight != value) { this.weight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Weight))); } }
        }
        public override string ToString()
        {
            // Prints both values with up to six significant digits and the weight with three
            // decimals, e.g. (1.5, 200, w=0.500).
            return $"({this.ZValue:G6}, {this.PValue:G6}, w={this.Weight:F3})";
        }
    }
}
