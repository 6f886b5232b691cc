using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Astralia.Gleed2D;
using Astralia.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using Toolkit.GameStates;
using Session = Astralia.Gameplay;

namespace Astralia.Tests.Gameplay
{
    /// <summary>
    /// One level file played on the program's own ScreenManager: loaded as AstraliaStoryScreen
    /// loads it, shown in a GameplayScreen and stepped as a ProgramRun.
    /// </summary>
    internal sealed class LevelRun : ProgramRun
    {
        public readonly Level Level;
        private readonly Dictionary<string, Item> items;
        private readonly Profile profile;
        private readonly int profileLevel;

        public LevelRun(AstraliaGame game, int number)
            : base(game)
        {
            // As the level select screen does; the win screen records the level under this number.
            profile = game.Services.Get<Profile>();
            profileLevel = profile.Data.CurrentLevel;
            profile.Data.CurrentLevel = number;
            string file = Path.Combine(game.Content.RootDirectory, "Levels", "Level" + number + ".xml");
            Level = Level.FromFile(file, game.Content, game.Content.Load<SpriteSheet>("SpriteSheet"), game.Services.Get<Level>());
            items = Level.Layers.SelectMany(layer => layer.Items).GroupBy(item => item.Name).ToDictionary(group => group.Key, group => group.First());
            Manager.AddScreen(new GameplayScreen(Level), PlayerIndex.One);
            Frame();
            Idle();
        }

        public Session Gameplay
        {
            get { return (Session) Level.Gameplay; }
        }

        public Player Player
        {
            get { return (Player) Gameplay.Player.Controller; }
        }

        /// <summary>
        /// The level file's own item of that name. A pooled item keeps the name of the level item
        /// it once was (a turret shot down in an earlier run may now sit on the carrier), so a
        /// lookup in the running level could find that one instead.
        /// </summary>
        public Item World(string name)
        {
            Item item;
            return items.TryGetValue(name, out item) ? item : null;
        }

        /// <summary>
        /// Puts the pointer on a place in the world, as seen through the camera, which is what the
        /// ship steers to, with the left button held or not.
        /// </summary>
        public void PointAt(Vector2 world, bool fire)
        {
            Vector2 screen = Vector2.Transform(world, Gameplay.Camera.GetTransformationMatrix());
            ButtonState left = fire ? ButtonState.Pressed : ButtonState.Released;
            Mouse = new MouseState((int) screen.X, (int) screen.Y, 0, left, ButtonState.Released, ButtonState.Released,
                                   ButtonState.Released, ButtonState.Released);
        }

        /// <summary>
        /// Leaves the pointer on the ship with no button held: the ship stays where it is.
        /// </summary>
        public void Idle()
        {
            PointAt(Gameplay.Player.Position, false);
        }

        /// <summary>
        /// Steers towards a point (updating the pointer each frame) until the condition holds.
        /// </summary>
        public bool FlyUntil(Func<Vector2> target, Func<bool> condition, float seconds, bool fire = false)
        {
            return RunUntil(() =>
            {
                PointAt(target(), fire);
                return condition();
            }, seconds);
        }

        public override void Dispose()
        {
            base.Dispose();
            profile.Data.CurrentLevel = profileLevel;
        }
    }
}
