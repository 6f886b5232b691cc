/*
 * Narrow-phase collision tests that append Contact records (two bodies, a normal and a penetration
 * depth) to a caller-supplied list and never clear it. Two circles are tested by centre distance
 * against the sum of radii; a circle against a path clamps the centre's projection onto each
 * segment, plus the last-to-first edge for polygons, and reports every segment it reaches, so one
 * circle can yield several contacts.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Astralia.Gleed2D;
using Toolkit;

#endregion

namespace Astralia.Physics
{
    static class ContactMath
    {
        public static void CircleCircleContact(CircleBody c1, CircleBody c2, List<Contact> result)
        {
            var radSum = c1.Item.Radius + c2.Item.Radius;
            var toCenter = c1.Item.Position - c2.Item.Position;

            var distance = toCenter.Length();
            // Negative while overlapping: radii 10 and 5 with centres 12 apart give -3, so depth
            // 3; exactly touching counts too.
            var collideAmount = distance - radSum;

            if (collideAmount <= 0)
            {
                // Circles on one centre (a drone made where its ship is) part along x.
                toCenter = distance > 0 ? toCenter / distance : Vector2.UnitX;
                // The normal points from c2 toward c1.
                result.Add(new Contact(c1, c2, toCenter, Math.Abs(collideAmount)));
            }
        }

        public static void CirclePathContact(CircleBody circle, WallBody wall, List<Contact> result)
        {
            var path = (PathItem)wall.Item;
            // Reused across segments; each branch sets Collision before it is read, so stale Point
            // or Normal values are never reported.
            CollisionMath.CircleLineCollisionResult collision = default(CollisionMath.CircleLineCollisionResult);
            // Covers segments i to i+1; a path with fewer than two points gives none here.
            for (int i = 0; i < path.WorldPoints.Length - 1; ++i)
            {
                var p0 = path.WorldPoints[i];
                var p1 = path.WorldPoints[i + 1];
                var radius = circle.Item.Radius;

                // Calculate Distance from Circle Center to line in a clean and robust way...
                var p = Vector2.Zero;
                var s = Vector2.Zero;
                p.X = circle.Item.Position.X - p0.X;
                p.Y = circle.Item.Position.Y - p0.Y;
                s.X = p1.X - p0.X;
                s.Y = p1.Y - p0.Y;
                var l2 = s.LengthSquared();
                // A zero-length segment from repeated points is skipped, avoiding a division by
                // zero.
                if (l2 <= 0.0f)
                {
                    collision.Collision = false;
                }
                else
                {
                    float dot;
                    Vector2.Dot(ref p, ref s, out dot);
                    // Projection fraction, clamped to the segment: from (0,0) to (10,0) with
                    // centre (4,3), dot 40 over l2 100 gives t 0.4 and closest point (4,0).
                    var t = dot / l2;

                    if (t < 0.0f) t = 0.0f;
                    else if (t > 1.0f) t = 1.0f;

                    collision.Point.X = p0.X + t * s.X;
                    collision.Point.Y = p0.Y + t * s.Y;

                    // The normal points from the wall toward the circle centre; in the example it
                    // is (0,3).
                    collision.Normal.X = circle.Item.Position.X - collision.Point.X;
                    collision.Normal.Y = circle.Item.Position.Y - collision.Point.Y;

                    var distSquared = collision.Normal.LengthSquared();
                    var radSquared = radius * radius;

                    // Strict comparison, so a circle exactly touching counts: radius 5 gives 25,
                    // and the example's 9 collides.
                    if (distSquared > radSquared)
                    {
                        collision.Collision = false;
                    }
                    else
                    {
                        // We Know There's A Collision
                        // Now Calculate the Distance
                        collision.Normal.Normalize();

                        var v = Vector2.Zero;
                        v.X = circle.Item.Position.X - collision.Point.X;
                        v.Y = circle.Item.Position.Y - collision.Point.Y;
                        // v equals the normal before Normalize; depth is radius minus distance, 5
                        // - 3 = 2 in the example, with normal (0,1).
                        collision.Distance = radius - v.Length();
                        collision.Collision = true;
                    }
                }

                if (collision.Collision)
                {
                    result.Add(new Contact(circle, wall, collision.Normal, collision.Distance));
                }
            }

            // Polygons also test the closing edge between the last and first points with the same
            // math.
            if (path.IsPolygon)
            {
                // First and Last throw InvalidOperationException on an empty point array.
                var p0 = path.WorldPoints.First();
                var p1 = path.WorldPoints.Last();
                var radius = circle.Item.Radius;

                // Calculate Distance from Circle Center to line in a clean and robust way...
                var p = Vector2.Zero;
                var s = Vector2.Zero;
                p.X = circle.Item.Position.X - p0.X;
                p.Y = circle.Item.Position.Y - p0.Y;
                s.X = p1.X - p0.X;
                s.Y = p1.Y - p0.Y;
                var l2 = s.LengthSquared();
                if (l2 <= 0.0f)
                {
                    collision.Collision = false;
                }
                else
                {
                    float dot;
                    Vector2.Dot(ref p, ref s, out dot);
                    var t = dot / l2;

                    if (t < 0.0f) t = 0.0f;
                    else if (t > 1.0f) t = 1.0f;

                    collision.Point.X = p0.X + t * s.X;
                    collision.Point.Y = p0.Y + t * s.Y;

                    collision.Normal.X = circle.Item.Position.X - collision.Point.X;
                    collision.Normal.Y = circle.Item.Position.Y - collision.Point.Y;

                    var distSquared = collision.Normal.LengthSquared();
                    var radSquared = radius * radius;

                    if (distSquared > radSquared)
                    {
                        collision.Collision = false;
                    }
                    else
                    {
                        // We Know There's A Collision
                        // Now Calculate the Distance
                        collision.Normal.Normalize();

                        var v = Vector2.Zero;
                        v.X = circle.Item.Position.X - collision.Point.X;
                        v.Y = circle.Item.Position.Y - collision.Point.Y;
                        collision.Distance = radius - v.Length();
                        collision.Collision = true;
                    }
                }

                if (collision.Collision)
                {
                    result.Add(new Contact(circle, wall, collision.Normal, collision.Distance));
                }
            }
        }
    }
}
