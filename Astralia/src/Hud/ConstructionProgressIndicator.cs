/*
 * Shows a construction bar with a "Building" caption for the builder item named in the
 * "BuilderItem" custom property. Initialize resolves that builder, loads the font and places the
 * caption left of the bar. Each Update shows the item only while the builder's production line
 * holds a current prototype, and Draw scales the bar by that line's current item progress.
 */
using Astralia.Ai;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit;

namespace Astralia.Hud
{
    public sealed class ConstructionProgressIndicator : ItemController
    {
        Item builderItem;
        IGameplay gameplay;
        RectangleItem yardProgressIndicator;

        string legendString;
        SpriteFont font;
        Vector2 legendPosition;
        Vector2 origin;
        Color legendColor;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            gameplay = Item.Layer.Level.Gameplay;
            yardProgressIndicator = (RectangleItem)Item;
            // The builder is looked up by name in the world; if no item has that name, builderItem
            // stays null and Update leaves the bar hidden.
            string itemName = Item.CustomProperties.GetCustomProperty<string>("BuilderItem");
            builderItem = gameplay.World.GetItemByName(itemName);
            // Starts hidden so nothing shows until production begins.
            Item.Visible = false;

            font = gameplay.Content.Load<SpriteFont>(item.GetCustomProperty<string>("Font"));
            legendColor = item.GetCustomProperty<Color>("TextColor");
            legendString = "Building";
            Vector2 dimensions = font.MeasureString(legendString);
            // The origin sits at the text's vertical centre so the caption centres on
            // legendPosition.Y.
            origin = new Vector2(0, dimensions.Y / 2);
            legendPosition = yardProgressIndicator.Position;
            legendPosition.Y += yardProgressIndicator.Rect.Height / 2;
            // Places the caption's right edge 10 units left of the bar, with Y at the bar's
            // position plus half its height. For text measuring 80×20 and a bar at (300,100) with
            // height 16, the caption is drawn at (210,108).
            legendPosition.X -= dimensions.X + 10;
        }

        public override void Update(float elapsedTime)
        {            
            // No builder was found, so visibility is never changed from hidden.
            if( builderItem == null )
            {
                return;
            }

            IProductionLineAware productionLineAware =
                (IProductionLineAware)builderItem.Controller;
            
            // The bar is visible exactly while something is being built and hidden once the line
            // is idle.
            if( productionLineAware.ProductionLine.CurrentPrototype != null )
            {
                Item.Visible = true;
            }
            else
            {
                Item.Visible = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, legendString, legendPosition, legendColor, 0, origin, 1, SpriteEffects.None, 0);

            IProductionLineAware builder = (IProductionLineAware)builderItem.Controller;            
            float percentComplete = builder.ProductionLine.CurrentItemProgress;

            // The second argument scales with progress: a progress of 0.25 on a width of 200 gives
            // 50. The bar's thickness is the rectangle height.
            Primitives2D.DrawLine(spriteBatch, yardProgressIndicator.Position,
                percentComplete * yardProgressIndicator.Width, 0,
                yardProgressIndicator.FillColor, yardProgressIndicator.Height);
        }
    }
}
