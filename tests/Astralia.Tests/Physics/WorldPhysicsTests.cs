/*
 * Checks the rigid-body simulation through PhysicsWorld, which places circles and walls on a layer
 * item (World or Bullets) with optional property name and value pairs. Start and Step then advance
 * the simulation by a given time. Each item's Controller is a RecordingBody, reached through Body.
 * A test sets Velocity on it before a step and afterwards reads Touched, the list of bodies it
 * touched. Most assertions compare exact positions, so they depend on collisions being resolved
 * the same way on every run.
 */
using System;
using System.Collections.Generic;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Toolkit;
using Xunit;

namespace Astralia.Tests.Physics
{
    public class WorldPhysicsTests
    {
        /// <summary>
        /// The duration of one frame at 60 frames per second.
        /// </summary>
        private const float Frame = 1f / 60f;

        private static RecordingBody Body(Item item)
        {
            // The cast throws InvalidCastException if the item's controller is not a
            // RecordingBody.
            return (RecordingBody) item.Controller;
        }

        [Fact]
        public void MovingBodyIntegratesAndAFetchedBodyStartsAtRest()
        {
            var world = new PhysicsWorld();
            var ship = world.AddCircle(world.World, 100, 100, 20);
            world.Start();

            Body(ship).Velocity = new Vector2(40, -20);
            // Over 0.5 s, a velocity of (40, -20) moves the ship by (20, -10), taking it from
            // (100, 100) to (120, 90).
            world.Step(0.5f);
            Assert.Equal(new Vector2(120, 90), ship.Position);

            // After OnFetch the same 0.5 s step leaves the position unchanged, so a fetched body
            // has no velocity left.
            Body(ship).OnFetch();
            world.Step(0.5f);
            Assert.Equal(new Vector2(120, 90), ship.Position);
        }

        [Fact]
        public void OverlappingCirclesAreBothTouchedAndEndJustTouching()
        {
            var world = new PhysicsWorld();
            var first = world.AddCircle(world.World, 0, 0, 40);
            var second = world.AddCircle(world.World, 30, 0, 40);
            world.Start();

            // The circles have radius 40 and centres 30 apart, so they overlap. After one frame
            // each has moved 3 units away from the other along the x axis, and each lists the
            // other exactly once as touched.
            world.Step(Frame);

            Assert.Equal(new Vector2(-3, 0), first.Position);
            Assert.Equal(new Vector2(33, 0), second.Position);
            Assert.Equal(new RigidBody[] { Body(second) }, Body(first).Touched);
            Assert.Equal(new RigidBody[] { Body(first) }, Body(second).Touched);
        }

        [Fact]
        public void BodyDrivingIntoAWallStopsAtIt()
        {
            var world = new PhysicsWorld();
            // The wall is a vertical segment at x = 100, running from y = -100 to y = 100.
            world.AddWall(new Vector2(100, -100), new Vector2(100, 100));
            var ship = world.AddCircle(world.World, 50, 0, 40);
            world.Start();

            // The velocity is set again every frame. At 300 units per second, that is 5 units a
            // frame, so an unblocked ship would pass x = 100 within about ten frames. Every frame,
            // the ship must stay at or below 87.01.
            for (int i = 0; i < 60; i++)
            {
                Body(ship).Velocity = new Vector2(300, 0);
                world.Step(Frame);
                Assert.True(ship.Position.X <= 87.01f, "X " + ship.Position.X);
            }
            // After 60 frames the ship must have reached past 82 and must not have drifted off y =
            // 0.
            Assert.True(ship.Position.X > 82, "X " + ship.Position.X);
            Assert.Equal(0, ship.Position.Y);
        }

