using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Astralia.Tests
{
    /// <summary>
    /// MonoGame only accepts graphics calls on the thread that made the game, so every test that
    /// draws hands its work to this one thread, which owns a 1280x720 game window (under Xvfb).
    /// </summary>
    public static class GameThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static Game game;

        static GameThread()
        {
            var thread = new Thread(Loop) { IsBackground = true, Name = "Game" };
            thread.Start();
        }

        private static void Loop()
        {
            foreach (Action action in work.GetConsumingEnumerable())
            {
                action();
            }
        }

        public static void Run(Action<Game> action)
        {
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        if (game == null)
                        {
                            game = new Game();
                            new GraphicsDeviceManager(game) { PreferredBackBufferWidth = 1280, PreferredBackBufferHeight = 720 };
                            game.RunOneFrame();
                        }
                        action(game);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
