/*
 * Shows a markup text as a menu screen whose body scrolls vertically inside a clipped band, with
 * one Continue entry wired to OnCancel. LoadContent compiles both the body and a fixed scrolling
 * hint, so it must run before Draw, HandleInput or UnloadContent touch either markup. HandleInput
 * only changes yPosition from the right stick, arrow keys and mouse wheel, and Draw applies it as
 * the body's vertical offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;
using Astralia.Hud;

namespace Astralia.GameStates
{
    class AstraliaMarkupTextScreen : MenuScreen
    {
        protected string text;
        CompiledMarkup markup;
        /// <summary>
        /// Body offset in pixels: 0 shows the top, and scrolling down lowers it toward -(markup
        /// height - 300).
        /// </summary>
        float yPosition = 0.0f;
        CompiledMarkup instructionsMarkup;
        bool drawInstructions;

        public AstraliaMarkupTextScreen(string text, bool popup, bool drawInstructions)
            : base(string.Empty)
        {
            this.text = text;

            // Zero transition times make the screen appear and leave at once.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.0);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.0);

            var continueEntry = new AstraliaMenuEntry("Continue");
            continueEntry.Selected += OnCancel;
            MenuEntries.Add(continueEntry);
            this.drawInstructions = drawInstructions;
            IsPopup = popup;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            var options = this.ScreenManager.Game.Services.Get<Options>();
            // Mouse input is enabled only in mouse-and-keyboard controller mode.
            MouseEnabled = options.Data.ControllerMode == ControllerMode.MouseAndKeyboard;

            var markupEngine = this.ScreenManager.Game.Services.Get<MarkupTextEngine>();
            instructionsMarkup = markupEngine.Compile(@"
<text font='HudFont' color='#ffffff'>
    <if clause='IsWindows'>
        Scroll with Arrows or <img src='RightStick'/>
    </if>
    <if clause='IsXbox'>
        Scroll with <img src='RightStick'/>
    </if>
</text>", 1080);
            markup = markupEngine.Compile(text, 1080);
        }

        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = this.ScreenManager.SpriteBatch;
            var vp = ScreenManager.Game.GraphicsDevice.Viewport;
            // Narrows drawing to a 1280 by 560 band starting 50 pixels down, so body text scrolled
            // past it is clipped; the old viewport is restored before the hint and menu draw so
            // they are not clipped or shifted.
            ScreenManager.Game.GraphicsDevice.Viewport = new Viewport(0, 50, 1280, 560);
            spriteBatch.Begin();
            markup.Draw(spriteBatch, new Vector2(100, yPosition));
            spriteBatch.End();
            ScreenManager.Game.GraphicsDevice.Viewport = vp;
            if (drawInstructions)
            {
                spriteBatch.Begin();
                instructionsMarkup.Draw(spriteBatch, new Vector2(100, 640));
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);
            // ControllingPlayer must be set; reading Value of an empty nullable throws
            // InvalidOperationException.
            var state = input.CurrentGamePadStates[(int)ControllingPlayer.Value];
            var delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Limits are checked before each step, so the offset can pass a limit by one step:
            // full stick at 60 frames per second moves 200 × 1 × 1/60 ≈ 3.3 pixels.
            if (state.ThumbSticks.Right.Y > 0 && yPosition < 0)
            {
                yPosition += 200 * state.ThumbSticks.Right.Y * delta;
            }
            // The lower limit keeps the last 300 pixels in view: a 1000-pixel-tall body stops near
            // -700.
            if (state.ThumbSticks.Right.Y < 0 && yPosition > -(markup.Size.Y - 300))
            {
                yPosition += 200 * state.ThumbSticks.Right.Y * delta;
            }
            var keyboardState = input.CurrentKeyboardStates[(int)ControllingPlayer.Value];
            if (keyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up) && yPosition < 0)
            {
                yPosition += 200 * delta;
            }
            if (keyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down) && yPosition > -(markup.Size.Y - 300))
            {
                yPosition -= 200 * delta;
            }
            // Each new wheel notch jumps 80 pixels, independent of frame time.
            if (input.IsNewMouseWheelDirectionUp() && yPosition < 0)
            {
                yPosition += 80;
            }
            if (input.IsNewMouseWheelDirectionDown() && yPosition > -(markup.Size.Y - 300))
            {
                yPosition -= 80;
            }
        }

        protected override void UpdateMenuEntryLocations()
        {
            // Entries sit at x 1000 from y 660, below the hint drawn at 640.
            Vector2 position = new Vector2(0, 660);

            // update each menu entry's location in turn
            for (int i = 0; i < this.menuEntries.Count; i++)
            {
                MenuEntry menuEntry = this.menuEntries[i];
                position.X = 1000;
                menuEntry.Position = position;

                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this);
            }
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            markup.Stop();
        }
    }
}
