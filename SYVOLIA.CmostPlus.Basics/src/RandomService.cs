using System;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// One shared seed source, so generators created in quick succession still differ.
    /// </summary>
    public static class RandomService
    {
        private static readonly Random seeds = new Random();

        public static Random NextRandom()
        {
            lock (seeds)
            {
                return new Random(seeds.Next());
            }
        }

        public static double NextDouble(double min, double max)
        {
            lock (seeds)
            {
                return min + (max - min) * seeds.NextDouble();
            }
        }
    }
}
