using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Toolkit.Controls
{
    /// <summary>
    /// Follows whether the game still runs as a trial, reading the guide once per update. It only
    /// reads the state and never changes it.
    /// </summary>
    public class TrialModeObserverComponent : GameComponent
    {
        public TrialModeObserverComponent(Game game)
            : base(game)
        {
            IsTrialMode = Guide.IsTrialMode;
        }

        public bool IsTrialMode { get; private set; }

        public override void Update(GameTime gameTime)
        {
            IsTrialMode = Guide.IsTrialMode;
            base.Update(gameTime);
        }
    }
}
