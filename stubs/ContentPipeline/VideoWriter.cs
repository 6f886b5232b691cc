// Part of the content builder extension that builds the stand-ins' assets (the SpriteSheetRuntime
// sprite sheet and the placeholder videos); Content.mgcb references it.
using System;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Astralia.ContentPipeline
{
    /// <summary>
    /// Writes width, height and length (in ticks) for the game's Video stand-in reader.
    /// </summary>
    [ContentTypeWriter]
    public class VideoWriter : ContentTypeWriter<VideoContent>
    {
        protected override void Write(ContentWriter output, VideoContent value)
        {
            output.Write(value.Width);
            output.Write(value.Height);
            output.Write(TimeSpan.FromSeconds(value.Duration).Ticks);
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Media.Video, Astralia";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Media.VideoReader, Astralia";
        }
    }
}
