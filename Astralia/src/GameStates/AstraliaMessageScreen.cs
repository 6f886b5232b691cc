using System;
using Microsoft.Xna.Framework;
using Toolkit.GameStates;

namespace Astralia.GameStates
{
    /// <summary>
    /// A question with a few answers, centred on the screen. Each answer runs the handler the
    /// caller gave for it; cancelling closes the box. The entries are made once here, so the
    /// same box can be added again every time it is needed.
    /// </summary>
    public class AstraliaMessageScreen : AstraliaMenuScreen
    {
        private bool wasMouseVisible;

        public AstraliaMessageScreen(string message, string text1, EventHandler<PlayerIndexEventArgs> handler1, string text2, EventHandler<PlayerIndexEventArgs> handler2)
            : this(message, text1, handler1, text2, handler2, true)
        {
        }

        public AstraliaMessageScreen(string message, string text1, EventHandler<PlayerIndexEventArgs> handler1, string text2, EventHandler<PlayerIndexEventArgs> handler2, bool isPopup)
            : this(message, isPopup,
                   new Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>(text1, handler1),
                   new Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>(text2, handler2))
        {
        }

        /// <summary>
        /// A box that is not a popup covers the screens below, which then dim or hide.
        /// </summary>
        public AstraliaMessageScreen(string message, bool isPopup, params Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>[] entries)
            : base(message)
        {
            IsPopup = isPopup;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            foreach (var entry in entries)
            {
                var menuEntry = new AstraliaMenuEntry(entry.Item1);
                menuEntry.Selected += entry.Item2;
                MenuEntries.Add(menuEntry);
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            selectedEntry = 0;
            titlePosition.Y = ScreenManager.GraphicsDevice.Viewport.Height / 2f - 100;

            // The cursor shows while the box is up and goes back as it was when the box closes.
            wasMouseVisible = ScreenManager.Game.IsMouseVisible;
            var options = ScreenManager.Game.Services.Get<Options>();
            MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            ScreenManager.Game.IsMouseVisible = wasMouseVisible;
        }

        protected override void UpdateMenuEntryLocations()
        {
            var position = new Vector2(0, titlePosition.Y + 100);
            foreach (MenuEntry entry in MenuEntries)
            {
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2f - entry.GetWidth(this) / 2f;
                entry.Position = position;
                position.Y += entry.GetHeight(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (IsPopup)
            {
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            }
            base.Draw(gameTime);
        }
    }
}
