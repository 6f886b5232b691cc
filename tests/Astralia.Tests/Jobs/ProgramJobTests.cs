/*
 * Drives the whole program through ProgramRun and Gameplay.LevelRun on a game that GameThread.Run
 * supplies. Each run feeds key presses, a mouse state or a gamepad state and advances frames, and
 * the checks look at the top screen, the screen stack, and what the audio, options, profile and
 * save device hold afterwards. Menu entries are reached by counting Down and Up presses from the
 * selected entry. So the tests depend on the order of each menu's entries and on a menu keeping
 * its selection when a screen opened from it closes. Profile history that a test fills is emptied
 * again before it ends.
 */
using System.Linq;
using Astralia.GameStates;
using Astralia.Screens;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Toolkit;
using Toolkit.GameStates;
using Xunit;

namespace Astralia.Tests.Jobs
{
    /// <summary>
    /// The jobs of the program outside a level, reached from its main menu as a player does.
    /// </summary>
    public class ProgramJobTests
    {
        [Fact]
        public void TheMainMenuComesOverItsVideoWithMusic()
        {
            GameThread.Run(game =>
            {
                using (var run = new ProgramRun(game))
                {
                    // As at the start and on leaving a level; a level may have switched the music.
                    game.Services.Get<Xact3DAudioManager>().PlayMusic("BattleLoop");
                    run.ToMainMenu();
                    // GetScreens lists the stack bottom first, so the video drawn behind is at
                    // index 0 and the menu over it at index 1; the length check rules out any
                    // extra screen.
                    GameScreen[] screens = game.Components.OfType<ScreenManager>().Single().GetScreens();
                    Assert.IsType<VideoBackgroundScreen>(screens[0]);
                    Assert.IsType<MainMenuScreen>(screens[1]);
                    Assert.Equal(2, screens.Length);
                    // Reaching the menu replaces the "BattleLoop" cue set above, so the menu's own
                    // music plays whatever cue ran before.
                    Assert.Equal("AstraliaLoop", game.Services.Get<Xact3DAudioManager>().MusicCueName);
                }
            });
        }

