/*
 * Script that, on each Run while its item is on a layer, creates one item from the prototype layer
 * named by ItemPrototype at the script item's position, owned by the Faction item's controller,
 * and inserts it into the world before the player.
 */
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Scripting;

namespace Astralia.Scripts
{
    public sealed class SpawnItem : Script
    {
        private string prototypeName;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            prototypeName = Item.GetCustomProperty<string>("ItemPrototype");
        }

        public override void Run(float elapsedTime)
        {
            if (Item.Layer == null)
            {
                return;
            }

            var faction = (Faction) Item.GetCustomProperty<Item>("Faction").Controller;
            Layer layer = Item.Layer.Level.Prototypes.GetLayerByName(prototypeName);
            Item item = Layer.CreateItemFromPrototype(layer, faction, Item.Position);
            Item.Gameplay.World.InsertBefore(item, Item.Gameplay.Player);

            Item.SetCustomProperty("SpawnEffect", true);
        }
    }
}
