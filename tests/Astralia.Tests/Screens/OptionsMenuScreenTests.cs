/*
 * Drives the options menu with key presses inside a running game and checks that choosing the
 * controller entry switches the saved controller mode between mouse-and-keyboard and gamepad. The
 * screen's mouse input is checked to follow each switch.
 */
using Astralia.Screens;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit;
using Xunit;

namespace Astralia.Tests.Screens
{
    public class OptionsMenuScreenTests
    {
        [Fact]
        public void ControllerEntryReachesGamePadAndBack()
        {
            GameThread.Run(game =>
            {
                using (var driver = new ScreenDriver(game))
                using (var blank = new Texture2D(game.GraphicsDevice, 1, 1))
                {
                    // Fonts load from the "Fonts/" content folder, every image is the 1x1 blank
                    // texture, only the "IsWindows" clause holds, and every video is null.
                    driver.Use(new MarkupTextEngine(font => game.Content.Load<SpriteFont>("Fonts/" + font),
                        image => blank, clause => clause == "IsWindows", video => null));
                    var screen = new OptionsMenuScreen();
                    driver.Manager.AddScreen(screen, null);
                    // One frame runs after the screen is added and before any key press, so the
                    // first input reaches a screen that has already been updated once.
                    driver.Frame();

                    // The two Down presses move the selection to the controller entry, and Enter
                    // switches the mode away from its starting value.
                    driver.Press(Keys.Down);
                    driver.Press(Keys.Down);
                    driver.Press(Keys.Enter);
                    Assert.Equal(ControllerMode.GamePad, driver.Options.Data.ControllerMode);
                    Assert.False(screen.MouseEnabled);

                    // Enter again, with the selection unchanged, switches the mode back.
                    driver.Press(Keys.Enter);
                    Assert.Equal(ControllerMode.MouseAndKeyboard, driver.Options.Data.ControllerMode);
                    Assert.True(screen.MouseEnabled);
                }
            });
        }
    }
}
