/*
 * Computes a per-frame steering force that drives a rigid body toward a point attached to another
 * body, and can also turn the body to face it. Update places TargetOffset in the target's rotated
 * frame and leads that point by the target's velocity over a look-ahead time. It then either emits
 * a force scaled by SeekWeight and eased down inside StoppingDistance, or, within ArriveTolerance,
 * sets Arrived and only turns. Turning is capped at MaxTurnRate per second and writes the body
 * item's Rotation directly, and setting TargetBody clears Arrived.
 */
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Toolkit;

namespace Astralia.Steering
{
    public sealed class PursuitBehavior : Behavior
    {
        /// <summary>
        /// Scratch vectors that Update overwrites before reading them, so no value carries over
        /// from one call to the next.
        /// </summary>
        private Vector2 direction;
        private Vector2 newForward;
        private Vector2 target;
        private RigidBody targetBody;
        private Vector2 toOffset;
        private Vector2 weightedDirection;

        /// <summary>
        /// Becomes true on the first Update that ends within ArriveTolerance of the led target, and
        /// stays true until TargetBody is assigned again; Update never clears it.
        /// </summary>
        public bool Arrived;
        public bool Rotate;
        /// <summary>
        /// Point in the target's local frame, rotated by the target's rotation and added to its
        /// position; zero pursues the target's own position.
        /// </summary>
        public Vector2 TargetOffset;

        /// <summary>
        /// Defaults to turning the body toward its heading each frame.
        /// </summary>
        public PursuitBehavior(RigidBody body)
            : this(body, true)
        {
        }

        /// <summary>
        /// Last distance from the body to the led target, written by each Update that has a target;
        /// MaxValue until then.
        /// </summary>
        private float distance = float.MaxValue;

        public PursuitBehavior(RigidBody body, bool rotate)
            : base(body)
        {
            Rotate = rotate;
            TargetOffset = Vector2.Zero;
        }

        public RigidBody TargetBody
        {
            get
            {
                return targetBody;
            }

            set
            {
                targetBody = value;
                // Assigning a new target, including null, restarts arrival detection.
                Arrived = false;
            }
        }

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            // Cleared first so a frame with no target, or one that has arrived, yields no force.
            Reaction = Vector2.Zero;

            if (TargetBody == null)
            {
                return;
            }

            // Determine target offset
            Matrix rot;
            Item targetItem = TargetBody.Item;
            // Only the target's rotation and position feed the matrix; no scale is applied.
            float cosine = (float)FastTrig.Cos(targetItem.Rotation);
            float sine = (float)FastTrig.Sin(targetItem.Rotation);
            rot.M11 = cosine; rot.M12 = sine; rot.M13 = 0; rot.M14 = 0;
            rot.M21 = -sine; rot.M22 = cosine; rot.M23 = 0; rot.M24 = 0;
            rot.M31 = 0; rot.M32 = 0; rot.M33 = 1; rot.M34 = 0;
            rot.M41 = 0; rot.M42 = 0; rot.M43 = 0; rot.M44 = 1;

            Matrix translation;

            translation.M11 = 1; translation.M12 = 0; translation.M13 = 0; translation.M14 = 0;
            translation.M21 = 0; translation.M22 = 1; translation.M23 = 0; translation.M24 = 0;
            translation.M31 = 0; translation.M32 = 0; translation.M33 = 1; translation.M34 = 0;
            translation.M41 = targetItem.Position.X; translation.M42 = targetItem.Position.Y; translation.M43 = 0; translation.M44 = 1;

