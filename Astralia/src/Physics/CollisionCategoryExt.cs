using System;
using System.Text.RegularExpressions;

namespace Astralia.Physics
{
    public static class CollisionCategoryExt
    {
        /// <summary>
        /// Splits on runs of non-word characters and ORs each name together, ignoring case. "Ship,
        /// Bullet" gives Ship | Bullet, and an empty string None. An unknown name throws.
        /// </summary>
        public static CollisionCategory ToCollisionCategory(this string s)
        {
            var collision = CollisionCategory.None;
            string[] split = Regex.Split(s, @"\W+");
            for (int i = 0; i < split.Length; i++)
            {
                // A leading or trailing separator leaves an empty piece, which names nothing.
                if (split[i].Length == 0) continue;
                var collisionCategory =
                    (CollisionCategory) Enum.Parse(typeof (CollisionCategory), split[i], true);
                collision |= collisionCategory;
            }
            return collision;
        }
    }
}
