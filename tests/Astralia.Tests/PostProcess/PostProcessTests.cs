/*
 * Runs 1280x720 scenes through PostProcessComponent chains assembled the way the tests' comments
 * describe for the game, and reads back sampled pixels. Render draws the scene between BeginDraw
 * and Draw; Draw runs the chain in the order effects were added and writes the result to the
 * target that is read back. The blur passes come in pairs, each stepping one texel along its own
 * axis. Shockwave tests share the static ShockwaveEffect pool, which StartShockwave reinitialises
 * with a single instance. A finished shockwave leaves the chain during Update and becomes
 * fetchable from the pool again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.PostProcess;
using Xunit;

namespace Astralia.Tests.PostProcess
{
    public class PostProcessTests
    {
        private const int Width = 1280;
        private const int Height = 720;

        /// <summary>
        /// Draws the scene between BeginDraw and Draw, as Gameplay does, and reads the result.
        /// </summary>
        private static Color[] Render(Game game, PostProcessComponent component, Action<SpriteBatch> scene)
        {
            var device = game.GraphicsDevice;
            using (var target = new RenderTarget2D(device, Width, Height))
            using (var spriteBatch = new SpriteBatch(device))
            {
                component.BeginDraw();
                spriteBatch.Begin();
                scene(spriteBatch);
                spriteBatch.End();
                // Draw writes the processed frame into the target. The target is then unbound
                // before GetData reads it.
                component.Draw(target);
                device.SetRenderTarget(null);
                var pixels = new Color[Width * Height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// A horizontal pass, then a vertical one, stepping one texel, as the game's callers do.
        /// </summary>
        private static void AddSeparableBlur(PostProcessComponent component, string secondName, float scale, float amount)
        {
            var horizontal = new GaussianBlur(component, "BlurredHorizontally", scale) { BlurAmount = amount };
            // Dx is set to 1/Width, one texel at the pass's own size; the vertical pass below sets
            // Dy to 1/Height instead. Each pass sets only its own axis.
            horizontal.Dx = 1f / horizontal.Width;
            component.AddEffect(horizontal);
            var vertical = new GaussianBlur(component, secondName, scale) { BlurAmount = amount };
            vertical.Dy = 1f / vertical.Height;
            component.AddEffect(vertical);
        }

        /// <summary>
        /// A pool of one whose shockwave starts at the centre, as ExplosionAttribute starts it.
        /// </summary>
        private static ShockwaveEffect StartShockwave(PostProcessComponent component)
        {
            // The pool holds one instance, so a second Fetch returns null while this shockwave is
            // out.
            ShockwaveEffect.InitPool(1, component);
            ShockwaveEffect shockwave = ShockwaveEffect.Pool.Fetch();
            // The shockwave is centred at (640, 360) and set to last 0.5 s.
            shockwave.Position = new Vector2(Width / 2, Height / 2);
            shockwave.Duration = 0.5f;
            shockwave.Start();
            component.AddEffect(shockwave);
            return shockwave;
        }

        private static void Fill(SpriteBatch spriteBatch, int x, int y, int width, int height, Color color)
        {
            // A line at angle 0 with thickness equal to height fills the rectangle starting at (x,
            // y). The final test confirms this: (710, 361) is orange and (690, 361) is left black.
            spriteBatch.DrawLine(new Vector2(x, y), width, 0, color, height);
        }

        private static Color At(Color[] pixels, int x, int y)
        {
            // Pixels are stored row by row; for example, (300, 300) is at index 300 * 1280 + 300 =
            // 384300.
            return pixels[y * Width + x];
        }

        private static void Near(int expected, int actual, int tolerance)
        {
            // The tolerance is inclusive on both sides; for example, expected 128 with tolerance 2
            // accepts 126 to 130.
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
        }

        [Fact]
        public void MenuChainTintsTheBlurredGreyImageGreen()
        {
            GameThread.Run(game =>
            {
                // Built as VideoBackgroundScreen builds it.
                var component = new PostProcessComponent(game);
                AddSeparableBlur(component, "BlurredVertically", 0.5f, 1);
                component.AddEffect(new MonochromeEffect(component));
                component.AddEffect(new ColorTintEffect(component) { Color = Color.Green });
                Color[] pixels = Render(game, component, spriteBatch =>
                {
                    // The left half is drawn white and the right half pure red, meeting at x =
                    // 640.
                    Fill(spriteBatch, 0, 0, 640, Height, Color.White);
                    Fill(spriteBatch, 640, 0, 640, Height, new Color(255, 0, 0));
                });
                // Both samples lie more than 300 pixels from the boundary, so the blur does not
                // mix the two halves at these points.
                Color white = At(pixels, 300, 300);
                Color red = At(pixels, 1000, 300);
                // After the grey and green passes, the white half keeps only green, at about 128,
                // and the red half becomes a darker green of about 38.
                Assert.Equal(0, white.R);
                Assert.Equal(0, white.B);
                Near(128, white.G, 2);
                Assert.Equal(0, red.R);
                Near(38, red.G, 2);
            });
        }

        [Fact]
        public void BloomChainAddsAGlowAroundBrightPartsOnly()
        {
            GameThread.Run(game =>
            {
                // Built as Gameplay builds it when bloom is on.
                var component = new PostProcessComponent(game);
                component.AddEffect(new BloomExtractEffect(component, "PreBloom"));
                AddSeparableBlur(component, "BlurredBothWays", 0.75f, 4);
                component.AddEffect(new BloomCombineEffect(component) { BloomIntensity = 0.8f });
                // A dark grey background with a white 40x40 square covering x 600 to 640 and y 340
                // to 380.
                var grey = new Color(40, 40, 40);
                Color[] pixels = Render(game, component, spriteBatch =>
                {
                    Fill(spriteBatch, 0, 0, Width, Height, grey);
                    Fill(spriteBatch, 600, 340, 40, 40, Color.White);
                });
                // The square's centre stays pure white. Points 5 pixels right of the square and 5
                // pixels above it must gain a glow above 60 in red.
                Assert.Equal(Color.White, At(pixels, 620, 360));
                Assert.True(At(pixels, 645, 360).R > 60);
                Assert.True(At(pixels, 620, 335).R > 60);
                // Points far from the square keep the exact grey, so the dark background produces
                // no bloom of its own.
                Assert.Equal(grey, At(pixels, 100, 100));
                Assert.Equal(grey, At(pixels, 620, 500));
            });
        }

        [Fact]
        public void RippleDisplacesPixelsAroundItsRingOnly()
        {
            GameThread.Run(game =>
            {
                var component = new PostProcessComponent(game);
                StartShockwave(component);
                // Update advances the shockwave 0.25 s, half of its 0.5 s duration, before the
                // frame is rendered.
                component.Update(0.25f);
                // Draws 8-pixel white stripes every 16 pixels on black, so any displacement shows
                // as a pixel that does not match the pattern.
                Action<SpriteBatch> stripes = spriteBatch =>
                {
                    for (int x = 0; x < Width; x += 16)
                    {
                        Fill(spriteBatch, x, 0, 8, Height, Color.White);
                    }
                };
                Color[] pixels = Render(game, component, stripes);

                int moved = 0;
                // This span of row 360 lies 100 to 220 pixels right of the centre. A pixel counts
                // as moved when its brightness disagrees with the undisturbed stripe pattern, and
                // more than 10 must disagree.
                for (int x = 740; x < 860; x++)
                {
                    bool white = x % 16 < 8;
                    moved += At(pixels, x, 360).R > 128 != white ? 1 : 0;
                }
                Assert.True(moved > 10, moved + " pixels moved near the ring");
                // Row 100 below x = 400 is far from the centre and must match the stripes exactly.
                for (int x = 0; x < 400; x++)
                {
                    Assert.Equal(x % 16 < 8 ? Color.White : Color.Black, At(pixels, x, 100));
                }
            });
        }

        [Fact]
        public void FinishedShockwaveLeavesTheChainForItsPool()
        {
            GameThread.Run(game =>
            {
                var component = new PostProcessComponent(game);
                ShockwaveEffect shockwave = StartShockwave(component);
                Assert.Null(ShockwaveEffect.Pool.Fetch());
                // 0.3 s is still inside the 0.5 s duration, so the pool stays empty. The second
                // update brings the total to 0.6 s, which ends the shockwave.
                component.Update(0.3f);
                Assert.Null(ShockwaveEffect.Pool.Fetch());
                component.Update(0.3f);

                // The same instance comes back from the pool once it has finished.
                Assert.Same(shockwave, ShockwaveEffect.Pool.Fetch());
                // With the chain empty the scene is copied as it is.
                Color[] pixels = Render(game, component, spriteBatch => Fill(spriteBatch, 700, 360, 50, 4, Color.Orange));
                Assert.Equal(Color.Orange, At(pixels, 710, 361));
                Assert.Equal(Color.Black, At(pixels, 690, 361));
            });
        }
    }
}
