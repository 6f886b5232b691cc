/*
 * Runs one level as a screen: it creates a Gameplay for the level on load, advances and draws it
 * each frame while the screen is active, and pauses audio effects and rumble while it is not. A
 * pause input or a lost gamepad pushes a shared message box whose buttons resume, retry the
 * profile's current level or go back to the main menu. Once the game is won or lost, a five-second
 * timer runs before the win or lose screen is added.
 */
using System;
using Astralia.GameStates;
using Astralia.Gleed2D;
using Toolkit;
using Toolkit.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using EasyStorage;



namespace Astralia.Screens
{
    public class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Built once in the constructor and added again on every pause, so each pause shows this
        /// same instance.
        /// </summary>
        private readonly AstraliaMessageScreen confirmExitMessageBox;
        private readonly Level level;
        private Xact3DAudioManager audioManager;
        /// <summary>
        /// Null until the game state is first seen as won or lost; it is then created once and
        /// never reset on this screen.
        /// </summary>
        Timer endTimer;
        private Gameplay gameplay;
        /// <summary>
        /// Darkening used while another screen covers this one, kept between 0 and 1 and halved
        /// when drawn.
        /// </summary>
        private float pauseAlpha;

        public GameplayScreen(Level level)
        {
            this.level = level;
            confirmExitMessageBox = new AstraliaMessageScreen("Game Paused",
                "Keep Playing", OnMessageGoBack, "Exit", OnMessageExit);
            // The pause box offers these three choices in this order, each tied to a handler in
            // the region at the end of the class.
            confirmExitMessageBox = new AstraliaMessageScreen("Game Paused", false,
                new Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>("Keep Playing", OnMessageGoBack),
                new Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>("Retry", OnMessageRetry),
                new Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>("Exit", OnMessageExit));
        }

        public override void LoadContent()
        {
            // The audio manager must already be registered in the game's services, since Update
            // uses it with no null check.
            audioManager = ScreenManager.Game.Services.Get<Xact3DAudioManager>();
            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0);
            gameplay = new Gameplay(this, level);
            gameplay.LoadContent();
            // Resetting elapsed time after loading keeps the load time out of the next frame's
            // ElapsedGameTime, which Update passes on to gameplay.
            ScreenManager.Game.ResetElapsedTime();
            ScreenManager.Game.IsMouseVisible = false;

        }

        public override void UnloadContent()
        {
            gameplay.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
            bool coveredByOtherScreen)
        {
            // Passes false for the covered flag, so the base class treats the screen as uncovered;
            // the real flag only drives pauseAlpha below.
            base.Update(gameTime, otherScreenHasFocus, false);
            // pauseAlpha moves 1/32 per update, so going from clear to fully covered, or back,
            // takes 32 updates.
            if (coveredByOtherScreen)
                pauseAlpha = Math.Min(pauseAlpha + 1f/32, 1);
            else
                pauseAlpha = Math.Max(pauseAlpha - 1f/32, 0);

            if (IsActive)
            {
                if (audioManager.IsPaused)
                    audioManager.ResumeEffects();

                float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                gameplay.Update(elapsedTime);

                var gameState = gameplay.GameState;

                // Check the current state of the game and move to the next screen
                // after some time, which allows more actions
                if (endTimer == null)
                {
                    // Only the first won or lost state creates the timer; later updates keep
                    // advancing that same timer.
                    if (gameState == GameState.GameWon || gameState == GameState.GameLost)
                        endTimer = new Timer(5.0f);
                }
                if (endTimer != null)
                {
                    // The timer only advances while the screen is active, so time behind the pause
                    // box does not count toward the five seconds.
                    endTimer.Update(elapsedTime);
                    if (endTimer.IsReady)
                    {
                        // ControllingPlayer.Value throws when the screen has no controlling
                        // player, so this screen must be added with one.
                        gameplay.Rumble.Stop(ControllingPlayer.Value);
                        if (gameState == GameState.GameWon)
                            ScreenManager.AddScreen(new LevelWinScreen(), ControllingPlayer);
                        else if (gameState == GameState.GameLost)
                            ScreenManager.AddScreen(new LevelLoseScreen(), ControllingPlayer);
                        
                    }
                }
            }
            else
            {
                // While inactive, audio effects are paused and rumble stopped; the active branch
                // resumes effects on its next update.
                audioManager.PauseEffects();
                gameplay.Rumble.Stop(ControllingPlayer.Value);

            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            float elapsedTime = (float) gameTime.ElapsedGameTime.TotalSeconds;
            // Needs a controlling player for the same reason as Update; the index picks this
            // player's pad state.
            int playerIndex = (int) ControllingPlayer.Value;
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];

            // True only when the pad was connected on the last check and is not now, so a pad that
            // was never plugged in does not keep pausing the game.
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];


            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(confirmExitMessageBox, ControllingPlayer);
            }
            else
            {
                // Gameplay input is skipped on the frame the pause box is added and while any
                // other screen has focus.
                if (IsActive)
                    gameplay.HandleInput(input, ControllingPlayer, elapsedTime);
            }


        }

        public override void Draw(GameTime gameTime)
        {
            float elapsedTime = (float) gameTime.ElapsedGameTime.TotalSeconds;
            ScreenManager.GraphicsDevice.Clear(Color.CornflowerBlue);

            gameplay.Draw(elapsedTime);

            if (TransitionPosition > 0 || pauseAlpha > 0)
            {
                // With a finished transition (TransitionAlpha 1) and pauseAlpha 1 this gives
                // Lerp(0, 1, 0.5) = 0.5, a half-dark screen; with pauseAlpha 0 it is only the
                // transition fade 1 - TransitionAlpha.
                var alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha/2);
                ScreenManager.FadeBackBufferToBlack(alpha);
            }
        }


        #region message box response handlers

        private void OnMessageExit(object sender, PlayerIndexEventArgs e)
        {
            // Replaces the current screens, through the loading screen, with the menu video
            // background and the main menu.
            LoadingScreen.Load(ScreenManager, false, null,
                               new VideoBackgroundScreen("Video/MenuLoop"),
                               new MainMenuScreen());
        }

        private void OnMessageGoBack(object sender, PlayerIndexEventArgs e)
        {
            confirmExitMessageBox.ExitScreen();
        }

        private void OnMessageRetry(object sender, PlayerIndexEventArgs e)
        {
            var profile = ScreenManager.Game.Services.Get<Profile>();
            // With a content root of Content and CurrentLevel 3, the path is
            // Content/Levels/Level3.xml.
            string levelpath = ScreenManager.Game.Content.RootDirectory + "/Levels/Level" +
                               profile.Data.CurrentLevel + ".xml";
            // The profile is saved first, then the story screen for that level path is loaded
            // behind the menu video.
            profile.Save(ScreenManager.Game.Services.Get<SaveDevice>());
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new VideoBackgroundScreen("Video/MenuLoop"),
                               new AstraliaStoryScreen(levelpath));
        }

        #endregion
    }
}
