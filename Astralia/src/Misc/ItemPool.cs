/*
 * Keeps one pool of reusable items for each prototype layer. FetchItem pops a released item or
 * creates a new one, up to cacheSize items created. It then sets the requested faction, restores a
 * texture item's scale to one and calls the controller's OnFetch. ReleaseItem finds the pool from
 * the item's "Prototype" property, calls OnRelease, clears the faction and pushes the item back if
 * there is room.
 */
using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;

namespace Astralia.Misc
{
    public class ItemPool : Stack<Item>
    {
        /// <summary>
        /// Shared by the whole game and keyed by prototype layer.
        /// </summary>
        public static readonly Dictionary<Layer, ItemPool> CacheByPrototype = new Dictionary<Layer,ItemPool>();

        private readonly Layer prototype;
        /// <summary>
        /// Counts the items this pool has created; releases do not change it, so cacheSize caps the
        /// total number ever created.
        /// </summary>
        private int currentCacheSize;


        public int cacheSize = 32;

        private ItemPool(Layer prototype)
        {
            this.prototype = prototype;
        }

        private Item Fetch(Faction faction)
        {
            Item item;
            if (Count > 0)
            {
                item = Pop();
                if (item.Controller != null)
                {
                    var factionAware = item.Controller as IFactionAware;
                    if (factionAware != null) 
                        factionAware.FactionAttribute.Faction = faction;
                }
            }
            else
            {
                // Returns null once the stack is empty and the creation cap has been reached, so
                // callers have to handle a null item.
                item = CreateItem(faction);
            }
            // Only texture items have their scale reset to one.
            if (item != null)
            {
                var texItem = item as TextureItem;
                if (texItem != null) texItem.Scale = Vector2.One;
            }

            if (item != null && item.Controller != null)
                item.Controller.OnFetch();

            return item;
        }

        private Item CreateItem(Faction faction)
        {
            if (currentCacheSize >= cacheSize) return null;
            ++currentCacheSize;
            return Layer.CreateItemFromPrototype(prototype, faction, Vector2.Zero);
        }

        private void Preallocate(int count)
        {
            // Replaces the cap with count and creates only the items still missing under it.
            cacheSize = count;
            for (var i = currentCacheSize; i < count; i++)
                Push(CreateItem(null));
        }

        private void Release(Item item)
        {
            if (item.Controller != null)
            {
                item.Controller.OnRelease();
                var factionAware = item.Controller as IFactionAware;
                if (factionAware != null) 
                    factionAware.FactionAttribute.Faction = null;
            }
          
            // Items released beyond the cap are not kept in the pool.
            if (Count < cacheSize)
                Push(item);
        }

        public static Item FetchItem(Layer prototype, Faction faction)
        {
            var pool = GetPool(prototype);
            return pool.Fetch(faction);
        }

        private static ItemPool GetPool(Layer prototype)
        {
            ItemPool pool;
            if (!CacheByPrototype.TryGetValue(prototype, out pool))
            {
                pool = new ItemPool(prototype);
                CacheByPrototype.Add(prototype, pool);
            }
            return pool;
            
        }

        public static void ReleaseItem(Item item)
        {
            var layer = item.CustomProperties.GetCustomProperty<Layer>("Prototype");
            // Items that have no Prototype property, or whose prototype has no pool, are ignored.
            if (layer != null && CacheByPrototype.ContainsKey(layer))
            {
                var pool = CacheByPrototype[layer];
                pool.Release(item);
            }
        }

        public static void Preallocate(Layer prototype, int count)
        {
            var pool = GetPool(prototype);
            pool.Preallocate(count);
        }
    }
}
