using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Toolkit
{
    public class MarkupTextEngine
    {
        public MarkupTextEngine(Func<string, SpriteFont> fontResolver, Func<string, Texture2D> imageResolver, Func<string, bool> conditionResolver, Func<string, Video> videoResolver)
        {
        }

        public CompiledMarkup Compile(string markup, float width)
        {
            throw new NotImplementedException();
        }
    }
}
