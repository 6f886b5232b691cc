using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Astralia.Screens;
using EasyStorage;
using Microsoft.Xna.Framework;
using Toolkit.GameStates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Astralia.Tests
{
    /// <summary>
    /// MonoGame only accepts graphics calls on the thread that made the game, so every test that
    /// draws hands its work to this one thread. It owns the program itself, an AstraliaGame
    /// started as Program starts it and run until its main menu is up, in a 1280x720 window
    /// (under Xvfb).
    /// Its saves go to a new temporary folder, where the options start windowed: under Xvfb
    /// there is no window manager to make a window full screen.
    /// </summary>
    public static class GameThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static AstraliaGame game;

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

        public static void Run(Action<AstraliaGame> action)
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
                            StartGame();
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

        private static void StartGame()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var saveDevice = new SharedSaveDevice();
            saveDevice.PromptForDevice();
            saveDevice.Update(null);
            var options = new Options();
            options.Data.FullScreenToggle = false;
            options.Save(saveDevice);

            game = new AstraliaGame();
            // The first frames load the content and put up the menu over its video.
            while (!game.Components.OfType<ScreenManager>().Single().GetScreens().OfType<MainMenuScreen>().Any())
            {
                game.RunOneFrame();
            }
        }
    }
}
