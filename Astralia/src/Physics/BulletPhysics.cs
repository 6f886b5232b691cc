using System.Collections.Generic;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Toolkit;
using Microsoft.Xna.Framework;


namespace Astralia.Physics
{
    /// <summary>
    /// In contrast to a normal PhysicsSystem, the BulletPhysicsSystem skips any Layer and Item processing (the layer updates
    /// the items once), and only moves each bullet and checks if it touches anything.
    /// <para>This is to minimize update processing from all the bullets that are firing, since they use pools and the pools
    /// are fetch/release based on usage.</para>
    /// </summary>
    public sealed class BulletPhysics: LayerController
    {
        public override void Update(float elapsedTime)
        {
            //for extra memory access speed
            WorldPhysics worldPhysics = (WorldPhysics)Layer.Level.Gameplay.World.Controller;

            for (var i = 0; i < Layer.Items.Count; i++)
            {
                // Every item on this layer must have a CircleBody controller, or the cast throws.
                CircleBody body = (CircleBody)Layer.Items[i].Controller;
                Item item = body.Item;

                //movement has to come before detection, since the bodies are updated in-frame
                item.Position.X += body.Velocity.X*elapsedTime;
                item.Position.Y += body.Velocity.Y*elapsedTime;

                // The keys are taken after moving, so the hit test uses this frame's position.
                List<long> spatialHashKeys = worldPhysics.GetSpatialHashKeys(body);

                int spatialHashCount = spatialHashKeys.Count;
                for (int j = 0; j < spatialHashCount; j++)
                {
                    long key = spatialHashKeys[j];
                    List<RigidBody> neighbours;

                    if (worldPhysics.SpatialHash.TryGetValue(key, out neighbours))
                    {
                        // A neighbour that shares more than one cell with the bullet is tested
                        // once per cell, so Touch may run more than once per frame for that pair.
                        for (int q = 0; q < neighbours.Count; q++)
                        {
                            RigidBody other = neighbours[q];

                            float bodyRadius = item.Radius;
                            Vector2 otherPos = other.Item.Position;
                            float otherRadius = other.Item.Radius;

                            float dx = item.Position.X - otherPos.X;
                            float dy = item.Position.Y - otherPos.Y;
                            float rsq = dx*dx + dy*dy;
                            // Squared distances avoid a square root. With radii 3 and 5, the
                            // bodies touch when rsq is at most 64.
                            bool touching = rsq <= (bodyRadius + otherRadius)*(bodyRadius + otherRadius);
                            if (touching)
                            {
                                // Both bodies are notified, so either side can react to the hit.
                                other.Touch(body);
                                body.Touch(other);
                            }
                        }
                    }
                }
            }
        }
    }
}