            Matrix worldMatrix = Matrix.Identity;
            // worldMatrix is rot × translation: the offset is rotated by the target's rotation, then
            // moved to its position. For example, offset (10,0) on a target at (5,5) rotated by
            // π/2 lands at (5,15).
            worldMatrix.M11 = rot.M11 * translation.M11 + rot.M12 * translation.M21 + rot.M13 * translation.M31 + rot.M14 * translation.M41;
            worldMatrix.M12 = rot.M11 * translation.M12 + rot.M12 * translation.M22 + rot.M13 * translation.M32 + rot.M14 * translation.M42;
            worldMatrix.M13 = rot.M11 * translation.M13 + rot.M12 * translation.M23 + rot.M13 * translation.M33 + rot.M14 * translation.M43;
            worldMatrix.M14 = rot.M11 * translation.M14 + rot.M12 * translation.M24 + rot.M13 * translation.M34 + rot.M14 * translation.M44;
            worldMatrix.M21 = rot.M21 * translation.M11 + rot.M22 * translation.M21 + rot.M23 * translation.M31 + rot.M24 * translation.M41;
            worldMatrix.M22 = rot.M21 * translation.M12 + rot.M22 * translation.M22 + rot.M23 * translation.M32 + rot.M24 * translation.M42;
            worldMatrix.M23 = rot.M21 * translation.M13 + rot.M22 * translation.M23 + rot.M23 * translation.M33 + rot.M24 * translation.M43;
            worldMatrix.M24 = rot.M21 * translation.M14 + rot.M22 * translation.M24 + rot.M23 * translation.M34 + rot.M24 * translation.M44;
            worldMatrix.M31 = rot.M31 * translation.M11 + rot.M32 * translation.M21 + rot.M33 * translation.M31 + rot.M34 * translation.M41;
            worldMatrix.M32 = rot.M31 * translation.M12 + rot.M32 * translation.M22 + rot.M33 * translation.M32 + rot.M34 * translation.M42;
            worldMatrix.M33 = rot.M31 * translation.M13 + rot.M32 * translation.M23 + rot.M33 * translation.M33 + rot.M34 * translation.M43;
            worldMatrix.M34 = rot.M31 * translation.M14 + rot.M32 * translation.M24 + rot.M33 * translation.M34 + rot.M34 * translation.M44;
            worldMatrix.M41 = rot.M41 * translation.M11 + rot.M42 * translation.M21 + rot.M43 * translation.M31 + rot.M44 * translation.M41;
            worldMatrix.M42 = rot.M41 * translation.M12 + rot.M42 * translation.M22 + rot.M43 * translation.M32 + rot.M44 * translation.M42;
            worldMatrix.M43 = rot.M41 * translation.M13 + rot.M42 * translation.M23 + rot.M43 * translation.M33 + rot.M44 * translation.M43;
            worldMatrix.M44 = rot.M41 * translation.M14 + rot.M42 * translation.M24 + rot.M43 * translation.M34 + rot.M44 * translation.M44;

            Vector2 result;

            // XNA's Transform treats the offset as a point, so the translation row M41/M42 is
            // added after rotation.
            Vector2.Transform(ref TargetOffset, ref worldMatrix, out result);

            Item bodyItem = Body.Item;
            Vector2 bodyPosition = bodyItem.Position;
            // toOffset runs from the body to the offset point before any lead, and is used only to
            // derive the automatic look-ahead time.
            toOffset.X = result.X - bodyPosition.X;
            toOffset.Y = result.Y - bodyPosition.Y;

            target = result;

            // Adjust target based on relative position and speed
            Vector2 targetVelocity = TargetBody.Velocity;
            float targetSpeed = targetVelocity.Length();
            // A stationary target needs no lead; inside this branch targetSpeed is positive, which
            // also keeps the automatic look-ahead denominator above zero.
            if (targetSpeed > 0)
            {
                float lookAheadTime;
                if (steeringParameters.LookAheadTime < 0)
                {
                    float speed = Body.Velocity.Length();
                    // Time to close the gap if both bodies moved head-on at their current speeds:
                    // gap 100, body speed 30 and target speed 20 give 2, so the point is led by
                    // twice the target's velocity.
                    lookAheadTime = toOffset.Length() / (speed + targetSpeed);
                }
                else
                {
                    // Any non-negative LookAheadTime is used as given; zero disables the lead.
                    lookAheadTime = steeringParameters.LookAheadTime;
                }

                target.X += targetVelocity.X * lookAheadTime;
                target.Y += targetVelocity.Y * lookAheadTime;
            }

