using System;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndex PlayerIndex { get { throw new NotImplementedException(); } }
    }
}
