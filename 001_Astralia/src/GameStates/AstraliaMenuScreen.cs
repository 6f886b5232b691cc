using Toolkit.GameStates;

namespace Astralia.GameStates
{
    public abstract class AstraliaMenuScreen : MenuScreen
    {
        protected AstraliaMenuScreen(string menuTitle) : base(menuTitle) { }
    }
}
