/*
 * Axis-aligned rectangle item whose fill colour serves as the item's Color; it reports its bounds
 * as an integer Rect and draws itself through Primitives2D.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Gleed2D
{
    public class RectangleItem : Item
    {
        public Color FillColor;

        public float Height;
        private Rectangle _r;

        public float Width;

        public override Color Color
        {
            get { return FillColor; }
            set { FillColor = value; }
        }

        /// <summary>
        /// The fields are truncated toward zero into a reused rectangle, which is returned by
        /// value; Position (10.7, -3.2) with Width 5.9 gives X 10, Y -3 and Width 5.
        /// </summary>
        public override Rectangle Rect
        {
            get
            {
                _r.X = (int) Position.X;
                _r.Y = (int) Position.Y;
                _r.Width = (int) Width;
                _r.Height = (int) Height;
                return _r;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Primitives2D.DrawRectangle(spriteBatch, Position, new Vector2(Width, Height), FillColor, 1f);
            base.Draw(spriteBatch);
        }
    }
}
