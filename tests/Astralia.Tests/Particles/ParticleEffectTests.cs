/*
 * Loads particle effects from the XML files under the test output's Content folder and checks how
 * they run over time. LoadEffect binds each loaded effect to the three-sprite sheet from Sheet.
 * Lit renders any draw call into an offscreen target and returns the coordinates of the non-black
 * pixels, so the tests can measure how visible an effect is and how far it has spread. Graphics
 * tests run inside GameThread.Run to get a device; the lifetime and pooling tests pass a null
 * texture because they never draw. Every test calls Reset, then advances the effect with fixed
 * Update steps and checks Active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Astralia.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Xunit;

namespace Astralia.Tests.Particles
{
    public class ParticleEffectTests
    {
        /// <summary>
        /// The path is resolved against the test assembly's base directory, so the particle XML
        /// files must be copied into Content beside the test binaries.
        /// </summary>
        private static readonly string ContentRoot = Path.Combine(AppContext.BaseDirectory, "Content");

        /// <summary>
        /// The sprites the particle files name, each a 2x2 white square of the given texture.
        /// </summary>
        internal static SpriteSheet Sheet(Texture2D texture)
        {
            // The values 0 to 2 index the rectangle list passed below, and all three entries are
            // the same 2x2 rectangle. These names must cover every sprite the particle files use,
            // because EveryParticleFileLoadsAndNamesKnownSprites loads all of them against this
            // sheet.
            var names = new Dictionary<string, int> { { "Particle", 0 }, { "Smoke", 1 }, { "Spark", 2 } };
            var rectangle = new Rectangle(0, 0, 2, 2);
            return new SpriteSheet(texture, names, new List<Rectangle> { rectangle, rectangle, rectangle });
        }

        internal static ParticleEffect LoadEffect(string name, SpriteSheet sheet)
        {
            ParticleEffect effect = ParticleEffect.Load(Path.Combine(ContentRoot, "Particles", name + ".xml"));
            // Initialize gets null as its first argument. The tests still call Reset before the
            // first Update.
            effect.Initialize(null, sheet);
            return effect;
        }

        /// <summary>
        /// Draws through the given draw call into a 256x256 target (world = pixels) and returns
        /// the lit pixels.
        /// </summary>
        internal static List<Vector2> Lit(Game game, Texture2D texture, BlendState blendState, Action<SpriteBatch> draw)
        {
            var device = game.GraphicsDevice;
            var lit = new List<Vector2>();
            using (var target = new RenderTarget2D(device, 256, 256))
            using (var spriteBatch = new SpriteBatch(device))
            {
                // The target is cleared to black, so any pixel that differs from black afterwards
                // was drawn by the call.
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                spriteBatch.Begin(SpriteSortMode.Deferred, blendState);
                draw(spriteBatch);
                spriteBatch.End();
                // The target is unbound from the device before GetData reads it back.
                device.SetRenderTarget(null);
                var pixels = new Color[256 * 256];
                target.GetData(pixels);
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Pixels are stored row by row, so index i maps to x = i % 256 and y = i /
                    // 256; for example, i = 513 gives (1, 2). Any pixel that is not exactly black
                    // counts, however faint.
                    if (pixels[i] != Color.Black) lit.Add(new Vector2(i % 256, i / 256));
                }
            }
            return lit;
        }

        /// <summary>
        /// The texture matches the 2x2 rectangles in Sheet. The caller owns it and disposes it.
        /// </summary>
        internal static Texture2D White(Game game)
        {
            var texture = new Texture2D(game.GraphicsDevice, 2, 2);
            texture.SetData(new[] { Color.White, Color.White, Color.White, Color.White });
            return texture;
        }

        /// <summary>
        /// Returns the average straight-line distance of the lit pixels from the centre, as a
        /// measure of spread. An empty list gives 0/0, which is NaN, so callers first assert that
        /// the list is not empty.
        /// </summary>
        private static float MeanDistance(List<Vector2> points, Vector2 center)
        {
            float sum = 0;
            foreach (Vector2 point in points) sum += Vector2.Distance(point, center);
            return sum / points.Count;
        }

        [Fact]
        public void AnExplosionFromItsFileBurstsSpreadsOutAndDies()
        {
            GameThread.Run(game =>
            {
                using (Texture2D texture = White(game))
                {
                    ParticleEffect effect = LoadEffect("smallExplosion", Sheet(texture));
                    var center = new Vector2(128, 128);
                    effect.Reset();
                    effect.Position = center;
                    // A single 0.02 s step after Reset must already put visible particles on
                    // screen.
                    effect.Update(0.02f);

                    List<Vector2> early = Lit(game, texture, BlendState.Additive, batch => effect.Draw(batch, BlendState.Additive));
                    Assert.NotEmpty(early);
                    // The explosion's emitter is additive, so the alpha pass draws nothing of it.
                    Assert.Empty(Lit(game, texture, BlendState.NonPremultiplied, batch => effect.Draw(batch, BlendState.NonPremultiplied)));

                    // Ten more steps bring the total to 0.22 s. The mean distance must then exceed
                    // the early value by more than 5 pixels, so the particles must be moving
                    // outward.
                    for (int i = 0; i < 10; i++) effect.Update(0.02f);
                    List<Vector2> later = Lit(game, texture, BlendState.Additive, batch => effect.Draw(batch, BlendState.Additive));
                    Assert.NotEmpty(later);
                    Assert.True(MeanDistance(later, center) > MeanDistance(early, center) + 5);
                    Assert.True(effect.Active);

                    // Twenty more steps bring the total to 0.62 s. By then every particle must be
                    // gone, the effect inactive, and nothing drawn.
                    for (int i = 0; i < 20; i++) effect.Update(0.02f);
                    Assert.False(effect.Active);
                    Assert.Empty(Lit(game, texture, BlendState.Additive, batch => effect.Draw(batch, BlendState.Additive)));
                }
            });
        }

        [Fact]
        public void AStreamRunsUntilStoppedThenEndsWithItsLastParticleOrAtOnce()
        {
            ParticleEffect effect = LoadEffect("rayContactBurn", Sheet(null));
            effect.Reset();
            // 100 steps of 0.05 s make 5 s of emission. The stream is still active afterwards, so
            // it does not end on its own within that time.
            for (int i = 0; i < 100; i++) effect.Update(0.05f);
            Assert.True(effect.Active);

            effect.Stop(false);
            // Still active until an update finds the last particle gone, so the manager sees it end.
            Assert.True(effect.Active);
            // One step after Stop(false) the effect is still active. It has ended by ten steps
            // later, 0.55 s after stopping.
            effect.Update(0.05f);
            Assert.True(effect.Active);
            for (int i = 0; i < 10; i++) effect.Update(0.05f);
            Assert.False(effect.Active);

            // Reset restarts the same instance after it has ended. Stop(true) then makes it
            // inactive at once, with no further Update needed.
            effect.Reset();
            effect.Update(0.05f);
            effect.Stop(true);
            Assert.False(effect.Active);
        }

        [Fact]
        public void TheManagerHandsOutItsPoolAndReusesEffectsThatEnded()
        {
            // The service container is empty, and the registration paths below are relative to
            // ContentRoot.
            var content = new ContentManager(new GameServiceContainer(), ContentRoot);
            var manager = new ParticleEffectManager(content, Sheet(null));
            // The last argument sets a pool of two SmallExplosion effects.
            manager.RegisterParticleEffect(ParticleEffectType.SmallExplosion, "Particles/smallExplosion.xml", 2);

            ParticleEffect first = manager.SpawnEffect(ParticleEffectType.SmallExplosion, new Vector2(10, 20));
            ParticleEffect second = manager.SpawnEffect(ParticleEffectType.SmallExplosion, Vector2.Zero);
            Assert.NotNull(first);
            Assert.NotNull(second);
            Assert.NotSame(first, second);
            Assert.Equal(new Vector2(10, 20), first.Position);
            // With both pooled effects handed out and still active, a third spawn returns null;
            // the pool does not grow.
            Assert.Null(manager.SpawnEffect(ParticleEffectType.SmallExplosion, Vector2.Zero));
            // A type never registered has no pool.
            Assert.Null(manager.SpawnEffect(ParticleEffectType.LargeExplosion, Vector2.Zero));

            // 40 steps of 0.02 s make 0.8 s, longer than the 0.62 s by which the first test saw
            // the explosion end. The manager's Update advances the effects it handed out, so both
            // become free again.
            for (int i = 0; i < 40; i++) manager.Update(0.02f);
            Assert.False(first.Active);
            ParticleEffect again = manager.SpawnEffect(ParticleEffectType.SmallExplosion, Vector2.Zero);
            // Either pooled instance may come back, and the spawn leaves it active again.
            Assert.True(again == first || again == second);
            Assert.True(again.Active);
        }

        [Fact]
        public void EveryParticleFileLoadsAndNamesKnownSprites()
        {
            string[] files = Directory.GetFiles(Path.Combine(ContentRoot, "Particles"), "*.xml");
            // The expected count of 16 matches the number of particle files, so it must change
            // whenever a file is added or removed.
            Assert.Equal(16, files.Length);
            foreach (string file in files)
            {
                // Each file is parsed, bound to the sheet and stepped once, so any failure to
                // parse a file or to find one of its sprites surfaces here as an exception.
                ParticleEffect effect = ParticleEffect.Load(file);
                effect.Initialize(null, Sheet(null));
                effect.Reset();
                effect.Update(0.02f);
            }
        }
    }
}
