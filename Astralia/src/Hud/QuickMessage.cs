/*
 * Shows a list of markup texts in a box, one after another, each for a fixed time, and hides
 * itself after the last one. Compiled markup is cached by its source string, so a text shown again
 * is not compiled a second time.
 */
using System.Collections.Generic;
using System.Linq;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;

namespace Astralia.Hud
{
    public sealed class QuickMessage : ItemController
    {
        /// <summary>
        /// Maps each markup source string to its compiled form; entries are never removed.
        /// </summary>
        private readonly Dictionary<string, CompiledMarkup> markupCache = new Dictionary<string, CompiledMarkup>(64);
        private int boxHeight;
        private int boxWidth;
        private int currentIndex;
        private CompiledMarkup currentTextBoxMarkup;
        private List<string> texts;
        private Timer ttlTimer;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            Item.Visible = false;
            boxWidth = ((TextureItem) Item).TextureSourceRectangle.Width;
            boxHeight = ((TextureItem) Item).TextureSourceRectangle.Height;
            ttlTimer = new Timer();
        }

        public void DisplayTexts(List<string> messages, float ttl)
        {
            texts = messages;
            // Starting at -1 and forcing the timer ready makes the next Update show the first text
            // at once. An empty list hides the box on that Update.
            currentIndex = -1;
            Item.Visible = true;
            ttlTimer.Start(ttl);
            ttlTimer.ForceReady();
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
                        var markup = texts[currentIndex];                        
                        if (!markupCache.TryGetValue(markup, out currentTextBoxMarkup))
                        {
                            // Compiled 20 px narrower than the box texture, which leaves a margin.
                            currentTextBoxMarkup = Item.Gameplay.MarkupTextEngine.Compile(markup, boxWidth-20);
                            markupCache[markup] = currentTextBoxMarkup;
                        }
                        
                        ttlTimer.Restart();
                    }
                    else
                    {
                        // Clearing texts means DisplayTexts must be called again before the box
                        // shows anything.
                        Item.Visible = false;
                        texts = null;
                    }
                }

                ttlTimer.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (Item.Visible && currentTextBoxMarkup != null)
            {
                var topLeftCorner = Item.Position;
                // The text starts 10 px in from the box's left edge.
                topLeftCorner.X -= boxWidth/2f - 10;
                topLeftCorner.Y -= boxHeight/2f;
                // The two Y steps give Position.Y minus half the text height, which centres the
                // text vertically. Example: a text 30 px tall starts 15 px above the item's
                // position.
                topLeftCorner.Y += boxHeight/2f - currentTextBoxMarkup.Size.Y/2;
                currentTextBoxMarkup.Draw(spriteBatch, topLeftCorner);
            }
        }
    }
}
