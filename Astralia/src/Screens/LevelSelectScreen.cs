/*
 * Builds one menu entry for each Levels/LevelN.xml file found on disk, counting up from 1, and
 * adds a final Go Back entry. The playing history in the profile sets each entry's icon (next,
 * completed or locked) and which entry starts selected. Picking an entry at or below the next
 * level stores it as the profile's current level, saves the profile and pushes a story screen for
 * that file. UpdateMenuEntryLocations lays the level entries out in columns and pins the last
 * entry apart from them, so Go Back must stay last in MenuEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Astralia;
using Astralia.GameStates;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;

namespace Astralia.Screens
{
    /// <summary>
    /// The level selection menu screen.
    /// </summary>
    public class LevelSelectScreen : AstraliaMenuScreen
    {
        /// <summary>
        /// One past the key of the last completed history entry that is found, or 1; EntrySelected
        /// ignores any level above it.
        /// </summary>
        private int nextLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelSelectScreen"/> class.
        /// </summary>
        public LevelSelectScreen()
            : base("Select a level to continue playing")
        {
            // Five level entries go in a column before layout starts the next column.
            ColumnSize = 5;
        }

        #region Overrides

        public override void LoadContent()
        {
            base.LoadContent();

            Profile profile = this.ScreenManager.Game.Services.Get<Profile>();

            ContentManager content = ScreenManager.Game.Content;

            Texture2D nextLevelIcon = content.Load<Texture2D>("Textures/HudIconNextLevel");
            Texture2D lockIcon = content.Load<Texture2D>("Textures/HudIconLockedLevel");
            Texture2D completeIcon = content.Load<Texture2D>("Textures/HudIconCompletetedLevel");

            // When no entry is completed, LastOrDefault returns a default pair whose key is 0, and
            // the next line treats that like an empty history.
            KeyValuePair<int, HistoryEntry> lastCompleteLevel = profile.Data.PlayingHistory.LastOrDefault(entry => entry.Value.Completed);
            // If the last completed entry found has key 4, nextLevel is 5; an empty history or no
            // completed entry gives 1.
            this.nextLevel = profile.Data.PlayingHistory.Count == 0 || lastCompleteLevel.Key == 0 ? 1 : lastCompleteLevel.Key + 1;

            int level = 1;

            // The loop stops at the first missing LevelN.xml, so levels must be numbered with no
            // gaps; a gap hides every later file.
            while (true)
            {
                string levelPath = string.Concat(content.RootDirectory, "/Levels/Level", level, ".xml");

                if (!System.IO.File.Exists(levelPath))
                    break;

                string legend = "";
                Texture2D statusIcon;

                // This check comes first, so the next level gets the next icon even if its history
                // says it is completed.
                if (level == this.nextLevel)
                {
                    // Next
                    statusIcon = nextLevelIcon;
                }
                else if (profile.Data.PlayingHistory.ContainsKey(level) && profile.Data.PlayingHistory[level].Completed)
                {
                    // Completed
                    statusIcon = completeIcon;
                }
                else
                {
                    // Locked
                    statusIcon = lockIcon;
                }

                // UserData carries the level number, which EntrySelected reads back from the
                // sender.
                var entry = new LevelSelectMenuEntry("Level " + level, statusIcon)
                {
                    UserData = level
                };
                entry.Legend = legend;
                entry.Selected += this.EntrySelected;

                // Only levels below nextLevel that have a history entry get a date line; Draw
                // shows the legend only for the selected entry.
                if (level < nextLevel && profile.Data.PlayingHistory.ContainsKey(level))
                {
                    HistoryEntry history = profile.Data.PlayingHistory[level];
                    entry.Legend += "\nLast Completed: " + history.Date;
                }

                this.MenuEntries.Add(entry);

                ++level;
            }

            // Entries are zero-based, so nextLevel 5 selects index 4, which holds Level 5.
            this.selectedEntry = nextLevel - 1;

            // When every level is done, with files 1–6 and nextLevel 7, the loop leaves level at 7
            // and index 6 is where Go Back will go, so selection steps back to index 5, Level 6.
            if (this.selectedEntry == level - 1)
                this.selectedEntry = level - 2;

            // Go Back is added last, because the layout code treats the final entry as this one.
            AstraliaMenuEntry cancel = new AstraliaMenuEntry("Go Back");
            cancel.Selected += this.OnCancel;
            this.MenuEntries.Add(cancel);

            Options options = this.ScreenManager.Game.Services.Get<Options>();
            this.MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method for event Selected: when a level entry is selected.
        /// </summary>
        private void EntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The cast needs UserData to hold the boxed int set in LoadContent; the Go Back entry
            // never reaches this handler.
            int level = (int) ((AstraliaMenuEntry)sender).UserData;

            // Next level is locked
            if (level > this.nextLevel)
                return;

            string levelPath = string.Concat(this.ScreenManager.Game.Content.RootDirectory, "/Levels/Level", level, ".xml");

            Profile profile = this.ScreenManager.Game.Services.Get<Profile>();
            // Storing the level lets LevelLoseScreen's Retry rebuild the same path from
            // CurrentLevel.
            profile.Data.CurrentLevel = level;
            profile.Save(this.ScreenManager.Game.Services.Get<SaveDevice>());

            this.ScreenManager.AddScreen(new AstraliaStoryScreen(levelPath), e.PlayerIndex);
        }

        protected override void UpdateMenuEntryLocations()
        {
            // Columns start at (360, 190) and are 370 pixels apart.
            Vector2 position = new Vector2(360, 190);

            // Update each nested MenuEntry object.
            for (int i = 0; i < this.menuEntries.Count - 1; i++)
	        {
                // The loop stops before the last entry, Go Back, which is placed on its own below.
                var menuEntry = this.menuEntries[i];

                // With ColumnSize 5, indices 0–4 fill the first column, and index 5 moves X to 730
                // and resets Y to 190.
                if (i % this.ColumnSize == 0 && i > 0)
                {
                    position.X = position.X + 370;
                    position.Y = 190;
                }

                menuEntry.Position = position;
                // Each entry sits below the previous one, lowered by that entry's own height.
                position.Y += menuEntry.GetHeight(this);
            }

            // Go Back is pinned at (1050, 660), however many columns there are.
            menuEntries[menuEntries.Count - 1].Position = new Vector2(1050, 660);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// A nested entry class used in this Menu.
        /// </summary>
        private class LevelSelectMenuEntry : AstraliaMenuEntry
        {
            #region Initialization

            /// <summary>
            /// Initializes a new instance of the <see cref="LevelSelectMenuEntry"/> class.
            /// </summary>
            /// <param name="s">The s.</param>
            public LevelSelectMenuEntry(string s, Texture2D levelIcon)
                : base(s, levelIcon, "")
            {
            }

            #endregion


            #region Public Methods

            /// <summary>
            /// Draws this entry in a given screen.
            /// </summary>
            /// <param name="screen">The screen.</param>
            /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
            /// <param name="gameTime">The game time.</param>
            public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
            {
                ScreenManager manager = screen.ScreenManager;
                SpriteBatch batch = manager.SpriteBatch;
                SpriteFont font = manager.Font;

                double time = gameTime.TotalGameTime.TotalSeconds;
                // Adding 1 moves the sine into 0 to 2; 6 rad/s is about 0.95 pulses a second.
                float pulsate = (float)(Math.Sin(time * 6.0) + 1.0);
                // With selectionFade at 1, the text scale swings between 1 and 1.03.
                float scale = 1 + pulsate * 0.015f * selectionFade;
                               

                // The origin at the icon's vertical middle makes position its left edge, centred
                // vertically.
                Vector2 origin = new Vector2(0, texture.Height / 2f);
                batch.Draw(texture, position, null, Color.White, 0,
                    origin, 1, SpriteEffects.None, 0);

                origin = new Vector2(0, font.LineSpacing / 2f);
                // Unselected text is green, and multiplying by TransitionAlpha fades it with the
                // screen transition.
                Color color = isSelected ? Color.White : new Color(0, 230, 57);
                color *= screen.TransitionAlpha;

                // The label starts 10 pixels right of the icon.
                Vector2 offsetPosition = new Vector2(texture.Width + 10, 0);
                batch.DrawString(font, text, position + offsetPosition, color, 0, origin, scale, SpriteEffects.None, 0);

                if (Legend != null)
                {
                    if (isSelected)
                    { 
                        // The selected entry's legend is drawn at a fixed spot, (440, 600), at 0.9
                        // scale in the same colour.
                        batch.DrawString(font, Legend, new Vector2(440, 600), color, 0, origin, 0.9f, SpriteEffects.None, 0);
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
