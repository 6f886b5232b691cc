/*
 * Shows the briefing for a mission before it starts. LoadContent loads the level file against the
 * shared prototype level and sprite sheet, then takes the menu title and the markup story text
 * from the level's custom properties. Its single "Continue" entry and cancelling both lead to
 * OnCancel, which hands the already loaded level to a new GameplayScreen through the loading
 * screen. Draw renders the compiled story text first and the menu on top of it.
 */
using Astralia.Gleed2D;
using Astralia.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Toolkit;
using Toolkit.GameStates;
using Microsoft.Xna.Framework.Input;

namespace Astralia.GameStates
{
    public class AstraliaStoryScreen : AstraliaMenuScreen
    {
        private readonly string levelFile;
        /// <summary>
        /// Loaded once in LoadContent and passed on unchanged to the gameplay screen, so the level
        /// file is not read a second time.
        /// </summary>
        private Level level;

        /// <summary>
        /// Story telling for the current game mission.
        /// </summary>
        private CompiledMarkup storyMarkup;

        public AstraliaStoryScreen(string levelFile)
            : base("")
        {
            this.levelFile = levelFile;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            var prototypes = ScreenManager.Game.Services.Get<Level>();
            var content = ScreenManager.Game.Content;
            var spriteSheet = content.Load<SpriteSheet>("SpriteSheet");

            this.level = Level.FromFile(levelFile, content, spriteSheet, prototypes);
            menuTitle = this.level.CustomProperties.GetCustomProperty<string>("Title");

            string text = this.level.GetCustomProperty<string>("Story");

            MarkupTextEngine mte = ScreenManager.Game.Services.Get<MarkupTextEngine>();
            storyMarkup = mte.Compile(text, 1080);

            var startEntry = new AstraliaMenuEntry("Continue");
            // Selecting Continue goes through the same path as backing out, so both start the
            // mission.
            startEntry.Selected += OnCancel;
            MenuEntries.Add(startEntry);

            var options = ScreenManager.Game.Services.Get<Options>();
            // The mouse is enabled only when the player's options select mouse-and-keyboard
            // control.
            MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
        }

        public override void UnloadContent()
        {
            var options = ScreenManager.Game.Services.Get<Options>();
            MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // The gameplay screen is queued before base.OnCancel handles this screen's own exit.
            LoadingScreen.Load(ScreenManager, true, playerIndex, new GameplayScreen(level));

            base.OnCancel(playerIndex);
        }

        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = ScreenManager.SpriteBatch;
            // The story is drawn in its own Begin/End batch, before base.Draw renders the menu
            // entries.
            spriteBatch.Begin();

            storyMarkup.Draw(spriteBatch, new Vector2(100, 120));

            spriteBatch.End();

            base.Draw(gameTime);
        }

        protected override void UpdateMenuEntryLocations()
        {
            // Entries are stacked downward from y = 660 at x = 1000; one entry 40 pixels high sits
            // at (1000, 660) and the next would start at (1000, 700).
            var position = new Vector2(0, 660);
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                var menuEntry = MenuEntries[i];

                position.X = 1000;
                menuEntry.Position = position;

                position.Y += menuEntry.GetHeight(this);
            }
        }
    }
}
