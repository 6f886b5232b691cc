/*
 * Script that holds the item named by its Item property inside the circle named by Range: when the
 * item's position lies beyond the radius, it is put back on the circle's edge in the same
 * direction and the HUD QuickMessage shows the Message0, Message1, ... texts.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Hud;
using Astralia.Scripting;
using Toolkit;
using Toolkit.GameStates;

#endregion

namespace Astralia.Scripts
{
    public sealed class KeepItemInRange : Script
    {
        // Item Attributes
        Item checkItem;
        QuickMessage quickMessage;
        Item quickMessageBox;
        CircleItem rangeItem;
        float rangeSquared;
        List<string> texts;
        Vector2 offset;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            checkItem = Item.GetCustomProperty<Item>("Item");
            rangeItem = Item.GetCustomProperty<CircleItem>("Range");
            // Squared once here, so later radius changes are not seen.
            rangeSquared = rangeItem.Radius * rangeItem.Radius;

            texts = new List<string>(4);

            // Load Messages
            int i = 0;
            string key;
            // Stops at the first missing Message key; with none, the list is empty.
            while (true)
            {
                key = "Message" + i;
                if (!Item.CustomProperties.ContainsKey(key))
                    break;
                var text = item.GetCustomProperty<string>(key);
                texts.Add(text);
                ++i;
            }

            var hud = Item.Gameplay.Hud;
            quickMessageBox = hud.GetItemByName("QuickMessage");
            quickMessage = (QuickMessage)quickMessageBox.Controller;
        }

        public override void Run(float elapsedTime)
        {
            if (Item.Layer == null) return;
            offset.X = checkItem.Position.X - rangeItem.Position.X;
            offset.Y = checkItem.Position.Y - rangeItem.Position.Y;
            var distanceSquared = offset.LengthSquared();

            if (distanceSquared > rangeSquared)
            {
                // Range at (0,0) with radius 100 and item at (300,400): distance 500 exceeds 100,
                // and the cosine and sine of the angle place it at (60,80).
                var angle = (float)Math.Atan2(offset.Y, offset.X);
                checkItem.Position = rangeItem.Position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * rangeItem.Radius;
                quickMessage.DisplayTexts(texts, 2);
            }
        }
    }
}
