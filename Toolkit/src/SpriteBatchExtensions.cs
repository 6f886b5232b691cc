using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit
{
    public static class SpriteBatchExtensions
    {
        private static readonly StringBuilder digits = new StringBuilder(16);

        /// <summary>
        /// Draws a number through a reused buffer, so a counter drawn every frame makes no
        /// garbage.
        /// </summary>
        public static void DrawInteger(this SpriteBatch spriteBatch, SpriteFont font, int value, Vector2 position, Color color)
        {
            digits.Clear();
            digits.Append(value);
            spriteBatch.DrawString(font, digits, position, color);
        }
    }
}
