using System;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    /// <summary>
    /// Names the player who triggered an event, such as selecting a menu entry.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }
}
