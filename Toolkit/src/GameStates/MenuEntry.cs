using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.GameStates
{
    /// <summary>
    /// One line of a menu: an optional icon followed by text, drawn vertically centred on its
    /// position. Selecting it raises Selected with the entry as sender.
    /// </summary>
    public class MenuEntry
    {
        protected string text;
        protected Texture2D texture;
        protected Vector2 position;

        /// <summary>
        /// Rises to 1 while the entry is selected and falls back to 0 when it is not.
        /// </summary>
        protected float selectionFade;

        public MenuEntry(string text, Texture2D texture)
        {
            this.text = text;
            this.texture = texture;
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Whatever the menu wants to keep with the entry.
        /// </summary>
        public object UserData { get; set; }

        public event EventHandler<PlayerIndexEventArgs> Selected;

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
            {
                Selected(this, new PlayerIndexEventArgs(playerIndex));
            }
        }

        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            float fadeSpeed = (float) gameTime.ElapsedGameTime.TotalSeconds * 4;
            selectionFade = isSelected ? Math.Min(selectionFade + fadeSpeed, 1) : Math.Max(selectionFade - fadeSpeed, 0);
        }

        public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.Font;
            Vector2 textPosition = position;
            if (texture != null)
            {
                spriteBatch.Draw(texture, position, null, Color.White * screen.TransitionAlpha, 0, new Vector2(0, texture.Height / 2f), 1, SpriteEffects.None, 0);
                textPosition.X += texture.Width + 10;
            }

            Color color = (isSelected ? Color.White : Color.Gray) * screen.TransitionAlpha;
            spriteBatch.DrawString(font, text, textPosition, color, 0, new Vector2(0, font.LineSpacing / 2f), 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// The line height, or the icon's height when that is taller.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            return Math.Max(screen.ScreenManager.Font.LineSpacing, texture == null ? 0 : texture.Height);
        }

        /// <summary>
        /// The text's width, plus the icon and its gap when there is one.
        /// </summary>
        public virtual int GetWidth(MenuScreen screen)
        {
            return (int) screen.ScreenManager.Font.MeasureString(text).X + (texture == null ? 0 : texture.Width + 10);
        }
    }
}
