/*
 * Shows a two-entry menu after a lost level. Retry reloads the level stored as the profile's
 * CurrentLevel through a story screen, and Quit returns to the main menu. LoadContent hooks each
 * entry's Selected event and turns mouse input on only for the MouseAndKeyboard controller mode.
 * Both handlers pass a looping menu video as the background screen to LoadingScreen.Load.
 */
using Astralia.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit.GameStates;
using Toolkit;

namespace Astralia.Screens
{
    internal class LevelLoseScreen : AstraliaMenuScreen
    {
        #region Initialization

        public LevelLoseScreen()
            : base("You lose.")
        {
            
        }

        #endregion

        #region Overrides

        public override void LoadContent()
        {
            base.LoadContent();

            AstraliaMenuEntry playAgainMenuEntry = new AstraliaMenuEntry("Retry");
            playAgainMenuEntry.Selected += Retry;

            AstraliaMenuEntry exitMenuEntry = new AstraliaMenuEntry("Quit");
            exitMenuEntry.Selected += OnCancel;
            

            // Adding order sets the menu order, so Retry comes first and Quit second.
            MenuEntries.Add(playAgainMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            Options globalOptions = this.ScreenManager.Game.Services.Get<Options>();
            this.MouseEnabled = globalOptions.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
            // Center the text.
            GraphicsDevice device = this.ScreenManager.GraphicsDevice;
            // Only X is derived: half the viewport width, so 640 on a 1280-wide screen, while Y
            // stays at 250.
            this.titlePosition = new Vector2(device.Viewport.Width / 2f, 250);
        }



        public override void UnloadContent()
        {
            base.UnloadContent();
            // Leaving this screen hides the system cursor again.
            ScreenManager.Game.IsMouseVisible = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Retry level.
        /// </summary>
        private void Retry(object sender, PlayerIndexEventArgs e)
        {
            
            Profile profile = this.ScreenManager.Game.Services.Get<Profile>();
            // Content root "Content" and current level 3 give "Content/Levels/Level3.xml".
            string levelPath = string.Concat(this.ScreenManager.Game.Content.RootDirectory, "/Levels/Level", profile.Data.CurrentLevel, ".xml");

            profile.Save(this.ScreenManager.Game.Services.Get<EasyStorage.SaveDevice>());

            LoadingScreen.Load(this.ScreenManager, true, e.PlayerIndex, 
                new VideoBackgroundScreen("Video/MenuLoop"),
                new AstraliaStoryScreen(levelPath)); 
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            LoadingScreen.Load(this.ScreenManager, false, playerIndex,
                            new VideoBackgroundScreen("Video/MenuLoop"),
                            new MainMenuScreen());
            // base.OnCancel runs only after the main-menu load has been requested.
            base.OnCancel(playerIndex);
        }
        #endregion
    }
}
