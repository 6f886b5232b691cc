using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        public Texture2D Texture { get { throw new NotImplementedException(); } }
        public int GetIndex(string name) { throw new NotImplementedException(); }
        public Rectangle SourceRectangle(int index) { throw new NotImplementedException(); }
    }
}
