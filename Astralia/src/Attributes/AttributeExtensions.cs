/*
 * Shortcuts that read HP, faction and formation data from an item controller by casting it to the
 * matching Aware interface.
 */
namespace Astralia.Attributes
{
    using System.Collections.Generic;

    using Astralia.Ai;
    using Astralia.Controllers;
    using Astralia.Formations;

    public static class AttributeExtensions
    {
        /// <summary>
        /// Each cast is unchecked, so a controller lacking the interface throws
        /// InvalidCastException instead of returning a default.
        /// </summary>
        public static bool Dead(this IItemController c)
        {
            return ((IHpAware)c).HpAttribute.Dead;
        }

        public static Faction Faction(this IItemController c)
        {
            return ((IFactionAware)c).FactionAttribute.Faction;
        }

        public static float Hp(this IItemController c)
        {
            return ((IHpAware)c).HpAttribute.Amount;
        }

        public static float FullHp(this IItemController c)
        {
            return ((IHpAware)c).HpAttribute.FullAmount;
        }

        public static Formation Formation(this IItemController c)
        {
            return ((IFormationMemberAware)c).FormationMemberAttribute.Formation;
        }

        /// <summary>
        /// Returns the attribute's member collection itself; Factory.RecallFighter enumerates it
        /// and casts every member to AiFighter.
        /// </summary>
        public static IEnumerable<IFormationMemberAware> FormationMembers(this IItemController c)
        {
            return ((IFormationMemberAware)c).FormationMemberAttribute.Members;
        }
    }
}
