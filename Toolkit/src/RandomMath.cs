/*
 * One shared Random, plus uniform floats between min and max made by scaling NextDouble into that
 * range.
 */
using System;

namespace Toolkit
{
    public static class RandomMath
    {
        public static readonly Random Random = new Random();

        public static float RandomBetween(float min, float max)
        {
            return min + (float) Random.NextDouble() * (max - min);
        }
    }
}
