namespace Astralia.Screens
{
    using System;
    using System.IO;
    using Astralia.GameStates;
    using EasyStorage;
    using Gleed2D;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Toolkit;
    using Toolkit.GameStates;

    #region Option Menu Screen

    /// <summary>
    /// The options menu screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    public class OptionsMenuScreen : AstraliaMenuScreen
    {
        private Options options;
        #region Menu Entries
        private AstraliaMenuEntry bloomMenuEntry;
        private AstraliaMenuEntry shortcutsMenuEntry;
        private AstraliaMenuEntry fullScreenMenuEntry;
        private AstraliaMenuEntry changeControllerMenuEntry;
        private AstraliaMenuEntry musicMenuEntry;

        private CompiledMarkup pressAToChangeSettingsMarkup;
        #endregion

        private AstraliaMenuEntry difficultyMenuEntry;

        #region Initialization

        public OptionsMenuScreen()
            : base("Options")
        {
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            options = ScreenManager.Game.Services.Get<Options>();
            // The mouse is used only in MouseAndKeyboard mode; this is recomputed whenever the
            // controller mode changes.
            MouseEnabled = (options.Data.ControllerMode == ControllerMode.MouseAndKeyboard);

            var markupEngine = ScreenManager.Game.Services.Get<MarkupTextEngine>();
            pressAToChangeSettingsMarkup = markupEngine.Compile(
            @"
<text font='HudFont' color='#ffffff'>
    <if clause='IsWindows'>
        Change Settings <text color='#0000ff'>Space</text> <img src='A'/> Go Back <text color='#0000ff'>Esc</text> <img src='B'/>
    </if>
    <if clause='IsXbox'>
        <img src='A'/>Change Settings <img src='B'/>Go Back
    </if>
</text>", 700f);

            #region Create Menu Entries

            // Entries that show a setting are created with empty text; SetMenuEntryText fills it
            // in from the current options.
            difficultyMenuEntry = new AstraliaMenuEntry(string.Empty, "If things seem too tough (or maybe too easy)");
            difficultyMenuEntry.Selected += DifficultyMenuEntrySelected;
            MenuEntries.Add(difficultyMenuEntry);

            shortcutsMenuEntry = new AstraliaMenuEntry(string.Empty, "Display the key shortcuts overlay.");
            shortcutsMenuEntry.Selected += ShortcutsMenuEntrySelected;
            MenuEntries.Add(shortcutsMenuEntry);

            changeControllerMenuEntry = new AstraliaMenuEntry(string.Empty, "Change the controller type.");
            changeControllerMenuEntry.Selected += ChangeControllerMenuEntrySelected;
            MenuEntries.Add(changeControllerMenuEntry);

            fullScreenMenuEntry = new AstraliaMenuEntry(String.Empty, "Screen big enough for you?");
            fullScreenMenuEntry.Selected += FullScreenMenuEntrySelected;
            MenuEntries.Add(fullScreenMenuEntry);

            bloomMenuEntry = new AstraliaMenuEntry(string.Empty, "Enable bloom effect (\"My eyes are burning!\")");
            bloomMenuEntry.Selected += BloomMenuEntrySelected;
            MenuEntries.Add(bloomMenuEntry);

            musicMenuEntry = new AstraliaMenuEntry(string.Empty, "Turn the music on and off.");
            musicMenuEntry.Selected += MusicMenuEntrySelected;
            MenuEntries.Add(musicMenuEntry);

            var creditsMenuEntry = new AstraliaMenuEntry("Credits", "I made this!");
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            MenuEntries.Add(creditsMenuEntry);

            MenuEntry backMenuEntry = new AstraliaMenuEntry("Go Back", "Return to the previous screen.");
            backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(backMenuEntry);

            // Must come after every entry exists, since it writes to each of them.
            SetMenuEntryText();

            #endregion
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Event handler for when the View Shortcuts menu entry is selected.
        /// </summary>
        private void ShortcutsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            options.Data.HideShortcutsToggle = !options.Data.HideShortcutsToggle;
        }

        /// <summary>
        /// Event handler for when the Change Controller menu entry is selected.
        /// </summary>
        private void ChangeControllerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Steps to the next controller mode and wraps from GamePad, the last value, back to
            // MouseAndKeyboard, the first.
            options.Data.ControllerMode++;

            if (options.Data.ControllerMode > ControllerMode.GamePad)
            {
                options.Data.ControllerMode = ControllerMode.MouseAndKeyboard;
            }

            MouseEnabled = (options.Data.ControllerMode == ControllerMode.MouseAndKeyboard);

            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the Full Screen menu entry is selected.
        /// </summary>
        private void FullScreenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The new value is applied to the window at once through the game; it is written to
            // storage only when the screen is cancelled.
            options.Data.FullScreenToggle = !options.Data.FullScreenToggle;

            AstraliaGame game = (AstraliaGame)ScreenManager.Game;
            game.ApplyGraphicsOptions();
        }

        /// <summary>
        /// Event handler for when the Credits menu entry is selected.
        /// </summary>
        private void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Read fresh from the content folder each time Credits is chosen; a missing file
            // throws out of this handler.
            FileStream fs = File.OpenRead(ScreenManager.Game.Content.RootDirectory + "/Credits.xml");
            StreamReader reader = new StreamReader(fs);

            string markup = reader.ReadToEnd();
            // Closing the reader also closes the underlying file stream.
            reader.Close();

            AstraliaMarkupTextScreen screen = new AstraliaMarkupTextScreen(markup, false, false);
            ScreenManager.AddScreen(screen, e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Difficulty menu entry is selected.
        /// </summary>
        private void DifficultyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Cycles through the difficulty values and wraps from Hard, the last value, back to
            // Normal, the first.
            options.Data.Difficulty++;

            if (options.Data.Difficulty > DifficultyMode.Hard)
                options.Data.Difficulty = DifficultyMode.Normal;
        }

        /// <summary>
        /// Event handler for when the Bloom menu entry is selected.
        /// </summary>
        private void BloomMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            options.Data.BloomToggle = !options.Data.BloomToggle;
        }

