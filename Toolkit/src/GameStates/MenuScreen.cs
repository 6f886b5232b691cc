using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.GameStates
{
    /// <summary>
    /// A screen with a title and a list of entries. The keyboard (Up/Down, Left/Right across
    /// columns, Enter/Space, Esc), a gamepad (DPad or left stick, A, B/Back) and, where
    /// MouseEnabled, the mouse (hover to select, left click to activate) drive it.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected int selectedEntry;
        protected string menuTitle;

        /// <summary>
        /// Centre of the title; LoadContent puts it at the top middle of the screen.
        /// </summary>
        protected Vector2 titlePosition;

        private bool mouseEnabled;

        protected MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// Whether the mouse drives the menu; the cursor is shown or hidden to match.
        /// </summary>
        public bool MouseEnabled
        {
            get { return mouseEnabled; }
            set
            {
                mouseEnabled = value;
                ScreenManager.Game.IsMouseVisible = value;
            }
        }

        /// <summary>
        /// Entries per column when the layout has several; Left and Right then move by a whole
        /// column. Zero means a single column.
        /// </summary>
        protected int ColumnSize { get; set; }

        public override void LoadContent()
        {
            titlePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2f, 80);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;
            int count = menuEntries.Count;
            if (count > 0)
            {
                if (input.IsMenuUp(ControllingPlayer))
                {
                    selectedEntry = (selectedEntry + count - 1) % count;
                }
                if (input.IsMenuDown(ControllingPlayer))
                {
                    selectedEntry = (selectedEntry + 1) % count;
                }
                if (ColumnSize > 0 && input.IsMenuLeft(ControllingPlayer))
                {
                    selectedEntry = Math.Max(selectedEntry - ColumnSize, 0);
                }
                if (ColumnSize > 0 && input.IsMenuRight(ControllingPlayer))
                {
                    selectedEntry = Math.Min(selectedEntry + ColumnSize, count - 1);
                }
                if (MouseEnabled && HandleMouse(input))
                {
                    return;
                }
            }

            if (count > 0 && input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Selects the entry under a pointer that moved or clicked, and activates it on a new
        /// left click. True when an entry was activated.
        /// </summary>
        private bool HandleMouse(InputState input)
        {
            bool click = input.IsNewLeftMouseClick();
            if (!click && input.CurrentMouseState.Position == input.LastMouseState.Position)
            {
                return false;
            }

            Vector2 point = new Vector2(input.CurrentMouseState.X, input.CurrentMouseState.Y);
            point = ScreenManager.PointToVirtualScreen(ref point);
            UpdateMenuEntryLocations();
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry entry = menuEntries[i];
                int height = entry.GetHeight(this);
                // Entries are drawn centred vertically on their position.
                var bounds = new Rectangle((int) entry.Position.X, (int) (entry.Position.Y - height / 2f), entry.GetWidth(this), height);
                if (bounds.Contains(point))
                {
                    selectedEntry = i;
                    if (click)
                    {
                        OnSelectEntry(i, ControllingPlayer ?? PlayerIndex.One);
                    }
                    return click;
                }
            }
            return false;
        }

        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Leaves the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Lets an entry's Selected event cancel the menu.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Stacks the entries centred below the title, sliding them in from the left and out
        /// to the right during transitions. Runs before every draw.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            float transitionOffset = (float) Math.Pow(TransitionPosition, 2);
            var position = new Vector2(0, 175);
            foreach (MenuEntry entry in menuEntries)
            {
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2f - entry.GetWidth(this) / 2f;
                position.X += ScreenState == ScreenState.TransitionOn ? -transitionOffset * 256 : transitionOffset * 512;
                entry.Position = position;
                position.Y += entry.GetHeight(this);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Update(this, IsActive && i == selectedEntry, gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            UpdateMenuEntryLocations();
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Draw(this, IsActive && i == selectedEntry, gameTime);
            }
            if (!string.IsNullOrEmpty(menuTitle))
            {
                DrawTitle(gameTime);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the title inside the menu's sprite batch.
        /// </summary>
        protected virtual void DrawTitle(GameTime gameTime)
        {
            DrawTitle(new Color(192, 192, 192), Vector2.Zero);
        }

        /// <summary>
        /// Draws the title centred on titlePosition, moved by offset, fading and sliding up with
        /// the transition.
        /// </summary>
        protected void DrawTitle(Color color, Vector2 offset)
        {
            SpriteFont font = ScreenManager.Font;
            float transitionOffset = (float) Math.Pow(TransitionPosition, 2);
            Vector2 position = titlePosition + offset - new Vector2(0, transitionOffset * 100);
            Vector2 origin = font.MeasureString(menuTitle) / 2;
            ScreenManager.SpriteBatch.DrawString(font, menuTitle, position, color * TransitionAlpha, 0, origin, 1.25f, SpriteEffects.None, 0);
        }
    }
}
