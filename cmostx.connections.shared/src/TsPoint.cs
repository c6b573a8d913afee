using SYVOLIA.CmostPlus.Basics;
using System;
using System.ComponentModel;

namespace cmostx.connections.shared
{
    /// <summary>
    /// Simple class containing a d2:dateTime and an f4:float value. 
    /// NOTE: The Y-value is intentionally not an 'object' here. Doing so simplified the usage in ways that more than outweigh the convenience.
    /// </summary>
    public class TsPoint : IComparable<TsPoint>
    {
        /// <summary>
        /// Time of the point.
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// The time as a string for display in the DataGridView.
        /// </summary>
        [DisplayName("Time")]
        [NeedDataGridViewColumnAttribute(90)]
        public string TimeDisplayString => Time.CmostToIsoFormat(false);

        /// <summary>
        /// Value of the point.
        /// </summary>
        [DisplayName("Value")]
        [NeedDataGridViewColumnAttribute(60)]
        public float Y { get; private set; }

        protected TsPoint() { }

        /// <summary>
        /// Initialize a new instance using specified parameters.
        /// </summary>
        public TsPoint(DateTime time, float y)
        {
            this.Time = time;
            this.Y = y;
        }

        public void UpdateY(float yNew)
        {
            this.Y = yNew;  // To be used only for leftover points after user-defined TS calculation.
        }

        /// <summary>
        /// Compare the 2 Time values.
        /// </summary>
        public int CompareTo(TsPoint anotherPoint)
        {
            // Orders by Time only; equal times compare as 0 whatever their Y. A null argument
            // throws.
            return this.Time.CompareTo(anotherPoint.Time);
        }

        public bool MatchTime(DateTime timeToMatch, DateTime referenceTime)
        {
            // Matches within 0.5 s, or within 0.001% of the query's distance from referenceTime
            // plus 1 s. For example, 100 days out that is about 86.4 s. The +1 avoids dividing by
            // zero when the query equals referenceTime.
            var deltaT = Math.Abs((this.Time - timeToMatch).TotalSeconds);
            if (deltaT < 0.5)
                return true;

            var totalSeconds = Math.Abs((timeToMatch - referenceTime).TotalSeconds) + 1.0;
            var percentage = 100 * deltaT / totalSeconds;

            if (percentage < 0.001)
                return true;

            return false;
        }

        public override string ToString()
            => $"({Time.CmostToIsoFormat(false)}, {Y:G6})";
    }
}
