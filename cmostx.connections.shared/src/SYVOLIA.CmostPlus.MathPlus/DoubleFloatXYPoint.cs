namespace SYVOLIA.CmostPlus.MathPlus
{
    /// <summary>
    /// A time series point: X is the time offset, Y the value kept in single precision.
    /// </summary>
    public struct DoubleFloatXYPoint
    {
        public DoubleFloatXYPoint(double x, float y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public float Y { get; }
    }
}
