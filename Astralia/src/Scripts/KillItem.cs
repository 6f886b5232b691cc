/*
 * Script that, when run, kills the item named by the "Item" custom property by setting its HP
 * amount to 0.
 */
using Astralia.Ai;
using Astralia.Particles;
using Astralia.Physics;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;

namespace Astralia.Scripts
{
    /// <summary>
    /// Kills specified item.
    /// </summary>
    public sealed class KillItem : Scripting.Script
    {
        Item killItem;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            killItem = Item.GetCustomProperty<Item>("Item");
        }

        /// <summary>
        /// The target's Controller must implement IHpAware, or the cast throws.
        /// </summary>
        public override void Run(float elapsedTime)
        {
            ((IHpAware)killItem.Controller).HpAttribute.Amount = 0;
        }
    }
}
