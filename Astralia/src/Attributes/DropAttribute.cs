/*
 * Lists the items an item drops, read from its numbered "Drop" properties, and spawns them from
 * the pool around the item's position when CreateDropItems is called.
 */
using System.Collections.Generic;
using Astralia.Gleed2D;
using Astralia.Misc;
using Toolkit;

namespace Astralia.Attributes
{
    public sealed class DropAttribute
    {
        private readonly Item item;
        private readonly List<Layer> dropPrototypes = new List<Layer>(32);

        public DropAttribute(Item item)
        {
            this.item = item;

            // The scan stops at the first missing index: with Drop0 and Drop1 set and Drop2
            // missing, two prototypes are stored and any Drop3 is ignored.
            for (int i = 0; ; i++)
            {
                var property = "Drop" + i;
                var drop = item.GetCustomProperty<string>(property);
                if (drop == null)
                {
                    return;
                }

                // Names are resolved against the level's prototype layers, once, at construction.
                dropPrototypes.Add(item.Layer.Level.Prototypes.GetLayerByName(drop));
            }
        }

        public void CreateDropItems()
        {
            for (int i = 0; i < dropPrototypes.Count; i++)
            {
                var proto = dropPrototypes[i];
                // Drops are fetched with no faction; if the pool returns null, that drop is
                // skipped.
                var itm = ItemPool.FetchItem(proto, null);
                if (itm != null)
                {
                    // Drops land in a square of side 2×Radius centred on the item's position.
                    itm.Position.X = item.Position.X + RandomMath.RandomBetween(-item.Radius, item.Radius);
                    itm.Position.Y = item.Position.Y + RandomMath.RandomBetween(-item.Radius, item.Radius);

                    // Spawned drops are added to the gameplay's Bullets list.
                    item.Gameplay.Bullets.Add(itm);
                }
            }
        }
    }
}