        [Fact]
        public void ExitAsksFirstAndReturnToGameStays()
        {
            GameThread.Run(game =>
            {
                using (var run = new ProgramRun(game))
                {
                    run.ToMainMenu();
                    run.Press(Keys.Escape);
                    // Escape on the main menu opens a message screen instead of closing the
                    // program.
                    Assert.IsType<AstraliaMessageScreen>(run.Top);
                    // Enter on the message keeps the program running and brings the main menu back
                    // on top; RunUntil reports whether its condition came true, and its second
                    // argument bounds how long it runs.
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is MainMenuScreen, 1));
                }
            });
        }

        [Fact]
        public void InstructionsAndCreditsOpenFromTheMenus()
        {
            GameThread.Run(game =>
            {
                using (var run = new ProgramRun(game))
                {
                    run.ToMainMenu();
                    // From New Game, two Downs reach the third entry, Instructions; Showing
                    // matches a screen by its type name.
                    run.Press(Keys.Down, Keys.Down, Keys.Enter);
                    Assert.True(run.Showing("AstraliaMarkupTextScreen"));
                    run.Press(Keys.Escape);
                    Assert.True(run.RunUntil(() => run.Top is MainMenuScreen, 1));

                    // Options, then up past Go Back to Credits.
                    run.Press(Keys.Down, Keys.Enter);
                    // The main menu kept Instructions selected, so the single Down above lands on
                    // Options, the fourth entry, which the options test reaches with three Downs.
                    Assert.True(run.RunUntil(() => run.Top is OptionsMenuScreen, 1));
                    run.Press(Keys.Up, Keys.Up, Keys.Enter);
                    Assert.True(run.Showing("AstraliaMarkupTextScreen"));
                    run.Press(Keys.Escape);
                    // Escape from Credits returns to the options menu, not to the main menu.
                    Assert.True(run.RunUntil(() => run.Top is OptionsMenuScreen, 1));
                }
            });
        }

        [Fact]
        public void OptionsTakeEffectAtOnceAndAreSavedOnLeaving()
        {
            GameThread.Run(game =>
            {
                var audio = game.Services.Get<Xact3DAudioManager>();
                var saveDevice = game.Services.Get<SaveDevice>();
                using (var run = new ProgramRun(game))
                {
                    run.ToMainMenu();
                    run.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is OptionsMenuScreen, 1));
                    // Music, the sixth entry.
                    run.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                    // Enter on the music entry switches music off at once, so no cue is playing
                    // even before the menu closes.
                    Assert.False(audio.IsMusicOn);
                    Assert.Null(audio.MusicCueName);

                    run.Press(Keys.Escape);
                    // A fresh Options read from the save device shows that the toggle was written
                    // when Escape closed the menu.
                    var saved = new Options();
                    saved.Load(saveDevice);
                    Assert.False(saved.Data.MusicToggle);

                    run.RunUntil(() => run.Top is MainMenuScreen, 1);
                    // The main menu still has Options selected, so Enter alone reopens it.
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is OptionsMenuScreen, 1));
                    // The reopened menu starts on its first entry. The first Up wraps to Go Back,
                    // the eighth, then Credits, then Music, so Enter switches music back on and
                    // "AstraliaLoop" plays again.
                    run.Press(Keys.Up, Keys.Up, Keys.Up, Keys.Enter, Keys.Escape);
                    Assert.Equal("AstraliaLoop", audio.MusicCueName);
                }
            });
        }

        [Fact]
        public void NewGameTellsTheFirstStoryThenPlaysLevelOne()
        {
            GameThread.Run(game =>
            {
                var profile = game.Services.Get<Profile>();
                using (var run = new ProgramRun(game))
                {
                    run.ToMainMenu();
                    // A level other than 1 is set beforehand so that the check below proves New
                    // Game resets it.
                    profile.Data.CurrentLevel = 2;
                    run.Press(Keys.Enter);
                    Assert.Equal(1, profile.Data.CurrentLevel);
                    var story = Assert.IsType<AstraliaStoryScreen>(run.Top);

                    run.Press(Keys.Enter);
                    // Enter on the story starts the level, and the main menu is removed from the
                    // stack, not just covered.
                    Assert.True(run.RunUntil(() => run.Top is GameplayScreen, 2));
                    Assert.False(run.Showing("MainMenuScreen"));
                }
            });
        }

        [Fact]
        public void ContinueStartsTheNextLevelAndNotALockedOne()
        {
            GameThread.Run(game =>
            {
                var history = game.Services.Get<Profile>().Data.PlayingHistory;
                using (var run = new ProgramRun(game))
                {
                    run.ToMainMenu();
                    // Nothing done yet: level 1 is next and level 2 is locked.
                    history.Clear();
                    // Continue is the second entry.
                    run.Press(Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is LevelSelectScreen, 1));
                    // Down moves to the locked level 2, so Enter leaves the level select on top
                    // and tells no story.
                    run.Press(Keys.Down, Keys.Enter);
                    Assert.IsType<LevelSelectScreen>(run.Top);

                    // With level 1 done, level 2 is next and selected first.
                    history.Put(1, new HistoryEntry(System.DateTime.Now, "A", true));
                    run.ToMainMenu();
                    run.Press(Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is LevelSelectScreen, 1));
                    // With level 1 completed, the select opens on level 2, so Enter alone tells
                    // its story and makes it the current level.
                    run.Press(Keys.Enter);
                    Assert.IsType<AstraliaStoryScreen>(run.Top);
                    Assert.Equal(2, game.Services.Get<Profile>().Data.CurrentLevel);
                    history.Clear();
                }
            });
        }

        [Fact]
        public void ContinueChoosesALevelWithTheMouse()
        {
            GameThread.Run(game =>
            {
                var history = game.Services.Get<Profile>().Data.PlayingHistory;
                using (var run = new ProgramRun(game))
                {
                    // Level 2 is next and selected; the pointer picks the completed level 1 instead.
                    history.Put(1, new HistoryEntry(System.DateTime.Now, "A", true));
                    run.ToMainMenu();
                    run.Press(Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is LevelSelectScreen, 1));
                    // (370, 190) is given in the coordinates the screens are laid out in;
                    // ResolutionTransform maps it to the window pixels where the mouse must be to
                    // hit level 1.
                    Matrix toScreen = game.Components.OfType<ScreenManager>().Single().ResolutionTransform;
                    Vector2 levelOne = Vector2.Transform(new Vector2(370, 190), toScreen);
                    // MouseState takes the position, a scroll value of 0, then the left, middle,
                    // right and two extra buttons; only the left button is down.
                    run.Mouse = new MouseState((int) levelOne.X, (int) levelOne.Y, 0, ButtonState.Pressed, ButtonState.Released,
                                               ButtonState.Released, ButtonState.Released, ButtonState.Released);
                    // One frame is enough for the press to pick level 1 over the selected level 2
                    // and open its story.
                    run.Frame();
                    Assert.IsType<AstraliaStoryScreen>(run.Top);
                    Assert.Equal(1, game.Services.Get<Profile>().Data.CurrentLevel);
                    history.Clear();
                }
            });
        }

        [Fact]
        public void PauseKeepsPlayingRetriesOrLeavesTheLevel()
        {
            GameThread.Run(game =>
            {
                using (var run = new Gameplay.LevelRun(game, 1))
                {
                    run.Press(Keys.Enter);
                    run.Press(Keys.Escape);
                    Assert.IsType<AstraliaMessageScreen>(run.Top);
                    Vector2 position = run.Gameplay.Player.Position;
                    // Half a unit of running while paused leaves the player where it was, so the
                    // level does not update under the message.
                    run.Run(0.5f);
                    Assert.Equal(position, run.Gameplay.Player.Position);
                    // Enter takes the first pause entry and resumes the level.
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is GameplayScreen, 1));

                    // The second pause entry restarts the level, which begins again with its
                    // story.
                    run.Press(Keys.Escape, Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is AstraliaStoryScreen, 1));
                }
                using (var run = new Gameplay.LevelRun(game, 1))
                {
                    // The third pause entry leaves for the main menu, and the gameplay screen is
                    // removed, not kept beneath it.
                    run.Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is MainMenuScreen, 1));
                    Assert.False(run.Showing("GameplayScreen"));
                }
            });
        }

        [Fact]
        public void WithTheGamepadTheStickFliesTheShipAndAFires()
        {
            GameThread.Run(game =>
            {
                Options options = game.Services.Get<Options>();
                // GamePad is set only while the level is made and is put back right after. The
                // steering checked below therefore depends on the mode the level took at its
                // start, while the option itself ends on MouseAndKeyboard.
                options.Data.ControllerMode = ControllerMode.GamePad;
                using (var run = new Gameplay.LevelRun(game, 1))
                {
                    options.Data.ControllerMode = ControllerMode.MouseAndKeyboard;
                    run.Press(Keys.Enter);
                    Vector2 start = run.Gameplay.Player.Position;

                    // Left stick full right, right stick centred, both triggers released, and A
                    // held.
                    run.Pad = new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0, Buttons.A);
                    run.Run(1);
                    // One unit of running with the stick right moves the ship more than 100 along
                    // X while Y drifts at most 20 either way.
                    Assert.True(run.Gameplay.Player.Position.X > start.X + 100);
                    Assert.InRange(run.Gameplay.Player.Position.Y, start.Y - 20, start.Y + 20);
                    // Holding A fires, so the Bullets layer gains an item whose controller is a
                    // Projectile.
                    Assert.Contains(run.Level.GetLayerByName("Bullets").Items, item => item.Controller is Weapons.Projectile);
                }
            });
        }
    }
}
