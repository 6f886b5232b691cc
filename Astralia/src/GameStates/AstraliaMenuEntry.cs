/*
 * Menu entry that draws its text pulsing while selected, fades it with the owning screen's
 * transition and, only while selected, shows its legend centred near the bottom of the viewport.
 * The two shorter constructors chain into the third, so every entry ends up with a text, an
 * optional texture and a legend.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;
using Math = System.Math;

namespace Astralia.GameStates
{
    public class AstraliaMenuEntry : MenuEntry
    {
        #region Constructors

        public AstraliaMenuEntry(string text) : this(text, "")
        {
        }


        public AstraliaMenuEntry(string text, string legend) : this(text, null, legend)
        {
        }


        public AstraliaMenuEntry(string text, Texture2D texture, string legend) : base(text, texture)
        {
            Legend = legend;
        }

        #endregion

        public string Legend;

        /// <summary>
        /// Draws the entry.
        /// </summary>
        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            Color color = isSelected ? Color.White : new Color(0, 230, 57, 255);

            // Pulsate the size of the selected menu entry.
            double time = gameTime.TotalGameTime.TotalSeconds;

            // Sin runs from -1 to 1, so pulsate runs from 0 to 2 with a period of about 1.05 s
            // (2π/6); with selectionFade at 1 the scale swings between 1 and 1.03.
            float pulsate = (float) Math.Sin(time*6) + 1;
            float scale = 1 + pulsate*0.015f*selectionFade;

            // Modulate the alpha to make it fade to the background.
            color *= screen.TransitionAlpha;

            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;

            // An origin at half the line spacing centres the text vertically on position.
            var origin = new Vector2(0, font.LineSpacing/2f);
            if (texture != null)
            {
                spriteBatch.Draw(texture, position, Color.White);
            }

            spriteBatch.DrawString(font, text, position, color, 0, origin, scale, SpriteEffects.None, 0);

            if (Legend != null)
            {
                if (isSelected)
                {
                    var legendPosition = new Vector2(180, 550);
                    Vector2 legendWidth = font.MeasureString(Legend);
                    // The 180 set above is replaced so the legend is centred horizontally; e.g. a
                    // 1280 viewport and a legend 400 wide give X 440, while Y stays 550.
                    legendPosition.X = screenManager.GraphicsDevice.Viewport.Width/2f - legendWidth.X/2;
                    spriteBatch.DrawString(font, Legend, legendPosition, color, 0, origin, 0.9f, SpriteEffects.None, 0);
                }
            }
        }
    }
}
