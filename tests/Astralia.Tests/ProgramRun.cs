using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Astralia.Screens;
using Toolkit.GameStates;

namespace Astralia.Tests
{
    /// <summary>
    /// The program's own ScreenManager, stepped one 1/60 s frame at a time with the keys and mouse
    /// the test chooses. Disposing takes off every screen the run put up, and when the screens
    /// that were up have left, it brings back the main menu as the program does.
    /// </summary>
    internal class ProgramRun : IDisposable
    {
        private static readonly TimeSpan frameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        protected readonly ScreenManager Manager;
        private readonly GameScreen[] screensBefore;
        private readonly InputState input = new InputState();
        private TimeSpan total;
        private int frames;

        public ProgramRun(AstraliaGame game)
        {
            Game = game;
            Manager = game.Components.OfType<ScreenManager>().Single();
            screensBefore = Manager.GetScreens();
        }

        public AstraliaGame Game { get; private set; }

        public MouseState Mouse { get; set; }

        /// <summary>
        /// The state of player one's gamepad; none is connected unless a test sets one.
        /// </summary>
        public GamePadState Pad { get; set; }

        /// <summary>
        /// The screen that has the input.
        /// </summary>
        public GameScreen Top
        {
            get { return Manager.GetScreens().Last(); }
        }

        /// <summary>
        /// Whether a screen of this class (some screens are internal) is up.
        /// </summary>
        public bool Showing(string screenClass)
        {
            return Manager.GetScreens().Any(screen => screen.GetType().Name == screenClass);
        }

        public void Frame(params Keys[] keys)
        {
            // As the game's own tick: among other things this takes back finished sounds.
            FrameworkDispatcher.Update();
            input.Update();
            input.CurrentKeyboardStates[0] = new KeyboardState(keys);
            input.CurrentGamePadStates[0] = Pad;
            input.CurrentMouseState = Mouse;
            total += frameTime;
            var gameTime = new GameTime(total, frameTime);
            Manager.Update(gameTime, input);
            // Drawing every frame would only slow the run; every half second shows the draw paths.
            if (frames++ % 30 == 0)
            {
                Manager.Draw(gameTime);
            }
        }

        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Frame(key);
                Frame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most the given simulated time.
        /// </summary>
        public bool RunUntil(Func<bool> condition, float seconds)
        {
            for (int i = 0; i < seconds * 60; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        public void Run(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        public virtual void Dispose()
        {
            foreach (GameScreen screen in Manager.GetScreens().Except(screensBefore))
            {
                Manager.RemoveScreen(screen);
            }
            // Screens that left are not put back: the program, too, makes a new menu each time.
            if (screensBefore.Except(Manager.GetScreens()).Any())
            {
                ToMainMenu();
            }
            FrameworkDispatcher.Update();
        }

        /// <summary>
        /// Leaves whatever is up for a new main menu over its video, as the program does when a
        /// level is left, with the first entry selected.
        /// </summary>
        public void ToMainMenu()
        {
            LoadingScreen.Load(Manager, false, null, new VideoBackgroundScreen("Video/MenuLoop"), new MainMenuScreen());
            RunUntil(() => Top is MainMenuScreen, 1);
        }
    }
}
