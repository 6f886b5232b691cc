using System;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    public abstract class GameScreen
    {
        public bool IsPopup { get; protected set; }
        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }
        public float TransitionPosition { get; protected set; }
        public float TransitionAlpha { get { throw new NotImplementedException(); } }
        public ScreenState ScreenState { get; protected set; }
        public bool IsActive { get { throw new NotImplementedException(); } }
        public ScreenManager ScreenManager { get; internal set; }
        public PlayerIndex? ControllingPlayer { get; internal set; }
        public virtual void LoadContent() { }
        public virtual void UnloadContent() { }
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) { throw new NotImplementedException(); }
        public virtual void HandleInput(InputState input, GameTime gameTime) { }
        public virtual void Draw(GameTime gameTime) { }
        public virtual void ExitScreen() { throw new NotImplementedException(); }
    }
}
