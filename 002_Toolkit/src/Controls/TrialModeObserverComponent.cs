using Microsoft.Xna.Framework;

namespace Toolkit.Controls
{
    public class TrialModeObserverComponent : GameComponent
    {
        public TrialModeObserverComponent(Game game)
            : base(game)
        {
        }
    }
}
