using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.GameStates
{
    public class MenuEntry
    {
        protected string text;
        protected Texture2D texture;
        protected Vector2 position;
        protected float selectionFade;
        public MenuEntry(string text, Texture2D texture) { }
        public string Text { get; set; }
        public Vector2 Position { get; set; }
        public object UserData { get; set; }
        public event EventHandler<PlayerIndexEventArgs> Selected;
        public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime) { throw new NotImplementedException(); }
        public virtual int GetHeight(MenuScreen screen) { throw new NotImplementedException(); }
        public virtual int GetWidth(MenuScreen screen) { throw new NotImplementedException(); }
    }
}
