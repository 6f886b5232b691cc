/*
 * Reads four armor protection values from an item's custom properties into a dictionary keyed by
 * the property name. HomingProjectile looks up its ArmorHitType in this dictionary to scale
 * damage.
 */
using System.Collections.Generic;
using Astralia.Gleed2D;

namespace Astralia.Attributes
{
    public sealed class ArmorAttribute
    {
        private static string[] armorTypes = new[]
                                                 {
                                                     "ArmorBulletProtection", "ArmorRocketProtection", "ArmorRayProtection",
                                                     "ArmorMineProtection"
                                                 };

        /// <summary>
        /// The keys are exactly the four names in armorTypes. A value of 0 leaves damage unchanged,
        /// and 0.2 cuts it by a fifth.
        /// </summary>
        public Dictionary<string, float> Armor;

        public ArmorAttribute(Item item)
        {
            Armor = new Dictionary<string, float>(4);
            foreach (var type in armorTypes)
            {
                var value = item.GetCustomProperty<float>(type);
                Armor.Add(type, value);
            }
        }
    }
}