            // Determine movement vector
            direction.X = target.X - bodyPosition.X;
            direction.Y = target.Y - bodyPosition.Y;
            distance = direction.Length();
            // The comparison is strict, so a distance equal to ArriveTolerance counts as arrived
            // and produces no force.
            if (distance > steeringParameters.ArriveTolerance)
            {
                float length = direction.X * direction.X + direction.Y * direction.Y;
                // Normalises to a unit vector; the square root of this squared length equals
                // distance.
                float lengthInv = 1 / (float)Math.Sqrt(length);
                direction.X = direction.X * lengthInv;
                direction.Y = direction.Y * lengthInv;
                weightedDirection.X = steeringParameters.SeekWeight * direction.X;
                weightedDirection.Y = steeringParameters.SeekWeight * direction.Y;
                // A StoppingDistance of zero or less turns off easing, so the full SeekWeight
                // applies right up to arrival.
                if (steeringParameters.StoppingDistance > 0)
                {
                    float dist = distance;
                    float mult;
                    if (dist >= steeringParameters.StoppingDistance)
                    {
                        mult = 1;
                    }
                    else
                    {
                        if (dist <= 0)
                        {
                            mult = 0;
                        }
                        else
                        {
                            // The line from (0,0) to (StoppingDistance,1) reduces to dist /
                            // StoppingDistance: with StoppingDistance 100 and dist 25, mult is
                            // 0.25, so the force fades linearly as the body closes in.
                            float x1 = 0.0f;
                            float y1 = 0.0f;
                            float x2 = steeringParameters.StoppingDistance;
                            float y2 = 1.0f;
                            float vLength = x2 - x1;
                            float vHeight = y2 - y1;
                            mult = ((dist - x1) * vHeight / vLength) + y1;
                        }
                    }

                    weightedDirection.X *= mult;
                    weightedDirection.Y *= mult;
                }

                if (Rotate)
                {
                    float old = bodyItem.Rotation;
                    float maxTurn = elapsedTime * steeringParameters.MaxTurnRate;
                    // Bearing uses the same angle convention as Rotation, where 0 faces +X, as the
                    // cos/sin forward vector below shows.
                    float bearing = (float)FastTrig.Atan2(direction.Y, direction.X);
                    float change = bearing - old;
                    // Wrapping change into [-π, π] makes the body turn the short way: old -3.0 and
                    // bearing 3.0 give 6.0, which wraps to about -0.28.
                    for (; change < -MathHelper.Pi; change += MathHelper.TwoPi) ;
                    for (; change > MathHelper.Pi; change -= MathHelper.TwoPi) ;
                    // Per-frame cap: elapsedTime 0.1 and MaxTurnRate 2 allow 0.2 rad, so the
                    // example turns -0.2, giving newRot -3.2, which the next loops wrap to about
                    // 3.08.
                    change = MathHelper.Clamp(change, -maxTurn, maxTurn);
                    float newRot = old + change;
                    for (; newRot < -MathHelper.Pi; newRot += MathHelper.TwoPi) ;
                    for (; newRot > MathHelper.Pi; newRot -= MathHelper.TwoPi) ;
                    bodyItem.Rotation = newRot;
                    // Reads the stored rotation back so the force follows whatever value the item
                    // kept.
                    float rot2 = bodyItem.Rotation;
                    newForward.X = (float)Math.Cos(rot2);
                    newForward.Y = (float)Math.Sin(rot2);
                    // When rotating, the force points along the body's actual facing after the
                    // capped turn, not straight at the target. Its size is |weightedDirection|,
                    // which already holds SeekWeight, the same size as in the non-rotating branch.
                    float weightedMagnitude = weightedDirection.Length();
                    Reaction.X = newForward.X * weightedMagnitude;
                    Reaction.Y = newForward.Y * weightedMagnitude;
                }
                else
                {
                    // Without rotation the force points straight at the led target and the body's
                    // facing is left alone.
                    Reaction.X = weightedDirection.X;
                    Reaction.Y = weightedDirection.Y;
                }
            }
            else
            {
                // The arrived branch repeats the capped turn toward the target whatever Rotate is
                // set to, so the body keeps facing it, and leaves Reaction at zero.
                Arrived = true;
                float old = bodyItem.Rotation;
                float maxTurn = elapsedTime * steeringParameters.MaxTurnRate;
                float bearing = (float)FastTrig.Atan2(direction.Y, direction.X);
                float change = bearing - old;
                for (; change < -MathHelper.Pi; change += MathHelper.TwoPi) ;
                for (; change > MathHelper.Pi; change -= MathHelper.TwoPi) ;
                change = MathHelper.Clamp(change, -maxTurn, maxTurn);
                float newRot = old + change;
                for (; newRot < -MathHelper.Pi; newRot += MathHelper.TwoPi) ;
                for (; newRot > MathHelper.Pi; newRot -= MathHelper.TwoPi) ;
                bodyItem.Rotation = newRot;
            }
        }

        /// <summary>
        /// Draws nothing; the behaviour has no visual output.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
