using System;
using System.Text.RegularExpressions;

namespace Astralia.Physics
{
    public static class CollisionCategoryExt
    {
        /// <summary>
        /// Splits on runs of non-word characters and ORs each name together, ignoring case. "Ship,
        /// Bullet" gives Ship | Bullet. An unknown name throws.
        /// </summary>
        public static CollisionCategory ToCollisionCategory(this string s)
        {
            var collision = CollisionCategory.None;
            string[] split = Regex.Split(s, @"\W+");
            for (int i = 0; i < split.Length; i++)
            {
                var collisionCategory =
                    (CollisionCategory) Enum.Parse(typeof (CollisionCategory), split[i], true);
                collision |= collisionCategory;
            }
            return collision;
        }
    }
}
