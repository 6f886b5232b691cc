/*
 * Runs a HUD row of selectable items tied to a builder item: Space or Y inside the builder's
 * radius toggles the row, left/right input or the wheel cycles it, and A, Enter, left mouse or a
 * per-item key shortcut confirms. Initialize reads the numbered Selection items, turns each
 * KeyShortcut string into a Keys value plus a display string, and picks the starting item.
 * HandleInput keeps currentIndex, the visible item and CurrentSelectedValue in step through
 * UpdateSelection, and on confirmation hides the row, clears HUD focus and raises
 * SelectionChanged. Draw prints the shortcut labels and the current item's legend.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit;
using Toolkit.GameStates;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Scripting;

#endregion

namespace Astralia.Hud
{
    public class HorizontalItemSelectionBox : LayerController
    {
        // Data
        bool activeToggle = false;
        /// <summary>
        /// Index into selections; starts at the CurrentSelection property and wraps at both ends.
        /// </summary>
        int currentIndex = 0;
        int indexStop = 0;

        // Simulation objects
        SpriteFont font;
        protected IGameplay Gameplay;
        List<Item> selections;
        Vector2 legendPosition;
        Item legendItem;

        // Public objects

        public string CurrentSelectedValue { get; private set; }

        public Item CurrentSelectedItem { get; private set; }

        /// <summary>
        /// World item whose position and radius bound where the row can be opened.
        /// </summary>
        protected Item BuilderItem;
        bool displayShortcuts = false;

        protected override void Initialize(Layer layer)
        {
            base.Initialize(layer);

            // Initially off
            Layer.Visible = false;

            Gameplay = Layer.Level.Gameplay;
            font = Gameplay.Content.Load<SpriteFont>(layer.GetCustomProperty<string>("Font"));

            // Load the area that needs to be clicked
            var builderItemName = Layer.CustomProperties.GetCustomProperty<string>("BuilderItem");
            BuilderItem = Gameplay.World.GetItemByName(builderItemName);
            indexStop = currentIndex = Layer.CustomProperties.GetCustomProperty<int>("CurrentSelection");
            legendItem = Layer.GetCustomProperty<Item>("Legend");
            legendItem.Visible = false;

            // Position plus half the rect size: a 200 by 40 rect at (10, 20) gives (110, 40).
            legendPosition = new Vector2(legendItem.Position.X + legendItem.Rect.Width / 2f,
                legendItem.Position.Y + legendItem.Rect.Height / 2f);

            // Load selection items
            selections = new List<Item>(8);
            int i = 0;
            Item selectionItem;
            // Reads Selection0, Selection1, ... until the first missing one; with none, or a
            // CurrentSelection outside the list, indexing below throws.
            while ((selectionItem = Layer.CustomProperties.GetCustomProperty<Item>("Selection" + i)) != null)
            {
                displayShortcuts = !Layer.Level.Gameplay.Options.Data.HideShortcutsToggle; // Just In Case
                var shortcutText = selectionItem.CustomProperties.GetCustomProperty<string>("KeyShortcut");
                selectionItem.CustomProperties.Remove("KeyShortcut");
                // Enum.Parse throws on a name that is not a Keys member; the string property is
                // replaced by the parsed Keys value that HandleInput reads.
                var key = (Keys)Enum.Parse(typeof(Keys), shortcutText);
                selectionItem.CustomProperties.SetCustomProperty("KeyShortcut", key); // Restore Proper Key
                // Digit keys are named D0 to D9, so a two-letter name starting with D keeps just
                // the digit: D3 shows as 3, while Left stays Left.
                if (shortcutText.Length == 2 && shortcutText.First() == 'D') shortcutText = shortcutText.Substring(1, 1); // Parse Num
                selectionItem.CustomProperties.SetCustomProperty("ShortcutString", shortcutText); // Restore Proper Key ShortCut
                selections.Add(selectionItem);

                ++i;
            }

            CurrentSelectedItem = selections[currentIndex];
            CurrentSelectedValue = CurrentSelectedItem.CustomProperties.GetCustomProperty<string>("SelectionValue");

            layer.CustomProperties.SetCustomProperty("Selections", selections);
        }

        public override void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            PlayerIndex player; // dummy

            // Input is ignored while the player has no layer or its controller reports dead.
            if (Gameplay.Player.Layer == null || Gameplay.Player.Controller.Dead())
                return;

            if (BuilderItem == null)
                return;

            if (Layer.Level.Gameplay.HudHasInput && Layer.Level.Gameplay.FocusedHudElement != null && Layer.Level.Gameplay.FocusedHudElement != this)
                return;

            if ((input.IsNewKeyPress(Keys.Space, controllingPlayer, out player)) ||
                (input.IsNewButtonPress(Buttons.Y, controllingPlayer, out player)))
            {
                // The range test on squared lengths avoids a square root: radius 50 allows a
                // squared distance up to 2500.
                var v = Gameplay.Player.Position - BuilderItem.Position;
                var r = BuilderItem.Radius;

                // Outside the range, the toggle closes a visible row; this runs before the cargo
                // check, so carrying cargo does not stop it closing.
                if (v.LengthSquared() > r * r && this.Layer.Visible)
                {
                    activeToggle = false;
                    Layer.Visible = false;
                    return;
                }
                
                // Inside the range, carrying cargo blocks both opening and closing; outside the
                // range with the row hidden, nothing happens.
                if (((Player)Gameplay.Player.Controller).Cargo != null || v.LengthSquared() > r * r)
                    return;

                // Only the box that opens or closes takes the focus.
                Layer.Level.Gameplay.FocusedHudElement = this;
                // Closing by toggle leaves FocusedHudElement pointing here; only a confirmed
                // selection below resets it to null.
                activeToggle = !activeToggle;
                Layer.Visible = activeToggle;
            }

            if (activeToggle)
            {
                var oldIndex = currentIndex;
                var selected = false;

                // Switch to previous selection item
                if (input.IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out player) ||
                    input.IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out player) ||
                    input.IsNewKeyPress(Keys.Left, controllingPlayer, out player) ||
                    input.IsNewMouseWheelDirectionUp())
                {
                    currentIndex--;
                    if (currentIndex < 0)
                        currentIndex = selections.Count - 1;

                    Layer.Level.Gameplay.AudioManager.PlayCue("uiClick");
                }

                // Switch to next selection item
                if (input.IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out player) ||
                    input.IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out player) ||
                    input.IsNewKeyPress(Keys.Right, controllingPlayer, out player) ||
                    input.IsNewMouseWheelDirectionDown())
                {
                    currentIndex++;
                    // Modulo wraps forward: with 4 items, index 3 becomes 4, then 0; stepping left
                    // from 0 likewise wraps to 3.
                    currentIndex %= selections.Count;

                    Layer.Level.Gameplay.AudioManager.PlayCue("uiClick");
                }

                // Confirm is checked after the moves, so a move and a confirm in one frame select
                // the new item.
                if (input.WasButtonDown(Buttons.A, controllingPlayer) ||
                    input.WasKeyDown(Keys.Enter, controllingPlayer) ||
                    input.WasLeftMouseButtonDown())
                {
                    selected = true;
                }

                // The first selection whose shortcut key is newly pressed wins, jumping straight
                // to it and confirming.
                for (var i = 0; i < selections.Count; ++i)
                {
                    var selection = selections[i];
                    var key = selection.CustomProperties.GetCustomProperty<Keys>("KeyShortcut");
                    if (input.IsNewKeyPress(key, controllingPlayer, out player))
                    {
                        currentIndex = i;
                        selected = true;
                        break;
                    }
                }
                
                // Runs before SelectionChanged so handlers read the new CurrentSelectedValue.
                UpdateSelection(oldIndex);
                
                if (selected)
                {
                    activeToggle = false;
                    Layer.Visible = false;
                    Layer.Level.Gameplay.FocusedHudElement = null;
                    this.InvokeSelectionChanged(null);
                }
            }
        }

        private void UpdateSelection(int oldIndex)
        {
            if (oldIndex != currentIndex)
            {
                selections[oldIndex].Visible = false;
                selections[currentIndex].Visible = true;
                CurrentSelectedItem = selections[currentIndex];
                CurrentSelectedValue = CurrentSelectedItem.CustomProperties.GetCustomProperty<string>("SelectionValue");
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Draw Stuff here.
            if (displayShortcuts)
            {
                for (var j = 0; j < selections.Count; j++)
                {
                    var selection = selections[j];
                    var keyShortcut = selection.GetCustomProperty<string>("ShortcutString");
                    var pos = selection.Position;
                    // Moves from the item's Position by half its rect, plus a 4 by 2 inset, which
                    // is near the top-left corner when Position is the rect's centre.
                    pos.X = pos.X - selection.Rect.Width / 2f + 4;
                    pos.Y = pos.Y - selection.Rect.Height / 2f + 2;

                    spriteBatch.DrawString(font, keyShortcut, pos + new Vector2(3, 2), Color.Black);
                    spriteBatch.DrawString(font, keyShortcut, pos, Color.Yellow);
                }
            }

            var legend = CurrentSelectedItem.GetCustomProperty<string>("Legend", "");
            var size = font.MeasureString(legend);
            // An origin at half the measured size centres the legend on legendPosition; a missing
            // Legend property draws an empty string.
            spriteBatch.DrawString(font, legend, legendPosition, legendItem.Color, 0, size / 2, 1, SpriteEffects.None, 0);
        }

        public event EventHandler SelectionChanged;

        private void InvokeSelectionChanged(EventArgs e)
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between check and call; handlers get null EventArgs.
            var h = this.SelectionChanged;
            if (h != null)
                h(this, e);
        }
    }
}
