/*
 * A focused dialog box. It shows markup texts one at a time, moves on by timer or by player input,
 * and closes on the skip input. While visible it claims Gameplay.FocusedHudElement, and it
 * releases that focus when it closes. A fixed hint naming the continue and skip controls is drawn
 * in the bottom-right corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit;
using Toolkit.GameStates;

namespace Astralia.Hud
{
    public sealed class TextBox : ItemController
    {
        private int currentIndex;
        private CompiledMarkup currentTextBoxMarkup;
        
        /// <summary>
        /// An advance from the A button is ignored until 0.8 s after DisplayTexts.
        /// </summary>
        private Timer minimumTtlTimer;
        private CompiledMarkup pressEnterToContinueMarkup;
        private List<string> texts;
        private Timer ttlTimer;
        private int boxWidth;
        private int boxHeight;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            Item.Visible = false;
            boxWidth = ((TextureItem) Item).TextureSourceRectangle.Width;
            boxHeight = ((TextureItem) Item).TextureSourceRectangle.Height;
            ttlTimer = new Timer();
            minimumTtlTimer = new Timer(0.8f);
            // The hint markup is compiled once, 500 px wide. Its if clauses choose the Windows or
            // Xbox control layout.
            pressEnterToContinueMarkup = Item.Gameplay.MarkupTextEngine.Compile(
@"
<text font='HudFont' color='#ffffff'>
    <if clause='IsWindows'>
        <text>Continue <text color='#0000ff'>Space</text>/<img src='A'/> Skip <text color='#0000ff'>Enter</text>/<img src='B'/></text>
    </if>
    <if clause='IsXbox'>
        <text><text>Continue</text><img src='A'/> <text> Skip</text><img src='B'/></text>
    </if>
</text>", 500);
        }

        public void DisplayTexts(List<string> messages, float ttl)
        {
            texts = messages;
            // With -1 and the forced timer, the first text shows on the next Update.
            currentIndex = -1;
            Item.Visible = true;
            ttlTimer.Start(ttl);
            ttlTimer.ForceReady();
            minimumTtlTimer.Restart();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            if (Item.Visible)
            {
                if (ttlTimer.IsReady)
                {
                    currentIndex++;
                    if (currentIndex < texts.Count)
                    {
                        Item.Gameplay.AudioManager.PlayCue("uiClick");
                        var markup = texts[currentIndex];                        
                        // Unlike QuickMessage, every message is compiled again each time it is
                        // shown.
                        currentTextBoxMarkup = Item.Gameplay.MarkupTextEngine.Compile(markup, boxWidth - 20);
                        ttlTimer.Restart();
                    }
                    else
                    {
                        Item.Visible = false;
                        Item.Gameplay.FocusedHudElement = null;
                        texts = null;
                        // A full garbage collection is forced when the last text runs out; the
                        // skip path in HandleInput does not do this.
                        GC.Collect();
                    }                    
                }

                minimumTtlTimer.Update(elapsedTime);
                ttlTimer.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (Item.Visible && currentTextBoxMarkup != null)
            {
                var topLeftCorner = Item.Position;
                topLeftCorner.X -= boxWidth/2f - 10;
                // The message sits 10 px inside the box's top-left corner.
                topLeftCorner.Y -= boxHeight/2f - 10;

                currentTextBoxMarkup.Draw(spriteBatch, topLeftCorner);
                topLeftCorner = Item.Position;
                // The hint is anchored 5 px inside the bottom-right corner, using its own compiled
                // size.
                topLeftCorner.X += boxWidth/2f - pressEnterToContinueMarkup.Size.X - 5;
                topLeftCorner.Y += boxHeight/2f - pressEnterToContinueMarkup.Size.Y - 5;
                pressEnterToContinueMarkup.Draw(spriteBatch, topLeftCorner);
            }
        }

        public override void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            base.HandleInput(input, controllingPlayer, elapsedTime);
            if (Item.Visible)
            {
                // Focus is claimed again on every input pass while the box is visible.
                Item.Gameplay.FocusedHudElement = this;
                PlayerIndex playerIndex;
                // Only the A button waits for minimumTtlTimer. Space and a right mouse click force
                // the next text at any time.
                if ((minimumTtlTimer.IsReady &&
                     input.IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex))
                    || (input.IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex)
                    || input.IsNewRightMouseClick()))
                {
                    ttlTimer.ForceReady();
                    Item.Gameplay.AudioManager.PlayCue("uiClick");
                }

                // Skip hides the box at once and drops any texts not yet shown.
                if (input.IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex)
                    || input.IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex))
                {
                    Item.Visible = false;
                    texts = null;
                    Item.Gameplay.FocusedHudElement = null;
                }
            }
        }
    }
}
