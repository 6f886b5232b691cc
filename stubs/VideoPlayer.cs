// Stand-in for XNA's Microsoft.Xna.Framework.Media.VideoPlayer: MonoGame DesktopGL throws
// NotImplementedException on new VideoPlayer(). Compiled into the program, so it takes the place
// of MonoGame's type. It keeps the play state, the position (by real time, as a player has no
// Update) and looping; every frame it shows is the video's blank frame.
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class VideoPlayer
    {
        private readonly Stopwatch clock = new Stopwatch();
        private Video video;

        public bool IsLooped { get; set; }

        /// <summary>
        /// Kept for callers; the stand-in plays no sound either way.
        /// </summary>
        public bool IsMuted { get; set; }

        /// <summary>
        /// Playing until a video that does not loop reaches its end, then Stopped.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (clock.IsRunning && !IsLooped && clock.Elapsed >= video.Duration)
                {
                    clock.Reset();
                }
                return clock.IsRunning ? MediaState.Playing : MediaState.Stopped;
            }
        }

        /// <summary>
        /// Plays the video from its start.
        /// </summary>
        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        public void Stop()
        {
            clock.Reset();
        }

        /// <summary>
        /// The frame at the current position.
        /// </summary>
        public Texture2D GetTexture()
        {
            return video.BlankFrame;
        }
    }
}
