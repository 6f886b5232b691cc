/*
 * Draws a slow-time bar on the HUD. The item is shown only while slow time runs, its filled width
 * shrinks from full to zero as the timer completes, and a text label sits to its left.
 */
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Hud
{
    public sealed class PlayerSlowTimeIndicator : ItemController
    {
        private IGameplay gameplay;
        private RectangleItem slowTimeIndicator;
        private SpriteFont font;
        private string legendString;
        private Vector2 origin;
        private Vector2 legendPosition;
        private Color legendColor;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            gameplay = Item.Layer.Level.Gameplay;
            slowTimeIndicator = (RectangleItem) Item;
            font = gameplay.Content.Load<SpriteFont>(item.GetCustomProperty<string>("Font"));
            legendColor = item.GetCustomProperty<Color>("TextColor");
            legendString = "Slow Time";
            Vector2 stringMeasurement = font.MeasureString(legendString);
            // The label is anchored at its left edge and vertical middle, 10 pixels left of the
            // bar and at half its height: text 80 wide, bar at (500, 20) with height 16 gives
            // (410, 28).
            origin = new Vector2(0, stringMeasurement.Y/2f);
            legendPosition = slowTimeIndicator.Position;
            legendPosition.Y += slowTimeIndicator.Rect.Height/2f;
            legendPosition.X -= (stringMeasurement.X + 10f);
        }

        public override void Update(float elapsedTime)
        {
            Item.Visible = gameplay.IsSlowTime;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, legendString, legendPosition, legendColor, 0, origin, 1, SpriteEffects.None, 0);
            // At 25 percent complete the line is 0.75 of the item's width.
            float t = 1 - gameplay.SlowTimePercentComplete;
            Primitives2D.DrawLine(spriteBatch, slowTimeIndicator.Position, t*slowTimeIndicator.Width, 0,
                                 slowTimeIndicator.FillColor, slowTimeIndicator.Height);
        }
    }
}
