/*
 * Script that, when run while its item still has a layer, reads the Dead flag of the hit points on
 * the CheckItem property's controller, which must implement IHpAware.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Scripting;
using Toolkit;

#endregion

namespace Astralia.Scripts
{
    public sealed class ItemDeadCheck : Script
    {
        // Item Attributes
        private Item checkItem;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            checkItem = Item.GetCustomProperty<Item>("CheckItem");
        }

        public override void Run(float elapsedTime)
        {
            if (Item.Layer == null) return;
            if (((IHpAware)checkItem.Controller).HpAttribute.Dead) { }
        }
    }
}
