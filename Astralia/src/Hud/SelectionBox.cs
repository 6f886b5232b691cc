/*
 * Lets the player pick one of several HUD items while a trigger key or button is held, or jump
 * straight to one with its own key. Initialize reads the numbered Selection items from layer
 * properties and converts their shortcut strings into Keys and Buttons values in place. It also
 * caches display strings and button images, then publishes the list as the layer's Selections
 * property. HandleInput shows the active indicator and takes HUD focus while the trigger is held,
 * moves the index, and raises SelectionChanged. Draw renders shortcut hints and the current item's
 * legend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit.GameStates;

namespace Astralia.Hud
{
    public sealed class SelectionBox : LayerController
    {
        #region Delegates

        /// <summary>
        /// Raised with null EventArgs whenever a selection input occurs, even if it picks the
        /// already selected item.
        /// </summary>
        public event EventHandler SelectionChanged;

        #endregion

        /// <summary>
        /// Starts from the CurrentSelection property and must lie within the selections list, since
        /// it indexes that list directly.
        /// </summary>
        private int currentIndex;
        private SpriteFont font;
        private IGameplay gameplay;
        private Item selectionActiveIndicator;
        private List<Item> selections;
        private Keys keyShortcut;
        private Buttons triggerButtonShortcut;
        private Item legendItem;
        private bool displayShortcuts;
        private bool gamepadEnabled;
        /// <summary>
        /// Set by HandleInput and read by Draw, so gamepad button images show only while the
        /// trigger was held on the latest input pass.
        /// </summary>
        private bool triggerPressed;

        public string CurrentSelectedValue { get; private set; }

        public Item CurrentSelectedItem { get; private set; }

        protected override void Initialize(Layer layer)
        {
            base.Initialize(layer);

            gameplay = Layer.Level.Gameplay;

            string fontName = layer.GetCustomProperty<string>("Font");
            font = gameplay.Content.Load<SpriteFont>(fontName);

            string triggerShortcut = Layer.CustomProperties.GetCustomProperty<string>("TriggerShortcut");
            // This parse is case-sensitive, unlike the per-item ButtonShortcut parse, which
            // ignores case. An unknown name makes Enum.Parse throw.
            triggerButtonShortcut = (Buttons)Enum.Parse(typeof (Buttons), triggerShortcut);

            string keyShortcutString = Layer.CustomProperties.GetCustomProperty<string>("KeyShortcut");
            keyShortcut = (Keys)Enum.Parse(typeof (Keys), keyShortcutString);

            legendItem = Layer.GetCustomProperty<Item>("LegendItem");
            // The legend item is only a placement box; Draw writes the legend text at its
            // position.
            legendItem.Visible = false;

            currentIndex = Layer.CustomProperties.GetCustomProperty<int>("CurrentSelection");

            selectionActiveIndicator = Layer.CustomProperties.GetCustomProperty<Item>("SelectionActiveIndicator");
            selections = new List<Item>(8);
            int i = 0;
            // Reads consecutive SelectionN properties until the first missing one. For example,
            // with Selection0 to Selection2 present and Selection3 absent, three items are loaded,
            // and a Selection4 would be ignored.
            while (true)
            {
                Item selectionItem = Layer.CustomProperties.GetCustomProperty<Item>("Selection" + i);
                if (selectionItem == null)
                    break;

                // Both flags come from the options on each pass; with no selections they keep
                // their default false.
                gamepadEnabled = Layer.Level.Gameplay.Options.Data.ControllerMode.Equals(ControllerMode.GamePad);
                displayShortcuts = !Layer.Level.Gameplay.Options.Data.HideShortcutsToggle;

                string selectionItemKeyShortcutString = selectionItem.CustomProperties.GetCustomProperty<string>("KeyShortcut");

                // The string is replaced by its Keys value under the same name, so HandleInput
                // reads it as Keys. Every selection must carry a parsable KeyShortcut.
                selectionItem.CustomProperties.Remove("KeyShortcut");
                var enumKeyShortcut = (Keys)Enum.Parse(typeof (Keys), selectionItemKeyShortcutString);
                selectionItem.CustomProperties.SetCustomProperty("KeyShortcut", enumKeyShortcut);


                // Turn DX into just X.
                if (selectionItemKeyShortcutString.Length == 2 && selectionItemKeyShortcutString.First() == 'D')
                    selectionItemKeyShortcutString = selectionItemKeyShortcutString.Substring(1, 1);

                // The shortened label is what Draw shows. For example, D3 becomes "3", while F1
                // stays "F1" because it does not start with D.
                selectionItem.CustomProperties.SetCustomProperty("KeyShortcutString", selectionItemKeyShortcutString);


                displayShortcuts = !Layer.Level.Gameplay.Options.Data.HideShortcutsToggle;

                // Parse the ButtonShortcut.
                string selectionItemButtonShortcutString = selectionItem.CustomProperties.GetCustomProperty<string>("ButtonShortcut");
                // Button shortcuts are optional. Without one, no ButtonShortcutString or image is
                // stored, and Draw skips that item's image.
                if (selectionItemButtonShortcutString != null)
                {
                    selectionItem.CustomProperties.Remove("ButtonShortcut");
                    var enumButtonShortcut = (Buttons)Enum.Parse(typeof (Buttons), selectionItemButtonShortcutString, true);
                    selectionItem.CustomProperties.SetCustomProperty("ButtonShortcut", enumButtonShortcut);

                    selectionItem.CustomProperties.SetCustomProperty("ButtonShortcutString", selectionItemButtonShortcutString);

                    // Load the image and set it.
                    Texture2D buttonImage = Layer.Level.Gameplay.Content.Load<Texture2D>("Textures/MarkupXboxControllerButton" + selectionItemButtonShortcutString);
                    selectionItem.CustomProperties.SetCustomProperty("ButtonShortcutImage", buttonImage);
                }


                selections.Add(selectionItem);
                i++;
            }

            // At least one selection is required here, and it becomes the initial
            // CurrentSelectedItem and value.
            CurrentSelectedItem = selections[currentIndex];
            CurrentSelectedValue = CurrentSelectedItem.CustomProperties.GetCustomProperty<string>("SelectionValue");

            // Set the selections so that scene loader can find them.
            layer.CustomProperties.SetCustomProperty("Selections", selections);
        }

        public override void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            // No input is taken while the player is outside a layer or dead.
            if (gameplay.Player.Layer == null || gameplay.Player.Controller.Dead())
                return;

            // Another HUD element holding focus blocks this one while the HUD has input.
            if (Layer.Level.Gameplay.HudHasInput && Layer.Level.Gameplay.FocusedHudElement != null
                && Layer.Level.Gameplay.FocusedHudElement != this)
                return;

            // controllingPlayer must have a value; its index picks both the pad and the keyboard
            // state.
            GamePadState gamePadState = input.CurrentGamePadStates[(int)controllingPlayer];
            KeyboardState keyboardState = input.CurrentKeyboardStates[(int)controllingPlayer];

            // Releasing both shortcuts hides the indicator and gives up focus. Holding either one
            // shows it and claims focus.
            if (gamePadState.IsButtonUp(triggerButtonShortcut)
                && keyboardState.IsKeyUp(keyShortcut))
            {
                selectionActiveIndicator.Visible = false;
                Layer.Level.Gameplay.FocusedHudElement = null;
            }

            if (gamePadState.IsButtonDown(triggerButtonShortcut)
                || keyboardState.IsKeyDown(keyShortcut))
            {
                selectionActiveIndicator.Visible = true;
                Layer.Level.Gameplay.FocusedHudElement = this;
            }


            PlayerIndex playerIndex;
            // Kept so the end of the method can swap item visibility only when the index really
            // moved.
            int originalIndex = currentIndex;

            bool selectionPressed = false;

            triggerPressed = false;
            if (selectionActiveIndicator.Visible)
            {
                if (gamePadState.IsButtonDown(triggerButtonShortcut) || keyboardState.IsKeyDown(keyShortcut))
                {
                    triggerPressed = true;

                    // Check to see if any of the selections with individual shortcuts were activated.
                    for (int i = 0; i < selections.Count; i++)
                    {
                        Item selection = selections[i];
                        var shortcut = selection.CustomProperties.GetCustomProperty<Buttons>("ButtonShortcut");
                        if (input.IsNewButtonPress(shortcut, controllingPlayer, out playerIndex))
                        {
                            currentIndex = i;
                            selectionPressed = true;
                            break;
                        }
                    }


                    // Check to see if we need to change the currently selected value.
                    if (input.IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex)
                        || input.IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex)
                        || input.IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex)
                        || input.IsNewMouseWheelDirectionUp())
                    {
                        // Moving up wraps from the first item to the last. For example, with 4
                        // items, index 0 becomes 3.
                        currentIndex--;

                        if (currentIndex < 0)
                            currentIndex = selections.Count - 1;

                        selectionPressed = true;
                    }
                    if (input.IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex)
                        || input.IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex)
                        || input.IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex)
                        || input.IsNewMouseWheelDirectionDown())
                    {
                        currentIndex++;
                        // Moving down wraps with modulo. For example, with 4 items, index 3
                        // becomes 4 % 4 = 0. If up and down arrive in the same frame, the index
                        // returns to where it was but the event still fires.
                        currentIndex = currentIndex % selections.Count;

                        selectionPressed = true;
                    }
                }
            }

            // Check to see if any of the selections with individual shortcuts were activated.
            for (int i = 0; i < selections.Count; i++)
            {
                Item selection = selections[i];
                var shortcut = selection.CustomProperties.GetCustomProperty<Keys>("KeyShortcut");
                if (input.IsNewKeyPress(shortcut, controllingPlayer, out playerIndex))
                {
                    currentIndex = i;
                    selectionPressed = true;
                    break;
                }
            }

            if (originalIndex != currentIndex)
            {
                // Only the current selection item is visible; the previous one is hidden.
                selections[originalIndex].Visible = false;
                selections[currentIndex].Visible = true;

                CurrentSelectedItem = selections[currentIndex];
                CurrentSelectedValue = CurrentSelectedItem.CustomProperties.GetCustomProperty<string>("SelectionValue");
            }

            if (selectionPressed)
            {
                InvokeSelectionChanged(null);

                Layer.Level.Gameplay.AudioManager.PlayCue("uiClick");
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Keyboard hints are drawn only outside gamepad mode. In gamepad mode, button images
            // appear only while the trigger is held.
            if (displayShortcuts && !gamepadEnabled)
            {
                Color shortcutTextColor = Color.Yellow;

                // First, draw the text shortcut above the selectionActiveIndicator.
                string shortcutText = keyShortcut.ToString();
                Vector2 shortcutPos = selectionActiveIndicator.Position;
                Vector2 shortcutSize = font.MeasureString(shortcutText);
                shortcutPos.X -= shortcutSize.X/2;
                // The text is centered horizontally on the indicator and raised by half its height
                // plus the text height plus 10. For example, an indicator 40 px high and text 20
                // px high move the text up 50 px.
                shortcutPos.Y -= selectionActiveIndicator.Rect.Height / 2f + shortcutSize.Y + 10;

                // A black copy offset by (3, 2) is drawn first as a shadow behind the yellow text.
                spriteBatch.DrawString(font, shortcutText, shortcutPos + new Vector2(3, 2), Color.Black);
                spriteBatch.DrawString(font, shortcutText, shortcutPos, shortcutTextColor);


                // Next, draw the text shortcuts on top of each opened selection.
                for (int i = 0; i < selections.Count; i++)
                {
                    Item selection = selections[i];

                    shortcutText = selection.GetCustomProperty<string>("KeyShortcutString");

                    shortcutPos = selection.Position;
                    // Each hint is placed near the item's corner, offset by half the width minus 4
                    // and half the height minus 2.
                    shortcutPos.X -= (selection.Rect.Width/2f) - 4;
                    shortcutPos.Y -= (selection.Rect.Height/2f) - 2;

                    spriteBatch.DrawString(font, shortcutText, shortcutPos + new Vector2(3, 2), Color.Black);
                    spriteBatch.DrawString(font, shortcutText, shortcutPos, shortcutTextColor);
                }
            }
            else if (displayShortcuts && gamepadEnabled)
            {
                if (triggerPressed)
                {
                    for (int i = 0; i < selections.Count; i++)
                    {
                        Item selection = selections[i];
                        string shortcutText = selection.GetCustomProperty<string>("ButtonShortcutString");
                        var buttonImage = selection.GetCustomProperty<Texture2D>("ButtonShortcutImage");

                        // The string and image are stored together, so a present string means the
                        // image is present too.
                        if (shortcutText != null)
                        {
                            Vector2 imagePos = selection.Position;
                            imagePos.X += 4;
                            imagePos.Y += 4;

                            spriteBatch.Draw(buttonImage, imagePos, null, Color.White, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
                        }
                    }
                }
            }

            // Draw the legend if the selection is active.
            if (selectionActiveIndicator.Visible)
            {
                // Host a legend item for any action.
                string legend = CurrentSelectedItem.GetCustomProperty("Legend", "");
                var legendSize = font.MeasureString(legend);

                string legendAlign = legendItem.GetCustomProperty<string>("Align");

                var legendPos = Vector2.Zero;
                var relativeOrigin = new Vector2(0, legendSize.Y/2f);
                // Left starts the text at the item's x. Right ends it at the item's right edge;
                // for example, an item at x 100 and 200 wide with text 50 wide gives x = 250. Any
                // other alignment leaves the position at zero.
                switch (legendAlign)
                {
                    case "Left":
                        legendPos = new Vector2(legendItem.Position.X, legendItem.Position.Y + legendItem.Rect.Height/2f);
                        break;
                    case "Right":
                        legendPos = new Vector2(legendItem.Position.X + legendItem.Rect.Width - legendSize.X, legendItem.Position.Y + legendItem.Rect.Height/2f);
                        break;
                    default:
                        break;
                }

                spriteBatch.DrawString(font, legend, legendPos, legendItem.Color, 0, relativeOrigin, 1, SpriteEffects.None, 0);
            }
        }

        private void InvokeSelectionChanged(EventArgs e)
        {
            // The null check skips raising when nobody has subscribed.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }
    }
}
