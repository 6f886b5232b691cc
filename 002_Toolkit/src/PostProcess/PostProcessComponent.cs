using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    public class PostProcessComponent
    {
        public PostProcessComponent(Game game) { }
        public void AddEffect(PostProcessEffect effect) { throw new NotImplementedException(); }
        public void BeginDraw() { throw new NotImplementedException(); }
        public void Draw(RenderTarget2D target) { throw new NotImplementedException(); }
        public void Update(float elapsedTime) { throw new NotImplementedException(); }
    }
}
