/*
 * Polyline from level data, optionally closed into a polygon and kept as world-space and
 * local-space point arrays; its colour maps onto LineColor, its bounds come from the world points,
 * and copies get their own point arrays.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Gleed2D
{
    public class PathItem : Item
    {
        public bool IsPolygon;
        public Color LineColor;
        public int LineWidth;
        public Vector2[] LocalPoints;
        public Vector2[] WorldPoints;

        #region Implementing Item

        public override Color Color
        {
            get { return LineColor; }
            set { LineColor = value; }
        }

        public override Rectangle Rect
        {
            get
            {
                // Min and max start at opposite extremes so the first point sets both; e.g. points
                // (10,20) and (50,5) give Rect(10,5,40,15), with coordinates truncated to int.
                var min = new Vector2(float.MaxValue, float.MaxValue);
                var max = new Vector2(float.MinValue, float.MinValue);

                for (int i = 0; i < WorldPoints.Length; i++)
                {
                    Vector2 p = WorldPoints[i];
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }

                return new Rectangle((int) min.X, (int) min.Y, (int) (max.X - min.X), (int) (max.Y - min.Y));
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < WorldPoints.Length - 1; i++)
            {
                Primitives2D.DrawLine(spriteBatch, WorldPoints[i], WorldPoints[i + 1], LineColor, LineWidth);
            }

            // The closing segment runs from the last point back to the first.
            if (IsPolygon)
            {
                Primitives2D.DrawLine(spriteBatch, WorldPoints[WorldPoints.Length - 1], WorldPoints[0], LineColor,
                                      LineWidth);
            }
        }

        public override object Copy()
        {
            var item = (PathItem) base.Copy();
            item.Initialized = false;

            // Both arrays are rebuilt element by element so editing the copy's points leaves this
            // item's points unchanged; the copy is also flagged as not initialized.
            item.WorldPoints = new Vector2[WorldPoints.Count()];
            for (int i = 0; i < WorldPoints.Length; i++)
            {
                item.WorldPoints[i] = new Vector2(WorldPoints[i].X, WorldPoints[i].Y);
            }

            item.LocalPoints = new Vector2[LocalPoints.Count()];
            for (int i = 0; i < LocalPoints.Length; i++)
            {
                item.LocalPoints[i] = new Vector2(LocalPoints[i].X, LocalPoints[i].Y);
            }

            return item;
        }

        #endregion
    }
}
