/*
 * All shapes go through DrawLine, which draws one scaled and rotated white pixel; circles and
 * rectangles are built from several such lines. The pixel texture is made on demand and shared
 * across calls. Calls must come between the SpriteBatch's Begin and End, as SpriteBatch.Draw
 * requires.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit
{
    /// <summary>
    /// Lines, circles and rectangles drawn with SpriteBatch by stretching a single white pixel.
    /// Lines start at their first point and grow by their thickness to the left of their
    /// direction (downwards for a line along +X).
    /// </summary>
    public static class Primitives2D
    {
        /// <summary>
        /// Cached across calls. It is rebuilt whenever it is missing, disposed, or belongs to a
        /// different device than the batch's.
        /// </summary>
        private static Texture2D pixel;

        private static Texture2D GetPixel(SpriteBatch spriteBatch)
        {
            if (pixel == null || pixel.IsDisposed || pixel.GraphicsDevice != spriteBatch.GraphicsDevice)
            {
                pixel = new Texture2D(spriteBatch.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                pixel.SetData(new[] { Color.White });
            }
            return pixel;
        }

        public static void DrawLine(this SpriteBatch spriteBatch, Vector2 point, float length, float angle, Color color, float thickness)
        {
            // With origin zero, the pixel is scaled to length by thickness and rotated about
            // point, so point is the line's starting corner.
            spriteBatch.Draw(GetPixel(spriteBatch), point, null, color, angle, Vector2.Zero,
                             new Vector2(length, thickness), SpriteEffects.None, 0);
        }

        public static void DrawLine(this SpriteBatch spriteBatch, Vector2 point1, Vector2 point2, Color color, float thickness)
        {
            Vector2 delta = point2 - point1;
            // Atan2 turns the delta into an angle. For example, from (0,0) to (0,10) gives length
            // 10 at angle PiOver2.
            DrawLine(spriteBatch, point1, delta.Length(), (float) Math.Atan2(delta.Y, delta.X), color, thickness);
        }

        public static void DrawCircle(this SpriteBatch spriteBatch, Vector2 center, float radius, int sides, Color color, float thickness)
        {
            // sides straight segments approximate the circle, running from angle 0 round to TwoPi.
            // With sides zero or less the loop never runs and nothing is drawn.
            float step = MathHelper.TwoPi / sides;
            Vector2 previous = center + new Vector2(radius, 0);
            for (int i = 1; i <= sides; i++)
            {
                Vector2 next = center + new Vector2((float) Math.Cos(i * step) * radius, (float) Math.Sin(i * step) * radius);
                DrawLine(spriteBatch, previous, next, color, thickness);
                previous = next;
            }
        }

        public static void DrawRectangle(this SpriteBatch spriteBatch, Vector2 location, Vector2 size, Color color, float thickness)
        {
            // The top and bottom edges run along +X, so their thickness falls downwards. The
            // bottom edge starts thickness higher so that it stays inside the rectangle.
            DrawLine(spriteBatch, location, size.X, 0, color, thickness);
            DrawLine(spriteBatch, new Vector2(location.X, location.Y + size.Y - thickness), size.X, 0, color, thickness);
            // A line drawn downwards would grow towards -X; negative thickness flips it to +X, so
            // both side edges lie inside. With location (0,0), size (100,50) and thickness 2, the
            // right edge covers x 98 to 100.
            DrawLine(spriteBatch, location, new Vector2(location.X, location.Y + size.Y), color, -thickness);
            DrawLine(spriteBatch, new Vector2(location.X + size.X - thickness, location.Y), new Vector2(location.X + size.X - thickness, location.Y + size.Y), color, -thickness);
        }
    }
}
