using System;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    public class LoadingScreen : GameScreen
    {
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad) { throw new NotImplementedException(); }
    }
}
