using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit
{
    public class CompiledMarkup
    {
        public Vector2 Size { get { throw new NotImplementedException(); } }

        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }
    }
}
