/*
 * Finds the list entry nearest to a point by comparing squared distances, which keeps the order of
 * distances without taking a square root.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Astralia.Misc
{
    public static class Tools
    {

        /// <summary>
        /// Returns default, which is null for these reference types, on an empty list; on a tie the
        /// earlier entry stays.
        /// </summary>
        public static T GetClosestItem<T>(List<T> targets, Vector2 position) where T : Physics.RigidBody
        {
            T target = default(T);
            float distance = float.MaxValue;
            for (int t = 0; t < targets.Count; t++)
            {
                T other = targets[t];
                if (target == null)
                {
                    target = other;
                    distance = (target.Item.Position - position).LengthSquared();
                }
                else
                {
                    float tDistance = (other.Item.Position - position).LengthSquared();
                    if (tDistance < distance)
                    {
                        distance = tDistance;
                        target = other;
                    }
                }
            }
            return target;
        }
    }
}
