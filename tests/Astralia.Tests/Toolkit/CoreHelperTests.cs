/*
 * Tests the toolkit's helpers without a running game: deferred removal from a list, resolution
 * from an aspect ratio, the 2D camera's transform and viewport, angle stepping and range mapping,
 * local-to-world points, and circle intersection. Each expected value follows from the inputs, as
 * the worked numbers below show.
 */
using Microsoft.Xna.Framework;
using Toolkit;
using Xunit;

namespace Astralia.Tests.Toolkit
{
    public class CoreHelperTests
    {
        [Fact]
        public void QueuedRemovalsWaitUntilApplied()
        {
            // The list is built with a capacity of 4 and holds three items. Removals are queued
            // while it is walked by index, which is why Count stays at 3.
            var list = new BatchRemovalList<string>(4) { "a", "b", "c" };
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != "b")
                {
                    list.QueuePendingRemoval(list[i]);
                }
            }
            Assert.Equal(3, list.Count);

            list.ApplyPendingRemovals();
            Assert.Equal(new[] { "b" }, list);

            // A second apply with nothing queued leaves the list as it is, so the first apply
            // emptied the queue.
            list.ApplyPendingRemovals();
            Assert.Single(list);
        }

        [Theory]
        [InlineData(16f / 9f, 720)]
        [InlineData(4f / 3f, 960)]
        public void ResolutionKeepsTheWidthAndFollowsTheAspectRatio(float aspectRatio, int expectedHeight)
        {
            int width = 0, height = 0;
            ToolkitUtils.DetectResolution(1280, aspectRatio, ref width, ref height);
            Assert.Equal(1280, width);
            Assert.Equal(expectedHeight, height);
        }

        [Fact]
        public void CameraPutsItsPositionAtTheScreenCentreAndScalesByZoom()
        {
            // The position maps to (640, 360), the centre of a 1280x720 screen. An offset of (100,
            // -40) is halved by zoom 0.5 to (50, -20). The visible world area is 2560x1440 centred
            // on (1000, 500), giving a corner of (-280, -220).
            var camera = new Camera2D(1280, 720) { Zoom = 0.5f };
            camera.Position = new Vector2(1000, 500);

            Vector2 centre = Vector2.Transform(camera.Position, camera.GetTransformationMatrix());
            Vector2 offset = Vector2.Transform(camera.Position + new Vector2(100, -40), camera.GetTransformationMatrix());

            Assert.Equal(new Vector2(640, 360), centre);
            Assert.Equal(new Vector2(690, 340), offset);
            Assert.Equal(new Rectangle(-280, -220, 2560, 1440), camera.Viewport);
        }

        [Fact]
        public void AnglesTurnTheShortWayAndRangesAreClamped()
        {
            // The short way from -π+0.1 to π-0.3 crosses ±π, a gap of 0.4. A step of 0.2 reaches
            // -π-0.1, which wraps to π-0.1. The second case is within one step, so it lands
            // exactly on 0.5.
            Assert.Equal(MathHelper.Pi - 0.1f, ToolkitMath.ChangeAngle(-MathHelper.Pi + 0.1f, MathHelper.Pi - 0.3f, 0.2f), 4);
            Assert.Equal(0.5f, ToolkitMath.ChangeAngle(0.4f, 0.5f, 1f), 4);
            // 500 lies beyond 0..200 and clamps to 1, while 50 maps to 50/200 = 0.25.
            Assert.Equal(1f, ToolkitMath.Normalize(500, 0, 200, 0, 1));
            Assert.Equal(0.25f, ToolkitMath.Normalize(50, 0, 200, 0, 1));
        }

        [Fact]
        public void LocalPointsRotateAboutTheOriginThenMove()
        {
            // Turning (1, 0) by π/2 gives (0, 1), and adding (10, 5) gives (10, 6).
            Vector2 world = new Vector2(1, 0).LocalToWorld(new Vector2(10, 5), MathHelper.PiOver2);
            Assert.Equal(10f, world.X, 4);
            Assert.Equal(6f, world.Y, 4);
            Assert.Equal(MathHelper.PiOver2, new Vector2(0, 3).GetAngle(), 4);
        }

        [Fact]
        public void CirclesThatTouchIntersect()
        {
            var a = new Vector2(0, 0);
            var b = new Vector2(15, 0);
            // The centres are 15 apart and the radii add to 15, so touching counts as
            // intersecting. With 4.9 the sum is 14.9 and they miss.
            Assert.True(CollisionMath.CircleCircleIntersect(ref a, 10, ref b, 5));
            Assert.False(CollisionMath.CircleCircleIntersect(ref a, 10, ref b, 4.9f));
        }
    }
}
