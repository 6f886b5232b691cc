using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Toolkit.GameStates
{
    public class InputState
    {
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;
        public readonly GamePadState[] LastGamePadStates;
        public readonly bool[] GamePadWasConnected;
        public MouseState CurrentMouseState;
        public MouseState LastMouseState;
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) { throw new NotImplementedException(); }
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) { throw new NotImplementedException(); }
        public bool WasKeyDown(Keys key, PlayerIndex? controllingPlayer) { throw new NotImplementedException(); }
        public bool WasButtonDown(Buttons button, PlayerIndex? controllingPlayer) { throw new NotImplementedException(); }
        public bool IsNewLeftMouseClick() { throw new NotImplementedException(); }
        public bool IsNewRightMouseClick() { throw new NotImplementedException(); }
        public bool WasLeftMouseButtonDown() { throw new NotImplementedException(); }
        public bool IsNewMouseWheelDirectionUp() { throw new NotImplementedException(); }
        public bool IsNewMouseWheelDirectionDown() { throw new NotImplementedException(); }
        public bool IsPauseGame(PlayerIndex? controllingPlayer) { throw new NotImplementedException(); }
    }
}
