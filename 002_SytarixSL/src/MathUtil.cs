using System;
using System.Windows;

namespace Sytarix.SL
{
    /// <summary>
    /// Small numeric helpers shared by the engine.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// Restricts a value between a given min and max value
        /// </summary>
        /// <typeparam name="T">An object type that implements <see cref="IComparable{T}"/></typeparam>
        /// <param name="value">The value to clamp</param>
        /// <param name="min">The min value</param>
        /// <param name="max">The max value</param>
        /// <returns>The limited value</returns>
        public static T Clamp<T>(T value, T min, T max)
            where T : IComparable<T>
        {
            // CompareTo may return any negative or positive number, e.g. the difference for a short.
            if (value.CompareTo(min) < 0)
                return min;

            if (value.CompareTo(max) > 0)
                return max;

            return value;
        }

        /// <summary>
        /// One shared generator, so repeated calls do not restart from the same seed.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// Gets a random value between a min and a max value
        /// </summary>
        /// <param name="min">The minimum value (inclusive)</param>
        /// <param name="max">The maximum value (exclusive)</param>
        /// <returns>A random value between min and max</returns>
        public static int Random(int min, int max)
        {
            return _random.Next(min, max);
        }

        /// <summary>
        /// Avoids a square root when only comparing distances. For example, (0,0) and (3,4) give
        /// 25.
        /// </summary>
        public static double DistanceSquared(Point pt1, Point pt2)
        {
            double dx = pt1.X - pt2.X;
            double dy = pt1.Y - pt2.Y;

            return (dx * dx) + (dy * dy);
        }
    }
}
