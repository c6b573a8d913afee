using System;
using System.Linq;

namespace SYVOLIA.CmostPlus.MathPlus
{
    public static class BasicMath
    {
        /// <summary>
        /// Equal-probable draw: every value appears nSamples / values.Length times, the remainder
        /// goes to values picked at random without repeats, and the result is shuffled.
        /// </summary>
        public static T[] DrawSamplesEqualProbable<T>(this T[] values, int nSamples, Random random)
        {
            var samples = new T[nSamples];
            int full = nSamples - nSamples % values.Length;
            for (int i = 0; i < full; i++)
            {
                samples[i] = values[i % values.Length];
            }

            T[] extra = values.OrderBy(_ => random.Next()).ToArray();
            for (int i = full; i < nSamples; i++)
            {
                samples[i] = extra[i - full];
            }

            return samples.OrderBy(_ => random.Next()).ToArray();
        }

        public static bool HasNaN(this double[] values)
        {
            return values.Any(double.IsNaN);
        }
    }
}
