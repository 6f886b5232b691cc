/*
 * Shows a sequence of texts in the HUD item named "TextBox". The texts come from the item's Text0,
 * Text1, and so on properties, and a "TTL" value is passed along with them. The script is marked
 * to repeat until the text box is free, and after the texts have been handed over it stops
 * repeating.
 */
using System;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Astralia.Particles;
using Astralia.Scripting;

using System.Collections.Generic;
using Astralia.Hud;

namespace Astralia.Scripts
{
    public sealed class ShowDialog : Script
    {
        #region Fields
        private Level hud;
        private Item textBox;
        private TextBox textBoxController;
        private List<String> texts;
        private float ttl;
        #endregion

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            hud = Item.Gameplay.Hud;
            textBox = hud.GetItemByName("TextBox");
            textBoxController = (TextBox)textBox.Controller;

            // When there is no TTL property, float.MaxValue is used.
            ttl = Item.GetCustomProperty("TTL", float.MaxValue);

            // Kept true so Run is tried again while the box is busy; Run clears it after the texts
            // have been handed over.
            RepeatScript = true;


            // Load the texts, the texts are listed as Text0 for the first,
            // Text1 for the second and so on until TextN
            texts = new List<string>(16);
            int i = 0;
            while (true)
            {
                // Collection stops at the first missing index, so Text0, Text1 and Text3 give two
                // texts, and a missing Text0 gives an empty list.
                string key = "Text" + i;
                // Are we out of texts?
                if (!Item.CustomProperties.ContainsKey(key))
                    break;

                string text = item.GetCustomProperty<string>(key);
                texts.Add(text);
                ++i;
            }
        }

        public override void Run(float elapsedTime)
        {
            if (Item.Layer == null)
                return;

            // A dialog is already showing, so this one waits for a later run.
            if (textBox.Visible)
                return;

            textBoxController.DisplayTexts(texts, ttl);
            // Do this only once
            RepeatScript = false;
        }

    }
}
