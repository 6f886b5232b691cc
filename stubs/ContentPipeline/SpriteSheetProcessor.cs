// Part of the content builder extension that builds the stand-ins' assets (the SpriteSheetRuntime
// sprite sheet and the placeholder videos); Content.mgcb references it.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace Astralia.ContentPipeline
{
    /// <summary>
    /// Packs the sprites into one texture, in rows from the tallest sprite down, with a pixel of
    /// space around each so that filtering never reaches a neighbour. The texture then goes
    /// through the standard texture processor.
    /// </summary>
    [ContentProcessor(DisplayName = "Sprite Sheet Processor")]
    public class SpriteSheetProcessor : ContentProcessor<SpriteSheetContent, SpriteSheetContent>
    {
        private const int Padding = 1;
        private const int MinimumSheetWidth = 1024;

        public override SpriteSheetContent Process(SpriteSheetContent input, ContentProcessorContext context)
        {
            var bitmaps = new List<BitmapContent>(input.Sprites.Count);
            foreach (TextureContent sprite in input.Sprites)
            {
                sprite.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
                bitmaps.Add(sprite.Faces[0][0]);
            }

            int sheetWidth = MinimumSheetWidth;
            foreach (BitmapContent bitmap in bitmaps)
                sheetWidth = Math.Max(sheetWidth, bitmap.Width + 2 * Padding);

            // Shelf packing: place each sprite right of the last one, starting a new row when it
            // does not fit.
            var rectangles = new Rectangle[bitmaps.Count];
            int x = Padding, y = Padding, rowHeight = 0;
            foreach (int i in Enumerable.Range(0, bitmaps.Count).OrderByDescending(i => bitmaps[i].Height))
            {
                BitmapContent bitmap = bitmaps[i];
                if (x + bitmap.Width + Padding > sheetWidth)
                {
                    x = Padding;
                    y += rowHeight + Padding;
                    rowHeight = 0;
                }
                rectangles[i] = new Rectangle(x, y, bitmap.Width, bitmap.Height);
                x += bitmap.Width + Padding;
                rowHeight = Math.Max(rowHeight, bitmap.Height);
            }
            int sheetHeight = Math.Max(1, y + rowHeight + Padding);

            var sheetBitmap = new PixelBitmapContent<Color>(sheetWidth, sheetHeight);
            for (int i = 0; i < bitmaps.Count; i++)
            {
                BitmapContent.Copy(bitmaps[i], new Rectangle(0, 0, bitmaps[i].Width, bitmaps[i].Height), sheetBitmap, rectangles[i]);
            }
            var texture = new Texture2DContent();
            texture.Mipmaps.Add(sheetBitmap);

            var output = new SpriteSheetContent();
            output.Names.AddRange(input.Names);
            output.Rectangles.AddRange(rectangles);
            output.Texture = context.Convert<TextureContent, TextureContent>(texture, "TextureProcessor");
            return output;
        }
    }
}
