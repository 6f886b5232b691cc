using System;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;


namespace Astralia.Hud
{
    public sealed class PlayerMateriaIndicator : ItemController
    {
        //springs from Gleed
        Color color;
        SpriteFont font;
        Vector2 textPosition;
        IGameplay gameplay;
        
        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            gameplay = Item.Layer.Level.Gameplay;
            
            font = gameplay.Content.Load<SpriteFont>(item.GetCustomProperty<string>("Font"));
            
            var rect = (RectangleItem)Item;
            textPosition = Item.Position;
            // Abs keeps the offset positive even when the font is taller than the rectangle. For
            // example, height 40 and LineSpacing 20 give 10, which moves the text down to the middle.
            var heightDiff = (Math.Abs(rect.Height - font.LineSpacing)) / 2f; //offset to center it
            textPosition.Y += heightDiff;
            textPosition.X += heightDiff;
            
            color = item.Color;
            // The editor colour is kept for the text, and the rectangle itself is made fully
            // transparent.
            item.Color = new Color(0, 0, 0, 0);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            var player = (Player)gameplay.Player.Controller;
            // The amount is truncated toward zero for display.
            spriteBatch.DrawInteger(font, (int)player.MateriaAttribute.Amount, textPosition, color);
        }
    }
}
