using Microsoft.Xna.Framework;

namespace Toolkit
{
    public static class CollisionMath
    {
        /// <summary>
        /// The outcome of a circle against a line segment: the closest point on the segment, the
        /// normal from that point to the circle's centre and the penetration depth.
        /// </summary>
        public struct CircleLineCollisionResult
        {
            public bool Collision;
            public Vector2 Point;
            public Vector2 Normal;
            public float Distance;
        }

        /// <summary>
        /// True when the circles overlap or touch.
        /// </summary>
        public static bool CircleCircleIntersect(ref Vector2 center1, float radius1, ref Vector2 center2, float radius2)
        {
            float radiusSum = radius1 + radius2;
            float distanceSquared;
            Vector2.DistanceSquared(ref center1, ref center2, out distanceSquared);
            return distanceSquared <= radiusSum * radiusSum;
        }
    }
}
