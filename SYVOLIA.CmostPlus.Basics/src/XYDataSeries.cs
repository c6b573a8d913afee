using System;
using System.Collections.Generic;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// A named list of XY points for a chart, with axis and series names fixed at construction.
    /// </summary>
    public class XYDataSeries
    {
        private List<XYDataPoint> dataPoints = new List<XYDataPoint>();
        
        private string xName = string.Empty;
        private string yName = string.Empty;
        private string seriesName = string.Empty;

        public XYDataSeries(string x, string y, string series)
        {
            this.xName = x;
            this.yName = y;
            this.seriesName = series;
        }

        /// <summary>
        /// The list is returned directly, so callers add and remove points on it.
        /// </summary>
        public List<XYDataPoint> DataPoints
        {
            get { return this.dataPoints; }
        }

        /// <summary>
        /// The name to use on the X axis when displaying the data series.
        /// </summary>
        public string XName
        {
            get { return this.xName; }
        }

        /// <summary>
        /// The name to use on the Y axis when displaying the data series.
        /// </summary>
        public string YName
        {
            get { return this.yName; }
        }

        /// <summary>
        /// The name to use for the series when displaying the data series.
        /// One use is in generating a chart legend.
        /// </summary>
        public string SeriesName
        {
            get { return this.seriesName; }
        }

        /// <summary>
        /// Provides the minimum and maximum values across all X and Y values 
        /// in the data series.
        /// </summary>
        public void GetRanges(out double xMin, out double xMax, out double yMin, out double yMax)
        {
            xMin = Double.MaxValue;
            yMin = Double.MaxValue;
            xMax = Double.MinValue;
            yMax = Double.MinValue;

            foreach (XYDataPoint oneDataPoint in this.DataPoints)
            {
                if (oneDataPoint.X < xMin)
                {
                    xMin = oneDataPoint.X;
                }
                if (oneDataPoint.Y < yMin)
                {
                    yMin = oneDataPoint.Y;
                }
                if (oneDataPoint.X > xMax)
                {
                    xMax = oneDataPoint.X;
                }
                if (oneDataPoint.Y > yMax)
                {
                    yMax = oneDataPoint.Y;
                }
            }
        }
    }

    public class XYDataPoint
    {
        private double x;
        private double y;

        public XYDataPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return this.x; }
        }

        public double Y
        {
            get { return this.y; }
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", this.x.CmostToG8(), this.y.CmostToG8());
        }
    }
}
