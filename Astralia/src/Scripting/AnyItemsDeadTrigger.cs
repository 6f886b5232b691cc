/*
 * Collects the items named by the custom properties TriggerItem0, TriggerItem1 and so on, stopping
 * at the first missing index. Update starts the event once any collected item has no layer.
 */
#region Using Statements
using System.Collections.Generic;
using Astralia.Gleed2D;

#endregion

namespace Astralia.Scripting
{
    public class AnyItemsDeadTrigger : EventEngine
    {
        private List<Item> triggerItems;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            triggerItems = new List<Item>(16);
            for (var i = 0;; ++i)
            {
                var key = "TriggerItem" + i;
                if (Item.CustomProperties.ContainsKey(key) == false)
                {
                    break;
                }
                var itemInst = item.GetCustomProperty<Item>(key);
                triggerItems.Add(itemInst);
            }
        }

        public override void Update(float elapsedTime)
        {
            if (Started == false)
            {
                for (var i = 0; i < triggerItems.Count; i++)
                {
                    // An item that has been removed from its layer has a null Layer and counts as
                    // dead. The scan runs only while the event has not started.
                    if (triggerItems[i].Layer == null)
                    {
                        Start();
                    }
                }
            }

            base.Update(elapsedTime);
        }
    }
}
