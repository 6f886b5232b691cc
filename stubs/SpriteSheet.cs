// Stand-in for the SpriteSheetRuntime library (not served by any registry): one texture that
// holds every sprite, with a named source rectangle for each. The content builder extension in
// stubs/ContentPipeline packs the sheet; SpriteSheetReader reads what it writes.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        private readonly Dictionary<string, int> spriteNames;
        private readonly List<Rectangle> spriteRectangles;

        public SpriteSheet(Texture2D texture, Dictionary<string, int> spriteNames, List<Rectangle> spriteRectangles)
        {
            Texture = texture;
            this.spriteNames = spriteNames;
            this.spriteRectangles = spriteRectangles;
        }

        public Texture2D Texture { get; private set; }

        /// <summary>
        /// The index of the named sprite; an unknown name throws KeyNotFoundException.
        /// </summary>
        public int GetIndex(string name)
        {
            return spriteNames[name];
        }

        public Rectangle SourceRectangle(int index)
        {
            return spriteRectangles[index];
        }
    }

    /// <summary>
    /// Reads the texture, then the count of sprites, then each sprite's name and rectangle.
    /// </summary>
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            Texture2D texture = input.ReadObject<Texture2D>();
            int count = input.ReadInt32();
            var names = new Dictionary<string, int>(count);
            var rectangles = new List<Rectangle>(count);
            for (int i = 0; i < count; i++)
            {
                names.Add(input.ReadString(), i);
                rectangles.Add(new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            }
            return new SpriteSheet(texture, names, rectangles);
        }
    }
}
