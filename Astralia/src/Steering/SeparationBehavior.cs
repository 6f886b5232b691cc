using System;
using System.Collections.Generic;
using Astralia.Ai;

using Astralia.Physics;
using Toolkit;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Steering
{
    /// <summary>
    /// Steers a body away from flock members whose edges are closer than the separation distance.
    /// </summary>
    public class SeparationBehavior : Behavior
    {
        public List<RigidBody> Flock;

        #region Fields
        private Vector2 toNeighbour;
        #endregion

        public SeparationBehavior(RigidBody body)
            : base(body)
        {
        }

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            // Reset every update, so an empty flock or no close neighbour gives no push.
            Reaction = Vector2.Zero;

            if (Flock == null || Flock.Count == 0)
                return;

            for (int x = 0; x < Flock.Count; x++)
            {
                RigidBody neighbour = Flock[x];
                // The body itself may be in the flock list and is skipped.
                if (neighbour == Body)
                    continue;

                Vector2 bodyPosition = Body.Item.Position;
                Vector2 neighbourPosition = neighbour.Item.Position;

                toNeighbour.X = bodyPosition.X - neighbourPosition.X;
                toNeighbour.Y = bodyPosition.Y - neighbourPosition.Y;

                // Edge-to-edge gap: centres 10 apart with radii 3 and 4 give a distance of 3, and
                // overlap gives a negative value.
                float distance = toNeighbour.Length() - (Body.Item.Radius + neighbour.Item.Radius);
                if (distance < steeringParameters.SeparationDistance)
                {
                    float toNeighbourProduct = (toNeighbour.X * toNeighbour.X + toNeighbour.Y * toNeighbour.Y);
                    // Normalizes the offset vector; positions that coincide exactly give no
                    // direction and so no push.
                    float invertedDirectionProduct = toNeighbourProduct > 0 ? 1f / (float) Math.Sqrt(toNeighbourProduct) : 0f;
                    toNeighbour.X *= invertedDirectionProduct;
                    toNeighbour.Y *= invertedDirectionProduct;

                    // Clamp the distance into the 0..1 range of the separation distance
                    float remapped;
                    if (distance >= steeringParameters.SeparationDistance)
                        remapped = 1f;
                    else if (distance <= 0f)
                        remapped = 0f;
                    else
                        remapped = distance / steeringParameters.SeparationDistance;

                    // Closer neighbours push harder: a gap of 5 with separation distance 20 gives
                    // 1 - 0.25 = 0.75 of the weight.
                    float c = 1f - remapped;

                    // Each close neighbour adds its own push.
                    Reaction.X += toNeighbour.X * c * steeringParameters.SeparationWeight;
                    Reaction.Y += toNeighbour.Y * c * steeringParameters.SeparationWeight;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
