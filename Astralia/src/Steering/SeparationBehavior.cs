/*
 * Produces a steering reaction that pushes a body away from every other flock member whose
 * edge-to-edge gap is under SeparationDistance. Each push is scaled by how close that neighbour is
 * and by SeparationWeight. Reaction is reset at the start of every update, so it holds only the
 * result of the current frame.
 */
using System;
using System.Collections.Generic;
using Astralia.Ai;

using Astralia.Physics;
using Toolkit;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Steering
{
    public class SeparationBehavior : Behavior
    {
        public List<RigidBody> Flock;

        #region Fields
        /// <summary>
        /// A reused scratch vector for the offset from the current neighbour.
        /// </summary>
        private Vector2 awayFromNeighbour;
        #endregion

        public SeparationBehavior(RigidBody body)
            : base(body)
        {
        }

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            Reaction = Vector2.Zero;

            // A null or empty flock leaves the reaction at zero.
            if (Flock == null || Flock.Count == 0)
                return;

            for (int x = 0; x < Flock.Count; x++)
            {
                RigidBody neighbour = Flock[x];
                // Compared by reference, so the body never pushes itself away.
                if (neighbour == Body)
                    continue;

                Vector2 bodyPosition = Body.Item.Position;
                Vector2 neighbourPosition = neighbour.Item.Position;

                awayFromNeighbour.X = bodyPosition.X - neighbourPosition.X;
                awayFromNeighbour.Y = bodyPosition.Y - neighbourPosition.Y;

                // This is the gap between the two circles rather than between their centres: 30
                // units between centres with radii 10 and 15 gives 5, and overlapping bodies give
                // a negative value.
                float distance = awayFromNeighbour.Length() - (Body.Item.Radius + neighbour.Item.Radius);
                if (distance < steeringParameters.SeparationDistance)
                {
                    float lengthSquared = (awayFromNeighbour.X * awayFromNeighbour.X + awayFromNeighbour.Y * awayFromNeighbour.Y);
                    // Normalizes the offset vector; positions that coincide exactly give no
                    // direction and so no push.
                    float inverseLength = lengthSquared > 0 ? 1f / (float) Math.Sqrt(lengthSquared) : 0f;
                    awayFromNeighbour.X *= inverseLength;
                    awayFromNeighbour.Y *= inverseLength;

                    // Clamp the distance into the 0..1 range of the separation distance
                    float remapped;
                    if (distance >= steeringParameters.SeparationDistance)
                        remapped = 1f;
                    else if (distance <= 0f)
                        remapped = 0f;
                    else
                        remapped = distance / steeringParameters.SeparationDistance;

                    // With SeparationDistance 10, a gap of 4 gives remapped 0.4 and closeness 0.6;
                    // a gap of -2 clamps to 0, which gives full closeness 1.
                    float closeness = 1f - remapped;

                    // Each close neighbour adds its own push.
                    Reaction.X += awayFromNeighbour.X * closeness * steeringParameters.SeparationWeight;
                    // The pushes are summed and not normalized, so several close neighbours can
                    // produce a reaction longer than SeparationWeight.
                    Reaction.Y += awayFromNeighbour.Y * closeness * steeringParameters.SeparationWeight;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
