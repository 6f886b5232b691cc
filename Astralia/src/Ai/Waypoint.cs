/*
 * A circle body that removes itself once a lifetime taken from its item's TTL property runs out.
 * Update advances the countdown only while the timer is running, and StartTimer restarts it. When
 * the timer is ready, Die stops it, removes the item from its layer, returns the item to the item
 * pool and clears MovingItem.
 */
namespace Astralia.Ai
{
    using System.Collections.Generic;
    using Astralia.Gleed2D;
    using Astralia.Misc;
    using Astralia.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Toolkit;

    public class Waypoint : CircleBody
    {
        private Timer ttlTimer;

        public Item MovingItem;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            float ttl = Item.CustomProperties.GetCustomProperty<float>("TTL");
            ttlTimer = new Timer(ttl, false);
        }

        public override void Update(float elapsedTime)
        {
            // A stopped timer is not advanced, so Die cannot fire again until StartTimer restarts
            // the countdown.
            if (!ttlTimer.Running)
            {
                return;
            }

            ttlTimer.Update(elapsedTime);

            if (ttlTimer.IsReady)
            {
                Die();
            }
        }

        public void StartTimer()
        {
            ttlTimer.Restart();
        }

        public void Die()
        {
            // An item without a layer is neither removed again nor handed back to the pool.
            if (Item.Layer != null)
            {
                ttlTimer.Stop();

                Item.Layer.Remove(Item);
                ItemPool.ReleaseItem(Item);
                this.MovingItem = null;
            }
        }
    }
}
