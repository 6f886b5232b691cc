/*
 * Draws a health bar for another item, named by this item's "Item" property, using the rectangle
 * item it controls for the bar's position, size and background color. Initialize hides the
 * rectangle, marks it to be drawn anyway, finds the tracked item in the world and prepares a name
 * label placed to the left of the bar. Draw does nothing if that item was not found.
 */
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Astralia.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;
using Astralia.Attributes;

namespace Astralia.Hud
{
    public sealed class HpIndicator : ItemController
    {
        Item hpItem;
        IGameplay gameplay;
        RectangleItem hpIndicator;
        string legendString;
        SpriteFont font;
        Vector2 legendPosition;
        Vector2 origin;
        Color legendColor;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            gameplay = Item.Layer.Level.Gameplay;

            hpIndicator = (RectangleItem)Item;

            // The rectangle is used only for its geometry and color; Draw paints the bar itself.
            Item.Visible = false; //item itself is invisible

            AlwaysDraw = true; //HUD is always visible

            var name = Item.CustomProperties.GetCustomProperty<string>("Item");

            hpItem = gameplay.World.GetItemByName(name);

            if (hpItem != null) //just making sure
            {
                font = gameplay.Content.Load<SpriteFont>(item.GetCustomProperty<string>("Font"));
                legendColor = item.GetCustomProperty<Color>("TextColor");
                legendString = hpItem.CustomProperties.GetCustomProperty<string>("Name");

                var sz = font.MeasureString(legendString);
                // The origin at half the text height, together with a position at half the
                // rectangle height, centres the label vertically on the bar.
                origin = new Vector2(0, sz.Y/2);

                legendPosition = hpIndicator.Position;
                legendPosition.Y += hpIndicator.Rect.Height / 2;
                // The label ends 10 pixels left of the bar's left edge.
                legendPosition.X -= sz.X + 10;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (hpItem == null)
            {
                return;
            }

            //draw dude name
            spriteBatch.DrawString(font, legendString, legendPosition, legendColor, 0, origin, 1.0f, SpriteEffects.None, 0.0f);

            var controller = hpItem.Controller;
            // For example, Hp 30 of FullHp 120 gives 0.25, so on a bar 200 wide the green part is
            // 50 long.
            var hpRatio = controller.Hp()/controller.FullHp();

            if (hpRatio < 0)
            {
                // Negative health would give a negative length, so it is clamped to an empty bar.
                hpRatio = 0;
            }

            //full hp indicator
            Primitives2D.DrawLine(spriteBatch, hpIndicator.Position, hpIndicator.Width, 0, hpIndicator.FillColor,
                hpIndicator.Height);

            // Drawn over the full-width bar, so the part left uncovered in the fill color shows
            // the health that is lost.
            Primitives2D.DrawLine(spriteBatch, hpIndicator.Position, hpRatio*hpIndicator.Width, 0, Color.Green,
                hpIndicator.Height);
        }
    }
}
