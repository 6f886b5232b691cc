/*
 * Script that shows a list of texts in the HUD's QuickMessage box and can repeat them after a
 * delay.
 */
using System;
using System.Collections.Generic;
using Astralia.Particles;
using Astralia.Physics;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Astralia.Hud;

namespace Astralia.Scripts
{
    /// <summary>
    /// This script remotely controls quick message box in the hud.
    /// </summary>
    public sealed class ShowQuickMessage : Scripting.Script
    {
        QuickMessage quickMessage;
        Item         quickMessageBox;
        Toolkit.Timer repeatTimer;
        List<string>  texts;
        Single        ttl;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            // Get hud message engines.
            Level level = Item.Gameplay.Hud;
            quickMessageBox = level.GetItemByName("QuickMessage");
            quickMessage    = (QuickMessage)quickMessageBox.Controller;
            ttl             = Item.GetCustomProperty<Int32>("TTL", 5);

            // Get item settings.
            Single repeatFrequency = Item.GetCustomProperty<Single>("RepeatFrequency", 0);
            // Built from RepeatFrequency (default 0) and forced ready, so the first run shows the
            // texts at once.
            repeatTimer = new Toolkit.Timer(repeatFrequency);
            repeatTimer.ForceReady();

            texts = new List<string>(16);

            // Reads Text0, Text1 and so on, stopping at the first missing index; Text0, Text1,
            // Text3 yields only two texts.
            for (int i = 0; ; i++)
            {
                string customProperty = "Text" + i;
                if (!Item.CustomProperties.ContainsKey(customProperty)) break;
                string text = item.GetCustomProperty<String>(customProperty); 
                texts.Add(text);
            }
        }

        public override void Run(float elapsedTime)
        {
            // An inactive item stops further repeats, but the current run still proceeds.
            if (!Item.Active) RepeatScript = false;
            // While the box is visible the timer is not advanced, so the delay counts only time
            // the box is hidden.
            if (quickMessageBox.Visible) return;

            if (!repeatTimer.IsReady)
            {
                repeatTimer.Update(elapsedTime);
                return;
            }

            quickMessage.DisplayTexts(texts, ttl);
            repeatTimer.Restart();
        }
    }
}
