/*
 * End-of-level menu that, on load, records the current level as won in the profile's playing
 * history and saves the profile, then offers a single Continue entry. Continue advances the saved
 * level and loads the story screen for the next level file if it exists, otherwise the end-game
 * screen; cancelling returns to the main menu.
 */
using System;
using System.IO;
using Astralia.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;

namespace Astralia.Screens
{
    internal class LevelWinScreen : AstraliaMenuScreen
    {
        public LevelWinScreen() : base("Episode Complete.")
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            var profile = ScreenManager.Game.Services.Get<Profile>();
            // This runs when the screen loads, before Continue increments CurrentLevel, so the
            // entry is keyed by the level just finished.
            profile.Data.PlayingHistory.Put(profile.Data.CurrentLevel,
                                            new HistoryEntry(DateTime.Now, "A", true));
            profile.Save(ScreenManager.Game.Services.Get<EasyStorage.SaveDevice>());

            var continueMenuEntry = new AstraliaMenuEntry("Continue");
            continueMenuEntry.Selected += Continue;
            MenuEntries.Add(continueMenuEntry);

            var options = ScreenManager.Game.Services.Get<Options>();
            MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;

            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            titlePosition = new Vector2(graphics.Viewport.Width/2f, 250);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            // Leaves the mouse cursor hidden for whatever screen follows.
            ScreenManager.Game.IsMouseVisible = false;
        }

        private void Continue(object sender, PlayerIndexEventArgs e)
        {
            ContentManager content = ScreenManager.Game.Content;
            Profile profile = ScreenManager.Game.Services.Get<Profile>();
            profile.Data.CurrentLevel++;
            profile.Save(ScreenManager.Game.Services.Get<EasyStorage.SaveDevice>());

            // The level is saved before this lookup, so it stays advanced even when no file
            // follows; e.g. finishing level 3 with root Content checks Content/Levels/Level4.xml.
            string filePath = content.RootDirectory + "/Levels/Level" + profile.Data.CurrentLevel + ".xml";

            if (File.Exists(filePath))
            {
                LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new VideoBackgroundScreen("Video/MenuLoop"), new AstraliaStoryScreen(filePath));
            }
            else
            {
                LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new VideoBackgroundScreen("Video/MenuLoop"), new EndGameScreen());
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            LoadingScreen.Load(ScreenManager, false, playerIndex,
                               new VideoBackgroundScreen("Video/MenuLoop"), new MainMenuScreen());
            base.OnCancel(playerIndex);
        }
    }
}
