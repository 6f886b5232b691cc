using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Gleed2D
{
    /// <summary>
    /// Represents a circle with radius and color.
    /// </summary>
    public class CircleItem : Item
    {
        #region Properties
        /// <summary>
        /// The Radius of this circle.
        /// </summary>
        public float Radius { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// The FillColor of this item used by Draw.
        /// </summary>
        public Color FillColor;

        /// <summary>
        /// Reused by Rect, so each call overwrites the rectangle returned by the previous one.
        /// </summary>
        private Rectangle _r;
        #endregion

        #region Properties

        /// <summary>
        /// The Color property.
        /// </summary>
        public override Color Color
        {
            get { return FillColor; }
            set { FillColor = value; }
        }

        /// <summary>
        /// The Rect property.
        /// </summary>
        public override Rectangle Rect
        {
            get
            {
                // The bounds of the drawn circle.
                _r.X = (int)(Position.X - Radius);
                _r.Y = (int)(Position.Y - Radius);
                _r.Width = (int)(Radius * 2);
                _r.Height = (int)(Radius * 2);
                return _r;

            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Draws this item's FillColor.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Drawn as a 32-segment outline of width 1 using this class's Radius.
            Primitives2D.DrawCircle(spriteBatch, Position, Radius, 32, FillColor, 1);
            base.Draw(spriteBatch);
        }
        #endregion
    }
}
