// Part of the content builder extension that builds the stand-ins' assets (the SpriteSheetRuntime
// sprite sheet and the placeholder videos); Content.mgcb references it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace Astralia.ContentPipeline
{
    /// <summary>
    /// A sprite sheet while it is built: first the named sprite images, then, once packed, the
    /// sheet texture with one source rectangle per name (in the same order as the names).
    /// </summary>
    public class SpriteSheetContent
    {
        public readonly List<string> Names = new List<string>();
        public readonly List<TextureContent> Sprites = new List<TextureContent>();
        public readonly List<Rectangle> Rectangles = new List<Rectangle>();
        public TextureContent Texture;
    }
}
