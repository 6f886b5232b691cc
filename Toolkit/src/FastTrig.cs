using System;

namespace Toolkit
{
    /// <summary>
    /// The trigonometric functions that game code calls every frame.
    /// </summary>
    public static class FastTrig
    {
        public static double Atan2(double y, double x)
        {
            return Math.Atan2(y, x);
        }

        public static double Cos(double angle)
        {
            return Math.Cos(angle);
        }

        public static double Sin(double angle)
        {
            return Math.Sin(angle);
        }
    }
}
