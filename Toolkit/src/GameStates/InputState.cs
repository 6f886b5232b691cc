using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Toolkit.GameStates
{
    /// <summary>
    /// Snapshots of the keyboard, mouse and the four gamepads for this frame and the last one.
    /// The keyboard is shared, so its state is the same for every player index. A null
    /// controlling player accepts input from any player and reports the one that gave it.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        /// <summary>
        /// Set once a pad has been seen connected and never cleared, so an unplugged pad can be
        /// told apart from one that was never there.
        /// </summary>
        public readonly bool[] GamePadWasConnected = new bool[MaxInputs];

        public MouseState CurrentMouseState;
        public MouseState LastMouseState;

        /// <summary>
        /// Moves the current states to the last ones and reads the devices again.
        /// </summary>
        public void Update()
        {
            KeyboardState keyboardState = Keyboard.GetState();
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentKeyboardStates[i] = keyboardState;
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex) i);
                if (CurrentGamePadStates[i].IsConnected)
                {
                    GamePadWasConnected[i] = true;
                }
            }
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();
        }

        /// <summary>
        /// A key that is down now and was up in the last frame.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return KeyChanged(key, controllingPlayer, true, out playerIndex);
        }

        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return ButtonChanged(button, controllingPlayer, true, out playerIndex);
        }

        /// <summary>
        /// A key that was down in the last frame and has been released now.
        /// </summary>
        public bool WasKeyDown(Keys key, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return KeyChanged(key, controllingPlayer, false, out playerIndex);
        }

        public bool WasButtonDown(Buttons button, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return ButtonChanged(button, controllingPlayer, false, out playerIndex);
        }

        public bool IsNewLeftMouseClick()
        {
            return CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released;
        }

        public bool IsNewRightMouseClick()
        {
            return CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released;
        }

        /// <summary>
        /// The left button was down in the last frame and has been released now.
        /// </summary>
        public bool WasLeftMouseButtonDown()
        {
            return LastMouseState.LeftButton == ButtonState.Pressed && CurrentMouseState.LeftButton == ButtonState.Released;
        }

        public bool IsNewMouseWheelDirectionUp()
        {
            return CurrentMouseState.ScrollWheelValue > LastMouseState.ScrollWheelValue;
        }

        public bool IsNewMouseWheelDirectionDown()
        {
            return CurrentMouseState.ScrollWheelValue < LastMouseState.ScrollWheelValue;
        }

        /// <summary>
        /// Enter, Space or A.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Escape, B or Back.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            return IsNewPress(Keys.Up, Buttons.DPadUp, Buttons.LeftThumbstickUp, controllingPlayer);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            return IsNewPress(Keys.Down, Buttons.DPadDown, Buttons.LeftThumbstickDown, controllingPlayer);
        }

        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            return IsNewPress(Keys.Left, Buttons.DPadLeft, Buttons.LeftThumbstickLeft, controllingPlayer);
        }

        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            return IsNewPress(Keys.Right, Buttons.DPadRight, Buttons.LeftThumbstickRight, controllingPlayer);
        }

        /// <summary>
        /// Escape, Start or Back.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            return IsNewPress(Keys.Escape, Buttons.Start, Buttons.Back, controllingPlayer);
        }

        private bool IsNewPress(Keys key, Buttons button1, Buttons button2, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(key, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(button1, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(button2, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Whether the key went down (or up, when down is false) since the last frame, for the
        /// controlling player or else the first player it happened to.
        /// </summary>
        private bool KeyChanged(Keys key, PlayerIndex? controllingPlayer, bool down, out PlayerIndex playerIndex)
        {
            for (playerIndex = controllingPlayer ?? PlayerIndex.One; playerIndex <= (controllingPlayer ?? PlayerIndex.Four); playerIndex++)
            {
                int i = (int) playerIndex;
                if (CurrentKeyboardStates[i].IsKeyDown(key) == down && LastKeyboardStates[i].IsKeyDown(key) != down)
                {
                    return true;
                }
            }
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }

        private bool ButtonChanged(Buttons button, PlayerIndex? controllingPlayer, bool down, out PlayerIndex playerIndex)
        {
            for (playerIndex = controllingPlayer ?? PlayerIndex.One; playerIndex <= (controllingPlayer ?? PlayerIndex.Four); playerIndex++)
            {
                int i = (int) playerIndex;
                if (CurrentGamePadStates[i].IsButtonDown(button) == down && LastGamePadStates[i].IsButtonDown(button) != down)
                {
                    return true;
                }
            }
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }
    }
}
