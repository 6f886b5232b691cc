/*
 * Starts its scripted event once a chosen item's HP falls to or below a threshold, both read from
 * the custom properties of the item this trigger is attached to.
 */
using Astralia.Ai;
using Astralia.Gleed2D;


namespace Astralia.Scripting
{
    public class HpCriticalTrigger : EventEngine
    {
        Item triggerItem;
        float triggerValue;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            triggerItem = item.GetCustomProperty<Item>("TriggerItem");
            triggerValue = item.GetCustomProperty<float>("TriggerValue");
        }

        public override void Update(float elapsedTime)
        {
            // The Started check keeps Start from running again on later frames; the cast throws if
            // the watched item's controller is not IHpAware.
            if (!Started && ((IHpAware)triggerItem.Controller).HpAttribute.Amount <= triggerValue)
            {
                Start();
            }
            base.Update(elapsedTime);
        }

    }
}
