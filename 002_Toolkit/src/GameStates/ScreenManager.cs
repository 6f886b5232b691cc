using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.GameStates
{
    public class ScreenManager : DrawableGameComponent
    {
        public ScreenManager(Game game) : base(game) { }
        public SpriteBatch SpriteBatch { get { throw new NotImplementedException(); } }
        public SpriteFont Font { get { throw new NotImplementedException(); } }
        public Matrix ResolutionTransform { get; set; }
        public int VirtualResX { get; set; }
        public int VirtualResY { get; set; }
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer) { throw new NotImplementedException(); }
        public void FadeBackBufferToBlack(float alpha) { throw new NotImplementedException(); }
        public Vector2 PointToVirtualScreen(ref Vector2 point) { throw new NotImplementedException(); }
    }
}
