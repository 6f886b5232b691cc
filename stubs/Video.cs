// Stand-in for XNA's Microsoft.Xna.Framework.Media.Video: MonoGame DesktopGL has no video
// playback (loading a Video throws NotImplementedException there). Compiled into the program, so
// it takes the place of MonoGame's type. A video here is only its frame size and length; its
// frames are blank. The assets are built by the content builder extension in stubs/ContentPipeline.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        private readonly GraphicsDevice graphicsDevice;
        private Texture2D blankFrame;

        internal Video(GraphicsDevice graphicsDevice, int width, int height, TimeSpan duration)
        {
            this.graphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            Duration = duration;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The one frame every position of the video shows: opaque dark grey at the video's size,
        /// so the place where a video plays can be seen. Made on first use and shared by all
        /// players of this video.
        /// </summary>
        internal Texture2D BlankFrame
        {
            get
            {
                if (blankFrame == null)
                {
                    blankFrame = new Texture2D(graphicsDevice, Width, Height);
                    var pixels = new Color[Width * Height];
                    Array.Fill(pixels, new Color(48, 48, 48));
                    blankFrame.SetData(pixels);
                }
                return blankFrame;
            }
        }
    }
}
