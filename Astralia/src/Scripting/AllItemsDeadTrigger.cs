using System.Collections.Generic;
using Astralia.Ai;
using Toolkit;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;

namespace Astralia.Scripting
{
    // NOTE: This script waits for all Items in a list to be dead and then triggers the script.
    
    /// <summary>
    /// This script waits for all items in a list to be dead and then runs and loops through all target items.
    /// </summary>
    public class AllItemsDeadTrigger : EventEngine
    {
        List<Astralia.Gleed2D.Item> triggerItems;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            // Load trigger items.
            triggerItems = new List<Item>(16);

            // TriggerItem0, TriggerItem1, ... are read until the first missing index. Each must
            // have an IHpAware controller.
            for (int i = 0; ; i++)
            {
                var customProperty = "TriggerItem" + i;
                if (!Item.CustomProperties.ContainsKey(customProperty)) break;
                Item trigItem = item.GetCustomProperty<Item>(customProperty);
                triggerItems.Add(trigItem);
            }
        }

        public override void Update(float elapsedTime)
        {
            // Start script if all trigger items are dead.
            if (!Started)
            {
                // Returns on the first living item, which also skips base.Update until everything
                // is dead. With no trigger items the loop is empty and the script starts on the
                // first Update.
                for (int i = 0; i < triggerItems.Count; i++)
                {
                    Item trigItem = triggerItems[i];
                    if (!((IHpAware)trigItem.Controller).HpAttribute.Dead) return;
                }
                Start();
            }

            base.Update(elapsedTime);
        }
    }
}
