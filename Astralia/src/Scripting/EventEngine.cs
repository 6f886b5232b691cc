/*
 * Base for scripted events carried by a hidden item: Initialize reads the repeat flag, the initial
 * delay and the numbered script items. Once a subclass calls Start, Update waits out the delay and
 * then runs each active script item's Script controller. After that pass the event resets if it
 * repeats, or otherwise removes its own item once no scripts remain.
 */
using System.Collections.Generic;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Toolkit;

namespace Astralia.Scripting
{
    public abstract class EventEngine : ItemController
    {
        private readonly
            BatchRemovalList<Item> scriptItems = new BatchRemovalList<Item>(16);

        private Timer delayTimer;

        private bool repeatEvent;
        protected bool Started;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            Item.Visible = false;
            this.repeatEvent = Item.GetCustomProperty("RepeatEvent", false);
            var delay = Item.GetCustomProperty("InitialDelay", 0f);
            this.delayTimer = new Timer(delay);

            var i = 0;
            while (true)
            {
                // Keys are read in order from Script0 and stop at the first missing number, so
                // Script0, Script1 and Script3 collect only two items.
                var key = "Script" + i;
                if (!Item.CustomProperties.ContainsKey(key))
                    break;
                var scriptItem = Item.GetCustomProperty<Item>(key);
                scriptItems.Add(scriptItem);
                i++;
            }
        }

        public override void Update(float elapsedTime)
        {
            // Die removes the item from its layer, so this check also halts the engine once it has
            // finished.
            if (Item.Layer == null)
                return;
            if (Started)
            {
                if (!delayTimer.IsReady)
                {
                    delayTimer.Update(elapsedTime);
                    return;
                }
                for (var i = 0; i < scriptItems.Count; i++)
                {
                    var scriptItem = scriptItems[i];
                    // Each script item's controller must be a Script, or the cast throws.
                    var script = (Script) scriptItem.Controller;
                    if (scriptItem.Active)
                        script.Run(elapsedTime);
                    if (!script.RepeatScript || !scriptItem.Active)
                    {
                        // Removals are queued and applied after the loop, so the list is not
                        // shortened while it is being indexed.
                        scriptItems.QueuePendingRemoval(scriptItem);
                        if (scriptItem.Layer != null)
                            scriptItem.Layer.Remove(scriptItem);
                    }
                }
                scriptItems.ApplyPendingRemovals();

                if (repeatEvent)
                    Reset();
                else if (scriptItems.Count == 0)
                    Die();
            }
        }

        protected void Start()
        {
            Started = true;
        }

        protected void Stop()
        {
            Started = false;
        }

        private void Die()
        {
            Item.Layer.Remove(Item);
        }

        private void Reset()
        {
            Started = false;
        }
    }
}
