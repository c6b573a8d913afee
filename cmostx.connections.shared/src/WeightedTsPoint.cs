/*
 * Adds a weight between 0 and 1 to a TsPoint, shown as an "HM Weight" data-grid column, and raises
 * PropertyChanged when the weight changes.
 */
using System;

using SYVOLIA.CmostPlus.Validation;
using SYVOLIA.CmostPlus.Basics;
using System.ComponentModel;

namespace cmostx.connections.shared
{
    /// <summary>
    /// A TsPoint with data for SVR optimization
    /// </summary>
    public class WeightedTsPoint : TsPoint, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts at 1, so a point built with a rejected weight, such as -0.2f, keeps weight 1.
        /// </summary>
        float weight = 1;

        WeightedTsPoint() : base()
        {
            //for json serialize
        }

        public WeightedTsPoint(DateTime time, float y, float weight) : base(time, y)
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
            set { if(value >=0 && value<=1 && weight != value) { this.weight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Weight))); } }
        }
        public override string ToString()
        {
            // The time goes through CmostToIsoFormat, Y gets up to six significant digits and the
            // weight three decimals.
            return $"({this.Time.CmostToIsoFormat(false)}, {this.Y:G6}, w={this.Weight:F3})";
        }
    }
}
