using System;
using Toolkit.GameStates;

namespace Astralia.GameStates
{
    public class AstraliaMessageScreen : MenuScreen
    {
        public AstraliaMessageScreen(string message, string button1, EventHandler<PlayerIndexEventArgs> handler1, string button2, EventHandler<PlayerIndexEventArgs> handler2) : base(message) { }
        public AstraliaMessageScreen(string message, string button1, EventHandler<PlayerIndexEventArgs> handler1, string button2, EventHandler<PlayerIndexEventArgs> handler2, bool flag) : base(message) { }
        public AstraliaMessageScreen(string message, bool flag, params Toolkit.Tuple<string, EventHandler<PlayerIndexEventArgs>>[] buttons) : base(message) { }
    }
}
