/*
 * Checks that a TrailAttribute built from an item's TrailType and TrailPoint0 properties starts
 * one pooled trail, but only once the item is on a level's layer and however often it is asked. It
 * then steps the body and the particle manager together and reads back the lit pixels to see the
 * trail follow the body, fade when the body stops, and stay dark after StopEffects. The last
 * spawns show that stopping hands both pooled trails back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Astralia.Attributes;
using Astralia.Gleed2D;
using Astralia.Particles;
using Astralia.Physics;
using Astralia.Tests.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Astralia.Tests.Particles
{
    public class TrailTests
    {
        /// <summary>
        /// Lets the test make a CircleBody straight from an item with Initialize, without loading a
        /// level.
        /// </summary>
        private sealed class Body : CircleBody
        {
            public Body(Item item)
            {
                Initialize(item);
            }
        }

        [Fact]
        public void ATrailStreamsBehindItsMovingBodyAndStopsWithIt()
        {
            GameThread.Run(game =>
            {
                using (Texture2D texture = ParticleEffectTests.White(game))
                {
                    var content = new ContentManager(game.Services, Path.Combine(AppContext.BaseDirectory, "Content"));
                    var manager = new ParticleEffectManager(content, ParticleEffectTests.Sheet(texture));
                    // The last argument is the pool size; the spawn checks below count against
                    // these two trails.
                    manager.RegisterParticleEffect(ParticleEffectType.PlayerShipTrail, "Particles/playerShipTrail.xml", 2);

                    // Heading down the screen (+Y), with the trail point 10 units behind the centre.
                    var item = new TextureItem { Position = new Vector2(100, 40), Rotation = MathHelper.PiOver2 };
                    item.CustomProperties.SetCustomProperty("TrailType", "playerShipTrail");
                    item.CustomProperties.SetCustomProperty("TrailPoint0", new CircleItem { Position = new Vector2(-10, 0) });
                    var body = new Body(item);
                    var trail = new TrailAttribute(body);

                    // Built before the item is on a level's layer: nothing to start yet.
                    trail.StartEffects();
                    // The proxy answers only the World and ParticleEffectManager getters and
                    // throws NotSupportedException for any other IGameplay member, so a trail that
                    // uses more of the gameplay fails here.
                    var gameplay = DispatchProxy.Create<IGameplay, PhysicsWorld.GameplayLayers>();
                    ((PhysicsWorld.GameplayLayers) (object) gameplay).ParticleEffectManager = manager;
                    new Layer { Level = new Level { Gameplay = gameplay } }.Add(item);
                    trail.StartEffects();
                    trail.StartEffects();
                    // Started once: one of the two pooled trails is still free.
                    ParticleEffect spare = manager.SpawnEffect(ParticleEffectType.PlayerShipTrail, Vector2.Zero);
                    Assert.NotNull(spare);
                    // Stopped so it adds nothing to the drawings below and does not hold a slot
                    // when the two final spawns are counted.
                    spare.Stop(false);

                    Action<int> run = frames =>
                    {
                        for (int i = 0; i < frames; i++)
                        {
                            // The body moves first, then the manager, both by the same 1/60 s, as
                            // in one game frame.
                            body.Integrate(1 / 60f);
                            manager.Update(1 / 60f);
                        }
                    };
                    // Draws every active effect additively and returns the positions of the pixels
                    // it lit.
                    Func<List<Vector2>> draw = () => ParticleEffectTests.Lit(game, texture, BlendState.Additive, batch => manager.Draw(batch, BlendState.Additive));

                    body.Velocity = new Vector2(0, 240);
                    // 20 frames at 240 units a second move the body 80 units down, from y 40 to
                    // 120.
                    run(20);
                    List<Vector2> lit = draw();
                    Assert.NotEmpty(lit);
                    float top = float.MaxValue, bottom = float.MinValue;
                    foreach (Vector2 pixel in lit)
                    {
                        // The margins around x 100 and y 30 to 110 leave room for the particles'
                        // own size.
                        Assert.InRange(pixel.X, 94, 106);
                        Assert.InRange(pixel.Y, 15, 115);
                        top = Math.Min(top, pixel.Y);
                        bottom = Math.Max(bottom, pixel.Y);
                    }
                    // Spread along the way the body went, from (100, 30) to (100, 110); the oldest
                    // particles have shrunk below a pixel, so the trail's visible start lies later.
                    Assert.True(top < 70 && bottom > 95);

                    // Standing still, the trail lets its particles fade and makes no new ones.
                    body.Velocity = Vector2.Zero;
                    // One second of frames, enough for the earlier particles to fade out.
                    run(60);
                    Assert.Empty(draw());

                    // After this, moving the body again must not bring the trail back.
                    trail.StopEffects();
                    body.Velocity = new Vector2(0, 240);
                    run(20);
                    Assert.Empty(draw());
                    // Both pooled trails are free again.
                    Assert.NotNull(manager.SpawnEffect(ParticleEffectType.PlayerShipTrail, Vector2.Zero));
                    Assert.NotNull(manager.SpawnEffect(ParticleEffectType.PlayerShipTrail, Vector2.Zero));
                }
            });
        }
    }
}
