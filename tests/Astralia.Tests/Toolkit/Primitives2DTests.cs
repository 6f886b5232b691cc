/*
 * Draws a bar 10 long and 4 thick from (2, 3) into a black 32x16 target and reads every pixel
 * back. The test expects white exactly over x 2..11 and y 3..6 and black everywhere else.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Xunit;

namespace Astralia.Tests.Toolkit
{
    public class Primitives2DTests
    {
        [Fact]
        public void BarsFillTheirLengthAndThicknessFromTheirStartPoint()
        {
            GameThread.Run(game =>
            {
                var device = game.GraphicsDevice;
                using (var target = new RenderTarget2D(device, 32, 16))
                using (var spriteBatch = new SpriteBatch(device))
                {
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    spriteBatch.Begin();
                    // The arguments are start point, length, angle 0, colour and thickness. The
                    // expected pixels show the thickness growing downward from the start point,
                    // not centred on it.
                    spriteBatch.DrawLine(new Vector2(2, 3), 10, 0, Color.White, 4);
                    spriteBatch.End();
                    device.SetRenderTarget(null);

                    var pixels = new Color[32 * 16];
                    target.GetData(pixels);
                    int lit = 0;
                    for (int y = 0; y < 16; y++)
                    {
                        for (int x = 0; x < 32; x++)
                        {
                            bool inside = x >= 2 && x < 12 && y >= 3 && y < 7;
                            // Pixels come back row by row, so (x, y) is at y * 32 + x.
                            Assert.Equal(inside ? Color.White : Color.Black, pixels[y * 32 + x]);
                            lit += inside ? 1 : 0;
                        }
                    }
                    // 10 long by 4 thick gives 40 lit pixels.
                    Assert.Equal(40, lit);
                }
            });
        }
    }
}