        /// <summary>
        /// Event handler for when the Music menu entry is selected.
        /// </summary>
        private void MusicMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            options.Data.MusicToggle = !options.Data.MusicToggle;

            Xact3DAudioManager audioManager = ScreenManager.Game.Services.Get<Xact3DAudioManager>();
            // The flag is set before play or stop so the audio manager sees the new state.
            audioManager.IsMusicOn = options.Data.MusicToggle;

            if (!options.Data.MusicToggle)
            {
                audioManager.StopMusic();
            }
            else
            {
                // Turning music back on always starts this track, not whatever cue was playing
                // before.
                audioManager.PlayMusic("AstraliaLoop");
            }
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        private void SetMenuEntryText()
        {            
            // Enum values are shown by their names, e.g. "Difficulty: Normal".
            difficultyMenuEntry.Text = "Difficulty: " + options.Data.Difficulty;
            // The stored flag means hide, so the label is inverted: false shows "yes".
            shortcutsMenuEntry.Text = "Display Shortcuts: " + (options.Data.HideShortcutsToggle ? "no" : "yes");
            changeControllerMenuEntry.Text = "Controller: " + options.Data.ControllerMode;
            fullScreenMenuEntry.Text = "Full Screen:" + (options.Data.FullScreenToggle ? "yes" : "no");
            bloomMenuEntry.Text = "Bloom Effect: " + (options.Data.BloomToggle ? "on" : "off");
            musicMenuEntry.Text = "Music: " + (options.Data.MusicToggle ? "on" : "off");
        }

        #endregion

        #region Update and Draw

        public override void  Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Refreshed every frame because several handlers change options without updating the
            // labels themselves.
            SetMenuEntryText();
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Updates the locations of the menu entries, centering each entry horizontally and animating transitions.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // Entries start 220 pixels down and stack by each entry's own height.
            Vector2 position = new Vector2(0f, 220f);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // Centres each entry: on an 800-wide viewport a 200-wide entry sits at x = 300.
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - menuEntry.GetWidth(this) / 2;

                if (ScreenState == ScreenState.TransitionOn)
                {
                    // Entries slide in from the left and slide out to the right, twice as far,
                    // scaled by the squared transition position.
                    position.X -= transitionOffset * 256;
                }
                else
                {
                    position.X += transitionOffset * 512;
                }

                // Set the entry's position
                menuEntry.Position = position;

                // Move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this);
            }
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draw the menu entries
            base.Draw(gameTime);
        }
        #endregion

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Settings are saved only when leaving the screen, so every change made here is
            // written to storage at once.
            options.Save(ScreenManager.Game.Services.Get<SaveDevice>());
            base.OnCancel(playerIndex);
        }
    }
    #endregion
}
