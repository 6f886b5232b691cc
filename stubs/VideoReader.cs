// Content reader for the Video stand-in (stubs/Video.cs): reads the width, height and length
// that the content builder extension in stubs/ContentPipeline writes.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            var graphicsDeviceService = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            var duration = TimeSpan.FromTicks(input.ReadInt64());
            return new Video(graphicsDeviceService.GraphicsDevice, width, height, duration);
        }
    }
}
