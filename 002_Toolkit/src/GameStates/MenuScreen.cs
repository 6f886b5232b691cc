using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    public abstract class MenuScreen : GameScreen
    {
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected int selectedEntry;
        protected string menuTitle;
        protected Vector2 titlePosition;
        public MenuScreen(string menuTitle) { }
        protected IList<MenuEntry> MenuEntries { get { return menuEntries; } }
        public bool MouseEnabled { get; set; }
        protected int ColumnSize { get; set; }
        protected virtual void OnCancel(PlayerIndex playerIndex) { throw new NotImplementedException(); }
        protected void OnCancel(object sender, PlayerIndexEventArgs e) { throw new NotImplementedException(); }
        protected virtual void UpdateMenuEntryLocations() { throw new NotImplementedException(); }
    }
}
