using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Toolkit.GameStates;

namespace Astralia.Tests.Screens
{
    /// <summary>
    /// A ScreenManager on the shared test game, stepped one frame at a time with input states
    /// that the test chooses. Each frame lasts a second, so every transition ends within it.
    /// </summary>
    internal sealed class ScreenDriver : IDisposable
    {
        public readonly ScreenManager Manager;
        public readonly InputState Input = new InputState();
        public readonly Options Options = new Options();
        public MouseState Mouse;
        private readonly Game game;
        private readonly List<Action> restore = new List<Action>();
        private TimeSpan total;

        public ScreenDriver(Game game)
        {
            this.game = game;
            game.Content.RootDirectory = "Content";
            Use(Options);
            Manager = new ScreenManager(game);
            Manager.Initialize();
        }

        /// <summary>
        /// Registers the service on the shared game until the driver is disposed.
        /// </summary>
        public void Use<T>(T service)
        {
            object previous = game.Services.GetService(typeof(T));
            game.Services.RemoveService(typeof(T));
            game.Services.AddService(typeof(T), service);
            restore.Add(() =>
            {
                game.Services.RemoveService(typeof(T));
                if (previous != null)
                {
                    game.Services.AddService(typeof(T), previous);
                }
            });
        }

        public void Dispose()
        {
            restore.ForEach(action => action());
        }

        /// <summary>
        /// Runs one update and draw with these keys down on the keyboard.
        /// </summary>
        public void Frame(params Keys[] keys)
        {
            Frame(PlayerIndex.One, new GamePadState(), keys);
        }

        public void Frame(PlayerIndex padIndex, GamePadState pad, params Keys[] keys)
        {
            Input.Update();
            Input.CurrentKeyboardStates[0] = new KeyboardState(keys);
            Input.CurrentGamePadStates[(int) padIndex] = pad;
            Input.CurrentMouseState = Mouse;
            total += TimeSpan.FromSeconds(1);
            var gameTime = new GameTime(total, TimeSpan.FromSeconds(1));
            Manager.Update(gameTime, Input);
            Manager.Draw(gameTime);
        }

        /// <summary>
        /// Presses and releases the keys.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            Frame(keys);
            Frame();
        }

        public void Press(PlayerIndex padIndex, Buttons button)
        {
            Frame(padIndex, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button));
            Frame();
        }

        public static global::Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>> Entry(string text, EventHandler<PlayerIndexEventArgs> handler)
        {
            return new global::Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>(text, handler);
        }

        /// <summary>
        /// A handler that writes down the chosen entry's text and the player who chose it.
        /// </summary>
        public static EventHandler<PlayerIndexEventArgs> Recorder(List<string> chosen)
        {
            return (sender, e) => chosen.Add(((MenuEntry) sender).Text + " " + e.PlayerIndex);
        }
    }
}
