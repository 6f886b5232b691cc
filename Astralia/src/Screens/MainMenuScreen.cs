/*
 * Builds the game's main menu with five entries. New Game, Continue, Instructions and Options each
 * push another screen, and Exit opens a confirmation box that is created once in LoadContent and
 * reused. LoadContent reads the Options and audio services, which must already be registered (the
 * press-start screen adds Options once a save device is chosen), and uses them to set mouse input
 * and start the menu music. Draw paints a centred title over the base menu, and
 * UpdateMenuEntryLocations slides the entries in a column during transitions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Toolkit.GameStates;
using EasyStorage;
using Toolkit;
using Astralia.GameStates;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Astralia.Screens
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    public class MainMenuScreen : AstraliaMenuScreen
    {
        #region Fields

        const string Title = "Astralia";
        MenuScreen confirmExitMessageBox;
        Texture2D titleTexture;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("")
        {
        }
        
        void BuyTheGame(object sender, PlayerIndexEventArgs e)
        {
            // Opens the purchase prompt for the selecting player, and only while the game runs in
            // trial mode.
            if (Guide.IsTrialMode)
                ((PlayerIndex)e.PlayerIndex).PurchaseContent();
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // The title texture is loaded here because Draw uses its width to centre it.
            titleTexture = ScreenManager.Game.Content.Load<Texture2D>("title"); 

            // Create the message box ahead of time.
            confirmExitMessageBox = new AstraliaMessageScreen(
                "Really, really exit?",
                "Return to Game", OnMessageGoBack, "Exit", OnMessageExit, false);

            // Create our menu entries.
            AstraliaMenuEntry startGameMenuEntry = new AstraliaMenuEntry("New Game", "Start a new game (\"Thank you, Captain Obvious.\")");
            // Each entry's Selected event is wired to a handler in this class; Exit is routed to
            // OnCancel.
            startGameMenuEntry.Selected += PlayGameMenuEntrySelected;

            AstraliaMenuEntry continueMenuEntry = new AstraliaMenuEntry("Continue", "Continue from the last completed episode.");
            continueMenuEntry.Selected += ContinueGameMenuEntrySelected;

            AstraliaMenuEntry instructionsMenuEntry = new AstraliaMenuEntry("Instructions", "Learn how to play the game, take a look, there is a fun movie inside!");
            instructionsMenuEntry.Selected += InstructionsGameMenuEntry;

            AstraliaMenuEntry optionsMenuEntry = new AstraliaMenuEntry("Options", "Change a few things.");
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;

            AstraliaMenuEntry exitMenuEntry = new AstraliaMenuEntry("Exit", "Really, really?");
            // Sending Exit through OnCancel means both the Exit entry and the cancel input show
            // the same confirmation box instead of quitting at once.
            exitMenuEntry.Selected += OnCancel;
            
            MenuEntries.Add(startGameMenuEntry);
            MenuEntries.Add(continueMenuEntry);
            MenuEntries.Add(instructionsMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            var options = ScreenManager.Game.Services.Get<Options>();
            // Mouse input is enabled only in MouseAndKeyboard controller mode.
            this.MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;

            //now some music!
            Xact3DAudioManager audioManager = ScreenManager.Game.Services.Get<Xact3DAudioManager>();
            // The music flag is set before PlayMusic, so the saved MusicToggle setting applies
            // from the start.
            audioManager.IsMusicOn = options.Data.MusicToggle;
            audioManager.PlayMusic("AstraliaLoop");
        }

        public override void UnloadContent()
        {
            var options = ScreenManager.Game.Services.Get<Options>();
            // Reapplies the mouse setting from the current options when the screen unloads.
            this.MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
        }

        #endregion

        #region Handle Input

        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            var profile = ScreenManager.Game.Services.Get<Profile>();
            // Starting a new game resets the saved level to 1 and writes the profile before
            // Level1's story screen opens, which overwrites earlier progress.
            profile.Data.CurrentLevel = 1;
            profile.Save(ScreenManager.Game.Services.Get<SaveDevice>());

            ScreenManager.AddScreen(new AstraliaStoryScreen(ScreenManager.Game.Content.RootDirectory + "/Levels/Level1.xml"), e.PlayerIndex);
        }

        void ContinueGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new LevelSelectScreen(), e.PlayerIndex);
        }
        
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }

        void InstructionsGameMenuEntry(object sender, PlayerIndexEventArgs e)
        {
            // Reads all of Instructions.xml as text and passes it raw to the markup screen. A
            // missing file makes File.OpenRead throw.
            var fs = File.OpenRead(ScreenManager.Game.Content.RootDirectory + "/Instructions.xml");
            var reader = new StreamReader(fs);
            var contents = reader.ReadToEnd();
            reader.Close();

            ScreenManager.AddScreen(new AstraliaMarkupTextScreen(contents, false, true),
                                    e.PlayerIndex);
        }
        #endregion

        #region ConfirmExit
        /// <summary>
        /// You don't really want to leave, too, do you?
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }

        void OnMessageExit(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        void OnMessageGoBack(object sender, PlayerIndexEventArgs e)
        {
            // Closes only the confirmation box and returns to this menu.
            confirmExitMessageBox.ExitScreen();
        }
        #endregion

        #region Update

        /// <summary>
        /// Update the MainMenu screen
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.SpriteBatch.Begin();
            // Centres the title horizontally at y = 120. For example, a 1280-wide viewport and a
            // 600-wide texture give x = 340.
            ScreenManager.SpriteBatch.Draw(titleTexture, new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2f - (titleTexture.Width / 2f), 120), Color.White);
            ScreenManager.SpriteBatch.End();
        }


        #endregion

        #region Overridden Methods

        /// <summary>
        /// Updates the menu entry locations. Originally hidden in the base class, this is overridden 
        /// to perform some specific layout for the menu entries for this screen.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Squaring TransitionPosition eases the slide. While transitioning on, entries move
            // left by up to 256 pixels; otherwise they move right by up to 512. For example, a
            // position of 0.5 gives an offset of 0.25, so x is 86 while coming on and 278 while
            // going off.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = new Vector2(0f, 320f);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                position.X = 150;
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                menuEntry.Position = position;
                // Entries are stacked downward from y = 320, each one lower by the height of the
                // entry above it.
                position.Y += menuEntry.GetHeight(this);
            }
        }
        #endregion
    }
}
