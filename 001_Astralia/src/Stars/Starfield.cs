using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Stars
{
    public class Starfield
    {
        public Starfield(Vector2 position, GraphicsDevice graphicsDevice, ContentManager content, Color backgroundColor,
            string layer1Texture, Color layer1Color, float layer1Scale, string layer2Texture, Color layer2Color, float layer2Scale) { }
        public void LoadContent() { throw new NotImplementedException(); }
        public void UnloadContent() { throw new NotImplementedException(); }
        public void Draw(ref Vector2 position) { throw new NotImplementedException(); }
    }
}
