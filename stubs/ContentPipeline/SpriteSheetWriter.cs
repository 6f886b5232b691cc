// Part of the content builder extension that builds the stand-ins' assets (the SpriteSheetRuntime
// sprite sheet and the placeholder videos); Content.mgcb references it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Astralia.ContentPipeline
{
    /// <summary>
    /// Writes the texture, the count of sprites, then each sprite's name and rectangle, as
    /// SpriteSheetRuntime.SpriteSheetReader in the game reads them.
    /// </summary>
    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            output.WriteObject(value.Texture);
            output.Write(value.Names.Count);
            for (int i = 0; i < value.Names.Count; i++)
            {
                Rectangle rectangle = value.Rectangles[i];
                output.Write(value.Names[i]);
                output.Write(rectangle.X);
                output.Write(rectangle.Y);
                output.Write(rectangle.Width);
                output.Write(rectangle.Height);
            }
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheet, Astralia";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheetReader, Astralia";
        }
    }
}
