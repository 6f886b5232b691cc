using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit
{
    /// <summary>
    /// Markup laid out once by <see cref="MarkupTextEngine.Compile"/>; drawing only places the
    /// finished words, images and videos.
    /// </summary>
    public class CompiledMarkup
    {
        private readonly List<MarkupRun> runs;

        internal CompiledMarkup(List<MarkupRun> runs, Vector2 size)
        {
            this.runs = runs;
            Size = size;
        }

        /// <summary>
        /// Width of the widest line and height of all lines together.
        /// </summary>
        public Vector2 Size { get; private set; }

        /// <summary>
        /// Draws inside the caller's SpriteBatch Begin/End, with the markup's top left corner at
        /// the given position.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            for (int i = 0; i < runs.Count; i++)
            {
                runs[i].Draw(spriteBatch, position);
            }
        }

        /// <summary>
        /// Stops the videos the markup plays; later draws leave their places empty.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < runs.Count; i++)
            {
                runs[i].Stop();
            }
        }
    }
}
