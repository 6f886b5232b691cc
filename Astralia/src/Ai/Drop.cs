/*
 * Implements a pooled pickup that expires after its TTL and, once per think slice, checks whether
 * the player is inside its field-of-view radius. Once it has a target it keeps pursuing, setting
 * its velocity from the pursuit reaction each frame. On arrival it adds its resource amount to the
 * player's materia, plays a pickup cue and returns itself to the pool. OnFetch clears the target
 * and restarts both timers so a reused drop starts fresh.
 */
using System.Collections.Generic;
using Astralia.Misc;
using Astralia.Physics;
using Astralia.Steering;
using Microsoft.Xna.Framework;
using Toolkit;

namespace Astralia.Ai
{
    public sealed class Drop : CircleBody
    {
        private readonly List<RigidBody> tempListAllNeighbours = new List<RigidBody>(256);
        private float fovRange;
        /// <summary>
        /// Comparing squared lengths avoids a square root. For example, FovRange 100 gives 10000,
        /// and a player offset by (60, 80) has squared distance 3600 + 6400 = 10000, which is not
        /// less, so it is not acquired.
        /// </summary>
        private float fovRangeSquared;
        private PursuitBehavior pursuitBehavior;
        private float resourceAmount;

        private string resourceType;
        private SteeringParameters steeringParameters;
        /// <summary>
        /// Throttles the player-range search to once per think slice instead of every frame.
        /// </summary>
        private Timer thinkTimer;
        private Timer ttlTimer;

        private Vector2 tempToPlayer = Vector2.Zero;
        private Vector2 _toPlayer = Vector2.Zero;

        protected override void Initialize(Gleed2D.Item item)
        {
            base.Initialize(item);

            resourceType = Item.CustomProperties.GetCustomProperty<string>("ResourceType");
            resourceAmount = Item.CustomProperties.GetCustomProperty<float>("ResourceAmount");
            fovRange = Item.CustomProperties.GetCustomProperty<float>("FovRange");
            fovRangeSquared = fovRange * fovRange;
            pursuitBehavior = new PursuitBehavior(this);
            steeringParameters = new SteeringParameters(Item);

            float ttl = Item.CustomProperties.GetCustomProperty<float>("TTL");
            ttlTimer = new Timer(ttl);

            float thinkingTimeSlice = Item.GetCustomProperty<float>("ThinkingTimeSlice");
            thinkTimer = new Timer(thinkingTimeSlice);
        }

        public override void Update(float elapsedTime)
        {
            // The TTL check comes first, so an expired drop dies even while it is mid-pursuit.
            ttlTimer.Update(elapsedTime);
            if (ttlTimer.IsReady)
            {
                Die();
                return;
            }

            var player = (Player)Item.Gameplay.Player.Controller;

            if (thinkTimer.IsReady)
            {
                thinkTimer.Restart();

                // A target, once set, is not re-checked against the range, so the drop keeps
                // chasing a player who moves out of range.
                if (pursuitBehavior.TargetBody == null)
                {
                    pursuitBehavior.TargetBody = null;

                    tempToPlayer.X = player.Item.Position.X - Item.Position.X;
                    tempToPlayer.Y = player.Item.Position.Y - Item.Position.Y;
                    float toPlayerDistanceSquared = tempToPlayer.LengthSquared();

                    if (toPlayerDistanceSquared < fovRangeSquared)
                    {
                        pursuitBehavior.TargetBody = player;
                    }
                }
            }

            thinkTimer.Update(elapsedTime);

            // Without a target the velocity is left untouched here.
            if (pursuitBehavior.TargetBody == null)
                return;

            pursuitBehavior.Update(elapsedTime, steeringParameters);

            if (pursuitBehavior.Arrived)
            {
                player.MateriaAttribute.Amount += resourceAmount;
                Item.Gameplay.AudioManager.PlayCue("Orb_Pickup");
                Die();
                return;
            }


            // The reaction is scaled per component by MaxSpeed. For example, a reaction of (0.6,
            // 0.8) with MaxSpeed 200 gives a velocity of (120, 160).
            Velocity.X = pursuitBehavior.Reaction.X * steeringParameters.MaxSpeed;
            Velocity.Y = pursuitBehavior.Reaction.Y * steeringParameters.MaxSpeed;
        }

        /// <summary>
        /// Called when the item is taken from the pool. Clearing the target stops a reused drop
        /// from chasing the previous player position.
        /// </summary>
        public override void OnFetch()
        {
            base.OnFetch();

            pursuitBehavior.TargetBody = null;
            ttlTimer.Restart();
            thinkTimer.Restart();
        }

        private void Die()
        {
            // An item with no layer is not placed, so it is neither removed nor released to the
            // pool again.
            if (Item.Layer == null)
                return;

            Item.Layer.Remove(Item);
            ItemPool.ReleaseItem(Item);
        
        }
    }
}
