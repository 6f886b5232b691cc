/*
 * Event engine that starts once the item named by its TriggerItem property has a null Layer, then
 * updates through the base engine every frame.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Astralia.Ai;
using Astralia.Gleed2D;
using Toolkit;

#endregion

namespace Astralia.Scripting
{
    public class ItemDeadTrigger : EventEngine
    {
        // Item Attributes
        private Item triggerItem;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            triggerItem = item.GetCustomProperty<Item>("TriggerItem");
        }

        public override void Update(float elapsedTime)
        {
            // The Started check keeps Start from being called again.
            if (!Started && triggerItem.Layer == null)
            {
                Start();
            }

            base.Update(elapsedTime);
        }
    }
}
