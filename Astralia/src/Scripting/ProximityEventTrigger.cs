/*
 * Starts and stops the underlying event engine depending on how far the trigger item is from this
 * item, using this item's circle radius as the threshold. A positive mode runs while the trigger
 * item is inside the circle; any other mode runs while it is outside. Initialize needs this item
 * to be a CircleItem with a TriggerItem property.
 */
using Astralia.Fsm;
using Astralia.Gleed2D;
using Astralia.Steering;


namespace Astralia.Scripting
{

    public class ProximityEventTrigger : EventEngine
    {
        private int mode;
        private float triggerDistanceSquared;
        private Item triggerItem;


        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            triggerItem = item.GetCustomProperty<Item>("TriggerItem");
            mode = item.GetCustomProperty<int>("TriggerMode", 1);
            // The radius is squared once so that each frame compares squared distances.
            triggerDistanceSquared = ((CircleItem) Item).Radius*((CircleItem) Item).Radius;
        }


        public override void Update(float elapsedTime)
        {
            float distanceSquared = (triggerItem.Position - Item.Position).LengthSquared();
            if (mode > 0)
            {
                // In this mode a trigger item exactly on the circle counts as inside: with a
                // radius of 100, a squared distance of 10000 starts the engine.
                if (Started == false && distanceSquared <= triggerDistanceSquared)
                    Start();
                if (Started && distanceSquared > triggerDistanceSquared)
                    Stop();
            }
            else
            {
                // In this mode a trigger item exactly on the circle counts as outside and starts
                // the engine.
                if (Started == false && distanceSquared >= triggerDistanceSquared)
                    Start();
                if (Started && distanceSquared < triggerDistanceSquared)
                    Stop();
            }

            // The base update runs after the start or stop decision for this frame.
            base.Update(elapsedTime);
        }


    }
}
