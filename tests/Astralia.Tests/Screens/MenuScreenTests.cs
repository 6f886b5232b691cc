/*
 * Drives message boxes and the screen manager through ScreenDriver, which runs inside
 * GameThread.Run, advances the manager with Frame, and feeds input through Press and its Mouse
 * property. ProbeScreen counts how often the manager loads, unloads, updates the input of and
 * draws it. ProbeBox records each chosen entry as its text followed by the choosing player, such
 * as "C One". The tests add screens, run frames, then check the recorded choices, the counters and
 * the manager's screen list. The last test builds an InputState by hand and needs no game.
 */
using System.Collections.Generic;
using Astralia.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Toolkit.GameStates;
using Xunit;

namespace Astralia.Tests.Screens
{
    public class MenuScreenTests
    {
        /// <summary>
        /// Counts what the screen manager does to it.
        /// </summary>
        private sealed class ProbeScreen : GameScreen
        {
            /// <summary>
            /// Each counter is raised by the override of the same name. The tests compare them
            /// between frames.
            /// </summary>
            public int Loads, Unloads, Inputs, Draws;

            public override void LoadContent() { Loads++; }
            public override void UnloadContent() { Unloads++; }
            public override void HandleInput(InputState input, GameTime gameTime) { Inputs++; }
            public override void Draw(GameTime gameTime) { Draws++; }
        }

        /// <summary>
        /// A box with the entries A, B and C that records which is chosen, and by whom.
        /// </summary>
        private sealed class ProbeBox : AstraliaMessageScreen
        {
            public readonly List<string> Chosen;

            /// <summary>
            /// All three entries append to the one shared list, so the order of strings in it is
            /// the order of choices.
            /// </summary>
            public ProbeBox(List<string> chosen)
                : base("Pick one", false, ScreenDriver.Entry("A", ScreenDriver.Recorder(chosen)),
                       ScreenDriver.Entry("B", ScreenDriver.Recorder(chosen)), ScreenDriver.Entry("C", ScreenDriver.Recorder(chosen)))
            {
                Chosen = chosen;
            }

            /// <summary>
            /// Exposes MenuEntries so tests can read where each entry was placed.
            /// </summary>
            public IList<MenuEntry> Entries
            {
                get { return MenuEntries; }
            }
        }

        [Fact]
        public void KeysAndPadMoveTheSelectionWithWrappingAndSelectRaisesTheEntry()
        {
            GameThread.Run(game =>
            {
                using (var driver = new ScreenDriver(game))
                {
                    var box = new ProbeBox(new List<string>());
                    driver.Manager.AddScreen(box, null);
                    // One frame runs before any input is sent.
                    driver.Frame();

                    // The selection starts on A. Up wraps round to C and Enter picks it for player
                    // One. Down wraps back to A and Space picks it. Player Three's pad then moves
                    // down to B and A picks it, recorded as "B Three".
                    driver.Press(Keys.Up);
                    driver.Press(Keys.Enter);
                    driver.Press(Keys.Down);
                    driver.Press(Keys.Space);
                    driver.Press(PlayerIndex.Three, Buttons.DPadDown);
                    driver.Press(PlayerIndex.Three, Buttons.A);

                    Assert.Equal(new[] { "C One", "A One", "B Three" }, box.Chosen);
                }
            });
        }

