namespace SYVOLIA.CmostPlus.MathPlus
{
    public static class AverageMethod
    {
        /// <summary>
        /// Trailing moving average: averaged[i] is the mean of y[i - window + 1] .. y[i], over
        /// fewer points at the start of the series. The second array is not filled. Fails (false)
        /// for an empty series or a window below 1.
        /// </summary>
        public static bool CalculateMovingAverage(double[] y, int window, ref double[] averaged, ref double[] second)
        {
            if (y == null || y.Length == 0 || window < 1) return false;

            averaged = new double[y.Length];
            double sum = 0;
            for (int i = 0; i < y.Length; i++)
            {
                sum += y[i];
                if (i >= window) sum -= y[i - window];
                averaged[i] = sum / System.Math.Min(i + 1, window);
            }

            return true;
        }
    }
}
