/*
 * Shows the credits as a markup text screen. LoadContent reads Credits.xml from the content root
 * into the inherited text before the base class loads, and enables the mouse only in
 * mouse-and-keyboard mode. Cancelling returns through the loading screen to the video background
 * and main menu.
 */
using System.IO;
using Astralia.GameStates;
using Astralia.Screens;
using Microsoft.Xna.Framework;
using Toolkit.GameStates;

namespace Astralia.Screens
{
    internal class EndGameScreen : AstraliaMarkupTextScreen
    {
        public EndGameScreen()
            : base("", false, false)
        {
        }

        public override void LoadContent()
        {
            Options options = ScreenManager.Game.Services.Get<Options>();
            MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
            FileStream fileStream = File.OpenRead(ScreenManager.Game.Content.RootDirectory + "/Credits.xml");

            var stream = new StreamReader(fileStream);
            text = stream.ReadToEnd();
            stream.Close();
            base.LoadContent();
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // The menu screens are queued through the loading screen before the base cancel
            // handling runs.
            LoadingScreen.Load(ScreenManager, true, playerIndex,
                new VideoBackgroundScreen("Video/MenuLoop"),
                new MainMenuScreen());

            base.OnCancel(playerIndex);
        }
    }
}
