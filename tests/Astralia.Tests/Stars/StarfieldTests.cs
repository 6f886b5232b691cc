/*
 * Checks that the starfield fills the target with its sky colour and then lays each star layer
 * over it in order, tinted with the layer's colour. Each layer is offset by the draw position
 * times its own scale. Half-white striped textures, handed out by a content manager that holds
 * them in a dictionary, let single pixels show which layer covers them.
 */
using System.Collections.Generic;
using Astralia.Stars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Astralia.Tests.Stars
{
    public class StarfieldTests
    {
        /// <summary>
        /// Hands out textures made in code under asset names.
        /// </summary>
        private sealed class TextureContent : ContentManager
        {
            /// <summary>
            /// Maps each asset name to a texture built in code.
            /// </summary>
            private readonly Dictionary<string, Texture2D> textures;

            public TextureContent(GameServiceContainer services, Dictionary<string, Texture2D> textures)
                : base(services)
            {
                this.textures = textures;
            }

            public override T Load<T>(string assetName)
            {
                // The cast through object lets the one dictionary serve any T, and an unknown name
                // throws from the dictionary indexer.
                return (T) (object) textures[assetName];
            }
        }

        /// <summary>
        /// A 16x16 texture, opaque white where the predicate holds and transparent elsewhere.
        /// </summary>
        private static Texture2D Stripes(GraphicsDevice device, System.Func<int, int, bool> white)
        {
            var pixels = new Color[16 * 16];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Index i is read row by row, so x = i % 16 and y = i / 16, the order SetData
                // fills; for example, i = 17 is pixel (1, 1).
                pixels[i] = white(i % 16, i / 16) ? Color.White : Color.Transparent;
            }
            var texture = new Texture2D(device, 16, 16);
            texture.SetData(pixels);
            return texture;
        }

        [Fact]
        public void DrawsTheSkyThenScrollsEachLayerByItsOwnScale()
        {
            GameThread.Run(game =>
            {
                var device = game.GraphicsDevice;
                var sky = new Color(0, 0, 64);
                var textures = new Dictionary<string, Texture2D>
                {
                    { "Textures/Columns", Stripes(device, (x, y) => x < 8) },
                    { "Textures/Rows", Stripes(device, (x, y) => y < 8) },
                };
                // Each layer is given a texture name, a tint and a scroll scale: columns in red at
                // 0.5, then rows in lime at 0.25.
                var starfield = new Starfield(Vector2.Zero, device, new TextureContent(game.Services, textures), sky,
                                              "Textures/Columns", Color.Red, 0.5f, "Textures/Rows", Color.Lime, 0.25f);
                // LoadContent is called once before any drawing and is paired with UnloadContent
                // at the end.
                starfield.LoadContent();

                using (var target = new RenderTarget2D(device, 32, 32))
                {
                    var pixels = new Color[32 * 32];
                    // Every call draws into the same 32x32 target and reuses one pixel buffer. It
                    // returns a new four-colour array, so earlier results stay as they were.
                    System.Func<Vector2, Color[]> draw = position =>
                    {
                        device.SetRenderTarget(target);
                        starfield.Draw(ref position);
                        device.SetRenderTarget(null);
                        target.GetData(pixels);
                        // The samples are (4,4), (12,4), (4,12) and (12,12), at index y * 32 + x.
                        // Each lies in a different quadrant of the 16-pixel stripes: for example,
                        // (4,12) is inside a column stripe (x < 8) and outside a row stripe (y >=
                        // 8).
                        return new[] { pixels[4 * 32 + 4], pixels[4 * 32 + 12], pixels[12 * 32 + 4], pixels[12 * 32 + 12] };
                    };

                    // Rows (the second layer) lie over columns (the first); both let the sky through.
                    Assert.Equal(new[] { Color.Lime, Color.Lime, Color.Red, sky }, draw(Vector2.Zero));

                    // (16, 32) moves the columns by 8 pixels (scale 0.5) and the rows by 8 (scale 0.25).
                    Assert.Equal(new[] { sky, Color.Red, Color.Lime, Color.Lime }, draw(new Vector2(16, 32)));
                }

                // The test built these textures itself, so it disposes them after the starfield
                // has unloaded.
                starfield.UnloadContent();
                foreach (Texture2D texture in textures.Values) texture.Dispose();
            });
        }
    }
}
