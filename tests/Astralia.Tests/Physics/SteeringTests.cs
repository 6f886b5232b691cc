using System.Collections.Generic;
using Astralia.Physics;
using Astralia.Steering;
using Microsoft.Xna.Framework;
using Xunit;

namespace Astralia.Tests.Physics
{
    /// <summary>
    /// The steering that fighters and mines fly by, on bodies in a world as the game builds them.
    /// </summary>
    public class SteeringTests
    {
        [Fact]
        public void SeparationAddsThePushOfEveryCloseNeighbourAndPursuitWeighsOnce()
        {
            var world = new PhysicsWorld();
            var self = world.AddCircle(world.World, 0, 0, 10);
            var parameters = new SteeringParameters { SeparationDistance = 50, SeparationWeight = 1, SeekWeight = 2, ArriveTolerance = 1 };
            var right = world.AddCircle(world.World, 30, 0, 10);
            var below = world.AddCircle(world.World, 0, 30, 10);
            var onTop = world.AddCircle(world.World, 0, 0, 10);
            world.Start();
            var body = (RigidBody) self.Controller;

            // Pushed away from both neighbours, to the left and up; one on the same spot adds nothing.
            var separation = new SeparationBehavior(body)
            {
                Flock = new List<RigidBody> { (RigidBody) right.Controller, (RigidBody) below.Controller }
            };
            separation.Update(0.1f, parameters);
            Vector2 push = separation.Reaction;
            Assert.True(push.X < 0 && push.Y < 0);
            separation.Flock.Add((RigidBody) onTop.Controller);
            separation.Update(0.1f, parameters);
            Assert.Equal(push, separation.Reaction);

            // Far from its target, pursuit pulls with SeekWeight, turning or not.
            foreach (bool rotate in new[] { false, true })
            {
                var pursuit = new PursuitBehavior(body, rotate) { TargetBody = (RigidBody) right.Controller };
                pursuit.Update(0.1f, parameters);
                Assert.Equal(2, pursuit.Reaction.Length(), 3);
            }
        }
    }
}