        [Fact]
        public void CategoriesMasksAndResponseDecideWhatCollides()
        {
            var world = new PhysicsWorld();
            var ship1 = world.AddCircle(world.World, 0, 0, 40);
            var ship2 = world.AddCircle(world.World, 30, 0, 40);
            // Categories and masks are given by name. A list such as "Wall, Pickup" names several
            // categories, separated by commas.
            var structure = world.AddCircle(world.World, 0, 200, 40, "CollisionCategories", "Structure", "CollidesWith", "Wall");
            var blocked = world.AddCircle(world.World, 30, 200, 40, "CollidesWith", "Wall, Pickup");
            var pickup = world.AddCircle(world.World, 0, 400, 40, "CollisionCategories", "Pickup", "CollidesWith", "Ship");
            var ship3 = world.AddCircle(world.World, 30, 400, 40, "CollidesWith", "Wall");
            var ghost = world.AddCircle(world.World, 0, 600, 40, "CollisionResponse", false);
            var ship4 = world.AddCircle(world.World, 30, 600, 40);
            // Two crossing walls with the default masks never meet each other.
            world.AddWall(new Vector2(500, 0), new Vector2(700, 0));
            world.AddWall(new Vector2(600, -100), new Vector2(600, 100));
            world.Start();

            world.Step(Frame);

            // The two default ships push each other apart just as in the overlapping test.
            Assert.Equal(new Vector2(-3, 0), ship1.Position);
            Assert.Single(Body(ship2).Touched);

            // Structure collides only with walls, and blocked collides with walls and pickups.
            // Each mask excludes the other's category, so neither records a touch and blocked does
            // not move.
            Assert.Empty(Body(structure).Touched);
            Assert.Empty(Body(blocked).Touched);
            Assert.Equal(new Vector2(30, 200), blocked.Position);

            // The pickup's mask accepts ships but ship3's does not accept pickups. Only the pickup
            // records the touch, yet ship3 is still pushed 3 units.
            Assert.Equal(new RigidBody[] { Body(ship3) }, Body(pickup).Touched);
            Assert.Equal(new Vector2(33, 400), ship3.Position);

            // With CollisionResponse off on ghost, ship4 records the touch but neither body moves.
            Assert.Equal(new RigidBody[] { Body(ghost) }, Body(ship4).Touched);
            Assert.Equal(new Vector2(30, 600), ship4.Position);
            Assert.Equal(new Vector2(0, 600), ghost.Position);
        }

        private sealed class ShipFilter : Predicate1<RigidBody>
        {
            public override bool Invoke(RigidBody item)
            {
                // Accepts a body only if its categories include Ship.
                return (item.CollisionCategories & CollisionCategory.Ship) != 0;
            }
        }

        [Fact]
        public void NeighbourQueryReturnsActiveBodiesThatPassTheFilter()
        {
            var world = new PhysicsWorld();
            var near = world.AddCircle(world.World, 0, 0, 20);
            world.AddCircle(world.World, 50, 0, 20, "CollisionCategories", "Pickup");
            world.AddCircle(world.World, 0, 50, 20, "Active", false);
            world.AddCircle(world.World, 9000, 9000, 20);
            world.Start();
            world.Step(Frame);

            var result = new List<RigidBody>();
            ((IWorldPhysics) world.World.Controller).GetNeighbours(Vector2.Zero, 100, new ShipFilter(), result);

            // Only near is returned. The pickup fails the filter, the body at (0, 50) lies within
            // range but is inactive, and the one at (9000, 9000) lies outside the radius of 100.
            Assert.Equal(new RigidBody[] { Body(near) }, result);
        }

        [Fact]
        public void BulletMovesOnItsOwnLayerAndTouchesWithoutPushing()
        {
            var world = new PhysicsWorld();
            var ship = world.AddCircle(world.World, 0, 0, 40);
            // The bullet, radius 10 at x = -40, starts inside the ship's radius of 40.
            var bullet = world.AddCircle(world.Bullets, -40, 0, 10, "IsBullet", true);
            world.Start();

            // At 600 units per second, each frame moves the bullet 10 units, so two frames take it
            // from -40 to -20.
            for (int i = 0; i < 2; i++)
            {
                Body(bullet).Velocity = new Vector2(600, 0);
                world.Step(Frame);
            }

            Assert.Equal(-20, bullet.Position.X, 3);
            Assert.Equal(new RigidBody[] { Body(bullet) }, Body(ship).Touched);
            Assert.Equal(new RigidBody[] { Body(ship) }, Body(bullet).Touched);
            // The touch is recorded on both bodies, but the ship stays at the origin.
            Assert.Equal(Vector2.Zero, ship.Position);

            // A body with IsBullet set, placed on the World layer, makes Step throw. Assert.Throws
            // matches only the exact Exception type.
            var wrongLayer = new PhysicsWorld();
            wrongLayer.AddCircle(wrongLayer.World, 0, 0, 10, "IsBullet", true);
            wrongLayer.Start();
            Assert.Throws<Exception>(() => wrongLayer.Step(Frame));
        }
    }
}
