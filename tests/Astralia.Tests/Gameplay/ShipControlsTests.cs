using System;
using Astralia.Ai;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Astralia.Tests.Gameplay
{
    /// <summary>
    /// The ship's own controls in a level: slow time, and the cargo it takes from a builder.
    /// </summary>
    public class ShipControlsTests
    {
        [Fact]
        public void SlowTimeStartsWithOnePressAfterItRanOutWithTheBlaster()
        {
            GameThread.Run(game =>
            {
                using (var run = new LevelRun(game, 1))
                {
                    run.Press(Keys.Enter);
                    // The blaster, selected at the start, switches the targeting system off.
                    run.Press(Keys.LeftShift);
                    Assert.True(run.Gameplay.IsSlowTime);
                    Assert.True(run.RunUntil(() => !run.Gameplay.IsSlowTime, 10));
                    run.Press(Keys.LeftShift);
                    Assert.True(run.Gameplay.IsSlowTime);
                }
            });
        }

        [Fact]
        public void CargoRecycledOrDroppedGoesBackToItsPool()
        {
            GameThread.Run(game =>
            {
                using (var run = new LevelRun(game, 2))
                {
                    run.Press(Keys.Enter);
                    var builder = (CapitalShip) run.World("Yard").Controller;
                    Func<Item> build = () =>
                    {
                        // As the build menu does: the player's materia pays the yard.
                        builder.MateriaAttribute.Amount += 50;
                        builder.AddToProductionLine("Superbomb");
                        Assert.True(run.RunUntil(() => builder.AvailableItem != null, 6));
                        return builder.AvailableItem;
                    };

                    // The pool hands out the last item given back, so the next build is the same bomb.
                    Item bomb = build();
                    builder.Recycle();
                    run.Frame();
                    Assert.DoesNotContain(bomb, run.Gameplay.Bullets.Items);
                    Assert.Same(bomb, build());

                    // Taken away from the yard and dropped there, the same again.
                    Vector2 away = run.Gameplay.Player.Position;
                    Assert.True(run.FlyUntil(() => bomb.Position, () => run.Player.Cargo == bomb, 10));
                    Assert.True(run.FlyUntil(() => away, () => Vector2.Distance(run.Gameplay.Player.Position, away) < 50, 10));
                    run.Idle();
                    run.Press(Keys.B);
                    Assert.Null(run.Player.Cargo);
                    Assert.Same(bomb, build());
                }
            });
        }
    }
}
