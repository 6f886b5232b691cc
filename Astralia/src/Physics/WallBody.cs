/*
 * Gives a wall, defined by the points of a path item, its collision response against circles. For
 * each segment of the path, and for the closing edge from the first to the last point when the
 * path is a polygon, GenerateContacts finds the point on the segment nearest to the circle's
 * centre. It adds a contact whenever that point lies within the circle's radius. Any body that is
 * not a circle is rejected with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Toolkit;

namespace Astralia.Physics
{
    public class WallBody : RigidBody
    {
        /// <summary>
        /// By default a Wall that collides with everything but walls, since a wall-wall pair
        /// throws below.
        /// </summary>
        public WallBody() : base(CollisionCategory.Wall, CollisionCategory.All & ~CollisionCategory.Wall)
        {
        }

        /// <summary>
        /// The owning item must be a PathItem; its points are read in world space, and one contact
        /// is added for each segment the circle touches, so a circle at a corner can get two.
        /// </summary>
        internal override void GenerateContacts(RigidBody otherBody, List<Contact> result)
        {
            var circle = otherBody as CircleBody;
            if (circle != null)
            {
                var path = (PathItem)Item;

                var rc = default(CollisionMath.CircleLineCollisionResult);

                // A path with n points has n - 1 segments between its consecutive points.
                for (int i = 0; i < path.WorldPoints.Length - 1; i++)
                {
                    var p1 = path.WorldPoints[i];
                    var p2 = path.WorldPoints[i + 1];

                    var r = circle.Item.Radius;
                    var pq = Vector2.Zero;
                    var pr = Vector2.Zero;
                    pq.X = circle.Item.Position.X - p1.X;
                    pq.Y = circle.Item.Position.Y - p1.Y;
                    pr.X = p2.X - p1.X;
                    pr.Y = p2.Y - p1.Y;

                    var lenSq = pr.LengthSquared();
                    if (lenSq <= 0) //pretty much impossible, but still
                    {
                        rc.Collision = false;
                    }
                    else
                    {
                        float d;

                        Vector2.Dot(ref pq, ref pr, out d);
                        // t is the projection of the centre onto the segment as a fraction of its
                        // length; clamping it to 0 to 1 keeps the nearest point on the segment,
                        // not on the infinite line.
                        var t = d / lenSq;

                        if (t < 0)
                        {
                            t = 0;
                        }
                        else if (t > 1)
                        {
                            t = 1;
                        }

                        // Example: p1 = (0, 0), p2 = (10, 0) and a centre at (4, 3) give d = 40,
                        // lenSq = 100 and t = 0.4, so the nearest point is (4, 0).
                        rc.Point.X = p1.X + t * pr.X;
                        rc.Point.Y = p1.Y + t * pr.Y;

                        rc.Normal.X = circle.Item.Position.X - rc.Point.X;
                        rc.Normal.Y = circle.Item.Position.Y - rc.Point.Y;

                        var distSq = rc.Normal.LengthSquared();
                        var radSq = r * r;

                        // Squared lengths are compared so no square root is needed for misses; in
                        // the example 9 is not above 25 when the radius is 5, so it is a hit.
                        if (distSq > radSq)
                        {
                            rc.Collision = false;
                        }
                        else
                        {
                            rc.Normal.Normalize();
                            var penVec = Vector2.Zero;
                            penVec.X = circle.Item.Position.X - rc.Point.X;
                            penVec.Y = circle.Item.Position.Y - rc.Point.Y;

                            // Penetration depth is the radius minus the centre's distance from the
                            // segment; in the example this is 5 - 3 = 2, along the unit normal (0,
                            // 1) pointing from the wall towards the circle.
                            rc.Distance = r - penVec.Length();
                            rc.Collision = true;
                        }
                    }

                    if (rc.Collision)
                    {
                        // The circle is passed first and the wall second, with the normal pointing
                        // towards the circle.
                        result.Add(new Contact(circle, this, rc.Normal, rc.Distance));
                    }
                }

                // A polygon also needs the edge joining its last point back to its first, which
                // the loop above does not cover; the same nearest-point test is applied to it.
                if (path.IsPolygon)
                {
                    var p1 = path.WorldPoints.First();
                    var p2 = path.WorldPoints.Last();

                    var r = circle.Item.Radius;
                    var pq = Vector2.Zero;
                    var pr = Vector2.Zero;
                    pq.X = circle.Item.Position.X - p1.X;
                    pq.Y = circle.Item.Position.Y - p1.Y;
                    pr.X = p2.X - p1.X;
                    pr.Y = p2.Y - p1.Y;

                    var lenSq = pr.LengthSquared();
                    if (lenSq <= 0) //pretty much impossible, but still
                    {
                        rc.Collision = false;
                    }
                    else
                    {
                        float d;

                        Vector2.Dot(ref pq, ref pr, out d);
                        var t = d / lenSq;

                        if (t < 0)
                        {
                            t = 0;
                        }
                        else if (t > 1)
                        {
                            t = 1;
                        }

                        rc.Point.X = p1.X + t * pr.X;
                        rc.Point.Y = p1.Y + t * pr.Y;

                        rc.Normal.X = circle.Item.Position.X - rc.Point.X;
                        rc.Normal.Y = circle.Item.Position.Y - rc.Point.Y;

                        var distSq = rc.Normal.LengthSquared();
                        var radSq = r * r;

                        if (distSq > radSq)
                        {
                            rc.Collision = false;
                        }
                        else
                        {
                            rc.Normal.Normalize();
                            var penVec = Vector2.Zero;
                            penVec.X = circle.Item.Position.X - rc.Point.X;
                            penVec.Y = circle.Item.Position.Y - rc.Point.Y;

                            rc.Distance = r - penVec.Length();
                            rc.Collision = true;
                        }
                    }

                    if (rc.Collision)
                    {
                        result.Add(new Contact(circle, this, rc.Normal, rc.Distance));
                    }
                }

                return;
            }

            // Only circles are handled here, so pairing a wall with any other body type ends in
            // this exception.
            throw new Exception("Unknown body type " + otherBody);
        }
    }
}
