using System;
using Microsoft.Xna.Framework;

namespace Toolkit
{
    public static class Vector2Ext
    {
        /// <summary>
        /// The heading of the vector; 0 points along +X.
        /// </summary>
        public static float GetAngle(this Vector2 vector)
        {
            return (float) Math.Atan2(vector.Y, vector.X);
        }

        /// <summary>
        /// The vector turned a quarter to the left (counter-clockwise with +Y up).
        /// </summary>
        public static Vector2 Perpendicular(this Vector2 vector)
        {
            return new Vector2(-vector.Y, vector.X);
        }

        public static Vector2 CreateVector2(this float angle, float length)
        {
            return new Vector2((float) Math.Cos(angle) * length, (float) Math.Sin(angle) * length);
        }

        /// <summary>
        /// Rotates a point given relative to origin by angle, then moves it to origin.
        /// </summary>
        public static Vector2 LocalToWorld(this Vector2 local, Vector2 origin, float angle)
        {
            float cos = (float) Math.Cos(angle);
            float sin = (float) Math.Sin(angle);
            return new Vector2(origin.X + local.X * cos - local.Y * sin,
                               origin.Y + local.X * sin + local.Y * cos);
        }
    }
}
