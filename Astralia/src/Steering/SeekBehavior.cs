/*
 * A seek steering behaviour that turns the body toward an optional target and produces thrust
 * along its new heading. The thrust scales with SeekWeight and eases off inside StoppingDistance.
 * Within ArriveTolerance it only turns, and it sets Arrived. Setting Target clears Arrived, so
 * callers poll Arrived after each Update.
 */
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Steering
{
    public class SeekBehavior : Behavior
    {
        Vector2 direction;
        Vector2? target;
        public bool Arrived;

        public SeekBehavior(RigidBody body)
            : base(body)
        {
            Arrived = false;
        }   

        Vector2 newForward;
        Vector2 weightedDirection;

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            Reaction = Vector2.Zero;   

            // With no target, Reaction stays zero, rotation is untouched and Arrived keeps its
            // value.
            if (!target.HasValue)
            {
                return;
            }

            direction.X = Target.Value.X - Body.Item.Position.X;
            direction.Y = Target.Value.Y - Body.Item.Position.Y;

            float distance = direction.Length();

            // Beyond the tolerance the body steers and thrusts; otherwise the else branch only
            // rotates it.
            if (distance > steeringParameters.ArriveTolerance )
            {
                float magSquared = (direction.X * direction.X) + (direction.Y * direction.Y);                                        
                // Normalises direction to unit length. The distance exceeds the tolerance here, so
                // the magnitude is nonzero when the tolerance is not negative.
                float inverseMagnitude = 1f / (float)System.Math.Sqrt(magSquared);                   
                direction.X *= inverseMagnitude;
                direction.Y *= inverseMagnitude;
                
                weightedDirection.X = steeringParameters.SeekWeight * direction.X;
                weightedDirection.Y = steeringParameters.SeekWeight * direction.Y;

                if (steeringParameters.StoppingDistance > 0)
                {
                    float scale;

                    // The scale is a linear ramp of distance/StoppingDistance capped at 1. With a
                    // stopping distance of 100, a distance of 40 gives 0.4 and 150 gives 1.
                    if (distance >= steeringParameters.StoppingDistance)
                    {
                        scale = 1;
                    }
                    else if (distance <= 0)
                    {
                        scale = 0;
                    }
                    else
                    {
                        const float destMin = 0;
                        const float destMax = 1f;
                        float sourceRange = steeringParameters.StoppingDistance - 0;
                        float diff = destMax - destMin;
                        float ratio = diff / sourceRange;
                        float remapped = (distance - 0) * ratio;
                        scale = remapped + destMin;
                    }

                    weightedDirection.X *= scale;
                    weightedDirection.Y *= scale;
                }

                {
                    float rotation = Body.Item.Rotation;
                    float max = elapsedTime * steeringParameters.MaxTurnRate;

                    float desired = (float)FastTrig.Atan2(direction.Y, direction.X);
                    float delta = desired - rotation;

                    // Wraps the heading error into [-π, π] so the turn takes the shorter way. From
                    // rotation 3.0 toward a desired -3.0, the delta of -6.0 becomes about +0.28.
                    while (delta < -MathHelper.Pi)
                    {
                        delta += MathHelper.TwoPi;
                    }

                    while (delta > MathHelper.Pi)
                    {
                        delta -= MathHelper.TwoPi;
                    }

                    // Caps the turn at MaxTurnRate × elapsedTime, so large errors take several
                    // frames to close.
                    delta = MathHelper.Clamp(delta, -max, max);
                    float newRotation = rotation + delta;

                    // Keeps the stored rotation within [-π, π] after adding the clamped delta.
                    while (newRotation < -MathHelper.Pi)
                    {
                        newRotation += MathHelper.TwoPi;
                    }

                    while (newRotation > MathHelper.Pi)
                    {
                        newRotation -= MathHelper.TwoPi;
                    }

                    Body.Item.Rotation = newRotation;

                    {
                        float rot = Body.Item.Rotation;
                        // Thrust follows the body's current facing rather than the target
                        // direction, so the body curves toward the target while it turns.
                        newForward.X = (float)FastTrig.Cos(rot);
                        newForward.Y = (float)FastTrig.Sin(rot);                        
                    }
                }

                // weightedDirection already holds SeekWeight, so the thrust scales with it once.
                float length = weightedDirection.Length();

                {                                        
                    // Because direction is a unit vector, the Reaction magnitude equals SeekWeight
                    // × scale: a weight of 2 at scale 0.4 gives 0.8.
                    Reaction.X = newForward.X * length;
                    Reaction.Y = newForward.Y * length;
                }
            }
            else
            {
                // Inside the tolerance, Reaction stays zero from the start of Update, and the body
                // only keeps turning toward the target.
                Arrived = true;
                float rotation = Body.Item.Rotation;
                float max = elapsedTime * steeringParameters.MaxTurnRate;

                float desired = (float)FastTrig.Atan2(direction.Y, direction.X);
                float delta = desired - rotation;

                while (delta < -MathHelper.Pi)
                {
                    delta += MathHelper.TwoPi;
                }

                while (delta > MathHelper.Pi)
                {
                    delta -= MathHelper.TwoPi;
                }

                delta = MathHelper.Clamp(delta, -max, max);
                float newRotation = rotation + delta;

                while (newRotation < -MathHelper.Pi)
                {
                    newRotation += MathHelper.TwoPi;
                }

                while (newRotation > MathHelper.Pi)
                {
                    newRotation -= MathHelper.TwoPi;
                }

                Body.Item.Rotation = newRotation;
            }
        }      

        public override void Draw(SpriteBatch spriteBatch)
        {
        }

        public Vector2? Target
        {
            get { return target; }
            set
            {
                // Any assignment clears Arrived, even the same target or null.
                Arrived = false;
                target = value;
            }
        }
    }
}
