/*
 * Saves and loads the options and profile through the save device, with the user data folder moved
 * to a fresh temporary folder. The constructor sets XDG_DATA_HOME before any device exists.
 * Dispose puts the old value back and deletes the folder. xUnit makes a new instance for each
 * test, so each test gets its own folder. StartGame repeats the program's start-up order, and
 * calling it twice stands for two runs that share the same saved files.
 */
using System;
using System.IO;
using EasyStorage;
using Microsoft.Xna.Framework;
using Toolkit.GameStates;
using Xunit;

namespace Astralia.Tests.Storage
{
    /// <summary>
    /// The save device keeps its files under the user's local data folder, which these tests move
    /// to a temporary folder through XDG_DATA_HOME.
    /// </summary>
    public sealed class OptionsAndProfileStorageTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path. Dispose checks that the folder exists, because a test
        /// that saves nothing may never create it.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// This may be null when the variable was unset; setting null back in Dispose removes the
        /// variable again.
        /// </summary>
        private readonly string previousDataFolder = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public OptionsAndProfileStorageTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataFolder);
            if (Directory.Exists(dataFolder))
            {
                Directory.Delete(dataFolder, true);
            }
        }

        /// <summary>
        /// A start of the program as far as its saves go: a save device chosen, then the options
        /// and profile loaded from it.
        /// </summary>
        private static GameServiceContainer StartGame()
        {
            // The prompt and one Update happen before the device goes into the container. The
            // options then load before the profile, each reading from that same device.
            var services = new GameServiceContainer();
            var saveDevice = new SharedSaveDevice();
            saveDevice.PromptForDevice();
            saveDevice.Update(null);
            services.Add<SaveDevice>(saveDevice);
            var options = new Options();
            options.Load(saveDevice);
            services.Add(options);
            var profile = new Profile();
            profile.Load(saveDevice);
            services.Add(profile);
            return services;
        }

        [Fact]
        public void TheProgramStartsWithTheOptionsAndProfileItSaved()
        {
            // The test program saved windowed options before it was made.
            GameThread.Run(game =>
            {
                // The values are read from the running game's own services, not from a container
                // built by StartGame.
                Assert.False(game.Services.Get<Options>().Data.FullScreenToggle);
                Assert.NotNull(game.Services.Get<Profile>().Data.PlayingHistory);
                Assert.True(game.Services.Get<SaveDevice>().IsReady);
            });
        }

        [Fact]
        public void TheNextStartLoadsTheSavedOptionsAndProfile()
        {
            // The folder is empty at this point, so the first run loads defaults.
            GameServiceContainer firstRun = StartGame();
            var device = firstRun.Get<SaveDevice>();
            var options = firstRun.Get<Options>();
            // Without saved files the defaults hold.
            Assert.True(options.Data.BloomToggle && options.Data.MusicToggle && options.Data.FullScreenToggle);
            Assert.Equal(ControllerMode.MouseAndKeyboard, options.Data.ControllerMode);
            // Every changed value differs from its default, so a reload that fell back to defaults
            // would fail the comparison.
            options.Data.MusicToggle = false;
            options.Data.FullScreenToggle = false;
            options.Data.ControllerMode = ControllerMode.GamePad;
            options.Data.Difficulty = DifficultyMode.Hard;
            options.Save(device);
            var profile = firstRun.Get<Profile>();
            Assert.Empty(profile.Data.PlayingHistory);
            var date = new DateTime(2012, 3, 4, 5, 6, 7);
            profile.Data.CurrentLevel = 3;
            // Key 1 is put twice, and the later entry "A" replaces "C". The keys go in as 2 and
            // then 1, but they come back loaded as 1, 2.
            profile.Data.PlayingHistory.Put(2, new HistoryEntry(date, "B", true));
            profile.Data.PlayingHistory.Put(1, new HistoryEntry(date, "C", false));
            profile.Data.PlayingHistory.Put(1, new HistoryEntry(date, "A", true));
            profile.Save(device);

            // A new device and new options and profile objects read the files that the first run
            // saved.
            GameServiceContainer nextRun = StartGame();
            // The whole options data is compared at once, so every field must survive the round
            // trip.
            Assert.Equal(options.Data, nextRun.Get<Options>().Data);
            var loaded = nextRun.Get<Profile>();
            Assert.Equal(3, loaded.Data.CurrentLevel);
            Assert.Equal(new[] { 1, 2 }, loaded.Data.PlayingHistory.Keys);
            Assert.Equal(new HistoryEntry(date, "A", true), loaded.Data.PlayingHistory[1]);
            Assert.Equal(new HistoryEntry(date, "B", true), loaded.Data.PlayingHistory[2]);
        }
    }
}