        [Fact]
        public void MouseHoverSelectsAndClickActivatesTheEntryUnderThePointer()
        {
            GameThread.Run(game =>
            {
                using (var driver = new ScreenDriver(game))
                {
                    var box = new ProbeBox(new List<string>());
                    driver.Manager.AddScreen(box, null);
                    driver.Frame();

                    // Text is centred on the entry's Y, so the top of B's line lies above B.Position.
                    int halfLine = driver.Manager.Font.LineSpacing / 2;
                    // The pointer sits 3 pixels below the top of B's line with the left button
                    // pressed, so this frame activates B, recorded as player One.
                    Vector2 b = box.Entries[1].Position;
                    driver.Mouse = new MouseState((int) b.X + 5, (int) b.Y - halfLine + 3, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                    driver.Frame();
                    Vector2 c = box.Entries[2].Position;
                    // The pointer sits 3 pixels above the bottom of C's line with the button
                    // released. This only moves the selection to C, so the Enter below is what
                    // picks it.
                    driver.Mouse = new MouseState((int) c.X + 5, (int) c.Y + halfLine - 3, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                    driver.Frame();
                    driver.Press(Keys.Enter);

                    Assert.Equal(new[] { "B One", "C One" }, box.Chosen);
                }
            });
        }

        [Fact]
        public void CancelLeavesTheBoxAndTheSameBoxWorksWhenAddedAgain()
        {
            GameThread.Run(game =>
            {
                using (var driver = new ScreenDriver(game))
                {
                    int stays = 0;
                    AstraliaMessageScreen box = null;
                    // The first entry's handler counts the stay and exits the box itself. The
                    // second entry fails the test if chosen.
                    box = new AstraliaMessageScreen("Really, really exit?",
                        "Return to Game", (s, e) => { stays++; box.ExitScreen(); },
                        "Exit", (s, e) => Assert.Fail("exit chosen"), false);
                    var below = new ProbeScreen();
                    driver.Manager.AddScreen(below, null);
                    driver.Manager.AddScreen(box, null);
                    driver.Frame();

                    // Escape removes the box without running either handler: stays is still 0
                    // here, since the first round below ends with it at 1.
                    driver.Press(Keys.Escape);
                    driver.Frame();
                    Assert.Equal(new GameScreen[] { below }, driver.Manager.GetScreens());

                    // The same instance is added again twice. Each time, Enter picks the first
                    // entry, its handler exits the box, and only the screen below remains.
                    for (int round = 1; round <= 2; round++)
                    {
                        driver.Manager.AddScreen(box, null);
                        driver.Frame();
                        driver.Press(Keys.Enter);
                        driver.Frame();
                        Assert.Equal(round, stays);
                        Assert.Equal(new GameScreen[] { below }, driver.Manager.GetScreens());
                    }
                }
            });
        }

        [Fact]
        public void APopupLeavesTheScreenBelowDrawnButWithoutInputWhileABoxCoversIt()
        {
            GameThread.Run(game =>
            {
                using (var driver = new ScreenDriver(game))
                {
                    var chosen = new List<string>();
                    var below = new ProbeScreen();
                    var popup = new AstraliaMessageScreen("Sure?", "Yes", ScreenDriver.Recorder(chosen), "No", ScreenDriver.Recorder(chosen));
                    driver.Manager.AddScreen(below, null);
                    driver.Manager.AddScreen(popup, null);
                    driver.Frame();
                    // Enter picks Yes for player One while the popup is on top. The screen below
                    // has had no input so far but has been drawn three times.
                    driver.Press(Keys.Enter);
                    Assert.Equal(new[] { "Yes One" }, chosen);
                    Assert.Equal(0, below.Inputs);
                    Assert.Equal(3, below.Draws);

                    // One frame after the popup exits, the screen below receives input again.
                    popup.ExitScreen();
                    driver.Frame();
                    Assert.Equal(1, below.Inputs);

                    // This box, built with false, hides the screen below once the following frames
                    // have run. Its state becomes Hidden, its draw count stops rising, and its
                    // input count stays at 1.
                    var box = new AstraliaMessageScreen("Game Paused", false, ScreenDriver.Entry("Keep Playing", ScreenDriver.Recorder(chosen)));
                    driver.Manager.AddScreen(box, null);
                    driver.Frame();
                    int draws = below.Draws;
                    driver.Frame();
                    Assert.Equal(ScreenState.Hidden, below.ScreenState);
                    Assert.Equal(draws, below.Draws);
                    Assert.Equal(1, below.Inputs);
                }
            });
        }

        [Fact]
        public void LoadingExitsEveryScreenThenAddsTheNewOnesForThePlayer()
        {
            GameThread.Run(game =>
            {
                using (var driver = new ScreenDriver(game))
                {
                    var old = new ProbeScreen();
                    var box = new AstraliaMessageScreen("Game Paused", false, ScreenDriver.Entry("Keep Playing", null));
                    driver.Manager.AddScreen(old, null);
                    // The box is controlled by player One, unlike the old screen.
                    driver.Manager.AddScreen(box, PlayerIndex.One);
                    driver.Frame();

                    var background = new ProbeScreen();
                    var menu = new ProbeScreen();
                    // Loading removes the screens already present and adds background and menu,
                    // controlled by player Two.
                    LoadingScreen.Load(driver.Manager, true, PlayerIndex.Two, background, menu);
                    // Several cancel paths exit their screen again after loading.
                    old.ExitScreen();
                    // The old screen has been unloaded once by the time Load returns. The extra
                    // ExitScreen and the frames that follow do not unload it a second time.
                    Assert.Equal(1, old.Unloads);
                    for (int frame = 0; frame < 3; frame++)
                    {
                        driver.Frame();
                    }

                    // After three frames only the new screens remain, in the order they were
                    // passed. The menu has been loaded exactly once.
                    Assert.Equal(new GameScreen[] { background, menu }, driver.Manager.GetScreens());
                    Assert.Equal(1, old.Unloads);
                    Assert.Equal(1, menu.Loads);
                    Assert.Equal(PlayerIndex.Two, menu.ControllingPlayer);
                }
            });
        }

        [Fact]
        public void PressesAndReleasesCountOnceAndOnlyForTheControllingPlayer()
        {
            // States are set directly: array index 0 is player One and index 1 is player Two.
            var input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Enter);
            input.CurrentGamePadStates[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start);
            PlayerIndex player;
            // Passing null accepts any player. Enter is down now but not in the last state, so it
            // counts as a new press and not as held down before.
            Assert.True(input.IsNewKeyPress(Keys.Enter, null, out player));
            Assert.False(input.WasKeyDown(Keys.Enter, null));
            // Start on the second pad is reported as PlayerIndex.Two and counts as a pause only
            // for that player.
            Assert.True(input.IsNewButtonPress(Buttons.Start, null, out player));
            Assert.Equal(PlayerIndex.Two, player);
            Assert.False(input.IsPauseGame(PlayerIndex.One));
            Assert.True(input.IsPauseGame(PlayerIndex.Two));

            // Moving the current state into the last one releases Enter, so it is no longer a new
            // press but WasKeyDown reads it from the last state. The last mouse state has the left
            // button down and the wheel at 120 while the current one keeps its defaults. A wheel
            // falling from 120 to 0 counts as a move down and not up.
            input.LastKeyboardStates[0] = input.CurrentKeyboardStates[0];
            input.CurrentKeyboardStates[0] = new KeyboardState();
            input.LastMouseState = new MouseState(0, 0, 120, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Assert.False(input.IsNewKeyPress(Keys.Enter, null, out player));
            Assert.True(input.WasKeyDown(Keys.Enter, PlayerIndex.One));
            Assert.True(input.WasLeftMouseButtonDown());
            Assert.True(input.IsNewMouseWheelDirectionDown());
            Assert.False(input.IsNewMouseWheelDirectionUp());
        }
    }
}
