// Part of the content builder extension that builds the stand-ins' assets (the SpriteSheetRuntime
// sprite sheet and the placeholder videos); Content.mgcb references it.
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace Astralia.ContentPipeline
{
    /// <summary>
    /// Reads a sprite list: one sprite name a line, each naming the image Sprites/NAME.png next
    /// to the list. Blank lines are skipped.
    /// </summary>
    [ContentImporter(".txt", DisplayName = "Sprite Sheet Importer", DefaultProcessor = "SpriteSheetProcessor")]
    public class SpriteSheetImporter : ContentImporter<SpriteSheetContent>
    {
        public override SpriteSheetContent Import(string filename, ContentImporterContext context)
        {
            var sheet = new SpriteSheetContent();
            string spriteFolder = Path.Combine(Path.GetDirectoryName(filename), "Sprites");
            var textureImporter = new TextureImporter();
            foreach (string line in File.ReadAllLines(filename))
            {
                string name = line.Trim();
                if (name.Length == 0)
                    continue;

                string imageFile = Path.Combine(spriteFolder, name + ".png");
                context.AddDependency(imageFile);
                sheet.Names.Add(name);
                sheet.Sprites.Add(textureImporter.Import(imageFile, context));
            }
            return sheet;
        }
    }
}
