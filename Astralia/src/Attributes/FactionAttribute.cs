/*
 * Ties a level item to a faction and a difficulty factor, both read from the item's "Faction"
 * custom property when set, and can copy the faction item's color onto the item whenever the
 * faction is assigned.
 */
using Astralia.Ai;
using Astralia.Gleed2D;

namespace Astralia.Attributes {
    public sealed class FactionAttribute {
        private readonly Item item;
        private readonly bool recolor;
        private Faction faction;

        public Faction Faction {
            get { return faction; }
            set {
                faction = value;
                // A null faction leaves the item's color unchanged.
                if (faction != null && recolor) {
                    item.Color = faction.Item.Color;
                }
            }
        }

        public float DifficultyFactor = 1;

        public FactionAttribute(Item item, bool recolor) {
            this.item = item;
            this.recolor = recolor;

            Item defaultFaction = item.GetCustomProperty<Item>("Faction");
            if (defaultFaction != null) {
                // Assigns through the property, so recoloring applies here too.
                Faction = (Faction)defaultFaction.Controller;
                DifficultyFactor = defaultFaction.GetCustomProperty<float>("DifficultyFactor");
            }
        }

        /// <summary>
        /// Defaults to keeping the item's own color.
        /// </summary>
        public FactionAttribute(Item item) : this(item, false) {
        }
    }
}
