/*
 * Each test loads a level through LevelRun on the game's thread and drives it with simulated keys,
 * mouse and flights. It checks the HUD, world items, game state, end screens and profile as play
 * goes on. RunUntil and FlyUntil report whether their condition came true within the given
 * seconds, so every wait is asserted. Items are looked up by name with run.World, and an item
 * whose Layer becomes null is treated as gone from the level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Astralia.Ai;
using Astralia.GameStates;
using Astralia.Gleed2D;
using Astralia.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Toolkit.GameStates;
using Xunit;

namespace Astralia.Tests.Gameplay
{
    /// <summary>
    /// The shipped levels, with the real prototypes and HUD, played through the program.
    /// </summary>
    public class LevelPlayTests
    {
        /// <summary>
        /// Casts the item's controller to IHpAware, so only items whose controller has hit points
        /// may be passed.
        /// </summary>
        private static float Hp(Item item)
        {
            return ((IHpAware) item.Controller).HpAttribute.Amount;
        }

        private static void SkipDialog(LevelRun run)
        {
            // The dialog must appear within 0.1 s of the run starting.
            Assert.True(run.RunUntil(() => run.Gameplay.Hud.GetItemByName("TextBox").Visible, 0.1f));
            Vector2 start = run.Gameplay.Player.Position;
            // A full second with the dialog up leaves the ship where it was, so play waits on the
            // dialog.
            run.Run(1);
            Assert.Equal(start, run.Gameplay.Player.Position);
            // Enter closes the dialog at once.
            run.Press(Keys.Enter);
            Assert.False(run.Gameplay.Hud.GetItemByName("TextBox").Visible);
        }

        [Fact]
        public void TheOutpostIsWonAtTheBeaconWithBothTurretsShotDown()
        {
            GameThread.Run(game =>
            {
                using (var run = new LevelRun(game, 1))
                {
                    SkipDialog(run);
                    // At the start only the beacon is marked, and the timed trigger's indicator is
                    // shown.
                    Assert.Contains(run.World("BeaconMarker"), run.Gameplay.PoiMarkers);
                    Assert.True(run.Gameplay.Hud.GetItemByName("TimedTriggerIndicator").Visible);

                    Vector2 beacon = run.World("Beacon").Position;
                    // Flies to the beacon until its checkpoint is recorded, within 10 s.
                    Assert.True(run.FlyUntil(() => beacon, () => run.Gameplay.CheckPoints.Contains("Beacon"), 10));
                    // The markers have moved on to the turrets only after one more frame.
                    run.Frame();
                    Assert.DoesNotContain(run.World("BeaconMarker"), run.Gameplay.PoiMarkers);
                    Assert.Contains(run.World("Turret2Marker"), run.Gameplay.PoiMarkers);
                    Assert.True(run.Gameplay.Hud.GetItemByName("QuickMessage").Visible);
                    // The two drones keep up in formation.
                    Item[] drones = run.Gameplay.World.Items.Where(i => i.Controller is PlayerFighter).ToArray();
                    Assert.Equal(2, drones.Length);
                    // Each drone stays between 30 and 300 units from the ship.
                    Assert.All(drones, d => Assert.InRange(Vector2.Distance(d.Position, run.Gameplay.Player.Position), 30, 300));

                    foreach (string name in new[] { "Turret1", "Turret2" })
                    {
                        Item turret = run.World(name);
                        // Flies at each turret with the trailing flag set until its hit points
                        // reach zero, allowing up to 30 s per turret.
                        Assert.True(run.FlyUntil(() => turret.Position, () => Hp(turret) <= 0, 30, true), name + " still stands");
                    }
                    run.Idle();
                    Assert.True(run.RunUntil(() => run.Gameplay.CheckPoints.Contains("Turrets"), 1));
                    Assert.True(run.Player.HpAttribute.Amount > 0);
                    Assert.Empty(run.Gameplay.PoiMarkers);

                    Assert.True(run.RunUntil(() => run.Gameplay.GameState == GameState.GameWon, 1));
                    // The win screen is absent 4.5 s after the win and present before 5.5 s, which
                    // pins its delay between the two.
                    run.Run(4.5f);
                    Assert.False(run.Showing("LevelWinScreen"));
                    Assert.True(run.RunUntil(() => run.Showing("LevelWinScreen"), 1));
                    Assert.False(run.Showing("LevelLoseScreen"));

                    // Continue goes on to the next episode's story, with this one in the history.
                    Profile profile = game.Services.Get<Profile>();
                    // The history entry at 1, matching the level passed to LevelRun, is marked
                    // completed.
                    Assert.True(profile.Data.PlayingHistory[1].Completed);
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is AstraliaStoryScreen, 1));
                    Assert.Equal(2, profile.Data.CurrentLevel);
                    // Clears the history that this win recorded.
                    profile.Data.PlayingHistory.Clear();
                }
            });
        }

        [Fact]
        public void TheOutpostIsLostWhenTheTurretsDestroyTheShip()
        {
            GameThread.Run(game =>
            {
                using (var run = new LevelRun(game, 1))
                {
                    SkipDialog(run);
                    // Drone weapons off: the ship and its drones only take fire.
                    run.Press(Keys.D5);
                    // The midpoint of the two turrets, moved 250 units towards -X.
                    Vector2 between = (run.World("Turret1").Position + run.World("Turret2").Position) / 2 - new Vector2(250, 0);
                    Item warning = run.World("HullWarning");
                    // Flies there until the HullWarning trigger leaves the level, within 40 s; by
                    // then the hull is at 50 or less.
                    Assert.True(run.FlyUntil(() => between, () => warning.Layer == null, 40));
                    Assert.True(run.Player.HpAttribute.Amount <= 50);
                    Assert.True(run.RunUntil(() => run.Gameplay.GameState == GameState.GameLost, 30));
                    // A lost ship is taken off its layer.
                    Assert.Null(run.Gameplay.Player.Layer);
                    Assert.True(run.RunUntil(() => run.Showing("LevelLoseScreen"), 5.5f));
                    Assert.False(run.Showing("LevelWinScreen"));

                    // Retry tells the episode's story again.
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is AstraliaStoryScreen, 1));
                    // A loss leaves the current level at 1.
                    Assert.Equal(1, game.Services.Get<Profile>().Data.CurrentLevel);
                }
            });
        }

        [Fact]
        public void TheNestLevelBuildsAtTheYardFightsAndIsWonWithTheNest()
        {
            GameThread.Run(game =>
            {
                using (var run = new LevelRun(game, 2))
                {
                    SkipDialog(run);
                    Item carrier = run.World("Carrier");
                    Vector2 berth = carrier.Position;
                    Faction humans = (Faction) run.World("HumanFaction").Controller;
                    // Evaluated again on each call, so it also sees fighters launched later.
                    Func<IEnumerable<AiFighter>> fighters = () => run.Gameplay.World.Items.Select(i => i.Controller).OfType<AiFighter>();

                    // The dock's squads take off; after 20 s the carrier follows its route.
                    Assert.True(run.RunUntil(() => fighters().Any(f => f.FactionAttribute.Faction == humans), 20));
                    Item departure = run.World("CarrierDeparts");
                    // The CarrierDeparts trigger leaves the level within 20 s, and 2 s later the
                    // carrier has moved from its starting spot.
                    Assert.True(run.RunUntil(() => departure.Layer == null, 20));
                    run.Run(2);
                    Assert.NotEqual(berth, carrier.Position);

                    // To the yard: checkpoint, fence down; the sentries come on after the yard's message, with their own.
                    Item yard = run.World("Yard");
                    // Arrival means being within 30 units of the yard, and it must happen inside
                    // 10 s.
                    Assert.True(run.FlyUntil(() => yard.Position, () => Vector2.Distance(run.Gameplay.Player.Position, yard.Position) < 30, 10));
                    Assert.Contains("Yard", run.Gameplay.CheckPoints);
                    Assert.False(run.World("YardFence").Active);
                    run.Idle();
                    // Right after arrival the first sentry is still off; both sentries come on
                    // within 8 s.
                    Assert.False(run.World("Sentry1").Active);
                    Assert.True(run.RunUntil(() => run.World("Sentry1").Active && run.World("Sentry2").Active, 8));
                    Assert.True(run.Gameplay.Hud.GetItemByName("QuickMessage").Visible);

                    // Build a turret, collect it and set it down.
                    var builder = (CapitalShip) yard.Controller;
                    float materia = run.Player.MateriaAttribute.Amount;
                    // Space opens the building menu and Enter buys its selected entry, which costs
                    // 30 materia.
                    run.Press(Keys.Space);
                    Assert.True(run.Gameplay.Hud.GetLayerByName("YardBuildingMenu").Visible);
                    run.Press(Keys.Enter);
                    Assert.False(run.Gameplay.Hud.GetLayerByName("YardBuildingMenu").Visible);
                    Assert.Equal(materia - 30, run.Player.MateriaAttribute.Amount);
                    // The built turret becomes the yard's AvailableItem within 4 s.
                    Assert.True(run.RunUntil(() => builder.AvailableItem != null, 4));
                    Item turret = builder.AvailableItem;
                    // Flying onto the turret until it becomes the ship's cargo picks it up.
                    Assert.True(run.FlyUntil(() => turret.Position, () => run.Player.Cargo == turret, 10));
                    run.Idle();
                    // A second Space sets the turret down, and the placed turret belongs to the
                    // human faction.
                    run.Press(Keys.Space);
                    Assert.Null(run.Player.Cargo);
                    Assert.Same(humans, ((AiTurret) turret.Controller).FactionAttribute.Faction);

                    // Through the gate: the hive appears; the nest's squads attack the ship.
                    Item gateTurret = run.World("GateTurret");
                    Item gateDown = run.World("GateDown");
                    // Fires at the gate turret until the GateDown trigger leaves the level, within
                    // 40 s.
                    Assert.True(run.FlyUntil(() => gateTurret.Position, () => gateDown.Layer == null, 40, true));
                    Assert.False(run.World("GateNorth").Active);
                    Assert.True(run.World("Sentry3").Active);
                    Item nest = run.World("Nest");
                    // The ship repairs itself with materia (Building starts on Repair): the lowest hp counts.
                    float lowest = run.Player.HpAttribute.FullAmount;
                    Assert.True(run.FlyUntil(() => nest.Position, () =>
                    {
                        lowest = Math.Min(lowest, run.Player.HpAttribute.Amount);
                        return lowest < run.Player.HpAttribute.FullAmount;
                    }, 30));
                    Assert.Contains(run.Gameplay.World.Items, i => i.Name.StartsWith("MonsterHive"));
                    Assert.Contains(fighters(), f => f.FactionAttribute.Faction != humans);

                    // The nest falls: its relay goes with it and the level is won.
                    Item relay = run.World("Relay");
                    // Shoots the nest down within 40 s. The game is then won within 1 s, and the
                    // relay is dead along with the nest.
                    Assert.True(run.FlyUntil(() => nest.Position, () => Hp(nest) <= 0, 40, true));
                    Assert.True(run.RunUntil(() => run.Gameplay.GameState == GameState.GameWon, 1));
                    Assert.True(((IHpAware) relay.Controller).HpAttribute.Dead);
                    Assert.True(run.RunUntil(() => run.Showing("LevelWinScreen"), 5.5f));

                    // The last episode: Continue shows the end screen, and that leads to the menu.
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Showing("EndGameScreen"), 1));
                    run.Press(Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is MainMenuScreen, 1));
                    game.Services.Get<Profile>().Data.PlayingHistory.Clear();
                }
            });
        }

        /// <summary>
        /// As with the mouse in the program: the camera keeps the ship at the screen centre, so a
        /// pointer held right of it steers the ship east for good.
        /// </summary>
        private static void PointRightOfTheShip(LevelRun run, bool fire)
        {
            // The left button is held only when fire is set; all other buttons stay up.
            ButtonState left = fire ? ButtonState.Pressed : ButtonState.Released;
            run.Mouse = new MouseState(1000, 360, 0, left, ButtonState.Released, ButtonState.Released,
                                       ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void TheNestLevelIsLostFlyingInWithoutFiring()
        {
            GameThread.Run(game =>
            {
                using (var run = new LevelRun(game, 2))
                {
                    SkipDialog(run);
                    // D5 again, as in the outpost loss: drone weapons off.
                    run.Press(Keys.D5);
                    PointRightOfTheShip(run, false);
                    // Steering east without firing ends in a loss within 90 s.
                    Assert.True(run.RunUntil(() => run.Gameplay.GameState == GameState.GameLost, 90));
                    Assert.Null(run.Gameplay.Player.Layer);
                    // The carrier is still in play when the ship is lost.
                    Assert.True(run.World("Carrier").Active);
                    Assert.True(run.RunUntil(() => run.Showing("LevelLoseScreen"), 5.5f));

                    // Quit goes back to the main menu.
                    run.Press(Keys.Down, Keys.Enter);
                    Assert.True(run.RunUntil(() => run.Top is MainMenuScreen, 1));
                }
            });
        }
    }
}
