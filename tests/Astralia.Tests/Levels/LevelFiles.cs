/*
 * Gives tests the game's level loading without any real sprite texture. It offers a content
 * manager rooted at the Content folder beside the test binaries and a sprite sheet built from a
 * fixed table of names and sizes, and reads Prototypes.xml into a level that serves as its own
 * prototype set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SpriteSheetRuntime;

namespace Astralia.Tests.Levels
{
    /// <summary>
    /// Loads level files the way the game does, with a sprite sheet that has no texture but the
    /// sprite names and sizes Prototypes.xml uses.
    /// </summary>
    internal static class LevelFiles
    {
        /// <summary>
        /// Width and height of each sprite in pixels; no height exceeds 192, so rectangles placed
        /// 256 apart never overlap.
        /// </summary>
        public static readonly Dictionary<string, Point> SpriteSizes = new Dictionary<string, Point>
        {
            { "PlayerShip", new Point(64, 64) }, { "Drone", new Point(32, 32) }, { "Fighter", new Point(48, 48) },
            { "Bomber", new Point(64, 64) }, { "Hunter", new Point(48, 48) }, { "Turret", new Point(48, 48) },
            { "Weapon", new Point(16, 16) }, { "Shot", new Point(16, 16) }, { "Rocket", new Point(32, 16) },
            { "Mine", new Point(32, 32) }, { "Superbomb", new Point(48, 48) }, { "Waypoint", new Point(32, 32) },
            { "MultiWaypoint", new Point(32, 32) }, { "Orb", new Point(24, 24) }, { "TargetingFov", new Point(256, 128) },
            { "TargetMarker", new Point(16, 16) }, { "DrivingCursor", new Point(32, 32) }, { "Ray", new Point(64, 8) },
            { "CapitalShip", new Point(256, 128) }, { "CapitalShipHull", new Point(272, 144) }, { "Yard", new Point(192, 192) },
            { "Factory", new Point(128, 128) },
        };

        /// <summary>
        /// Shared by every caller; its empty service container supplies none of the game's
        /// services.
        /// </summary>
        public static readonly ContentManager Content =
            new ContentManager(new GameServiceContainer(), Path.Combine(AppContext.BaseDirectory, "Content"));

        /// <summary>
        /// Each name maps to the index at which the table enumerates it, and its rectangle starts
        /// at x 0, y 256 times that index: the third sprite gets index 2 and the rectangle (0, 512,
        /// width, height). The texture is null, so only the names and sizes carry information.
        /// </summary>
        public static SpriteSheet SpriteSheet()
        {
            var names = new Dictionary<string, int>();
            var rectangles = new List<Rectangle>();
            foreach (KeyValuePair<string, Point> sprite in SpriteSizes)
            {
                names.Add(sprite.Key, rectangles.Count);
                rectangles.Add(new Rectangle(0, rectangles.Count * 256, sprite.Value.X, sprite.Value.Y));
            }
            return new SpriteSheet(null, names, rectangles);
        }

        /// <summary>
        /// As AstraliaGame.LoadContent: the prototypes are their own prototype set.
        /// </summary>
        public static Level LoadPrototypes()
        {
            Level prototypes = Level.FromFile(Content.RootDirectory + "/Prototypes.xml", Content, SpriteSheet());
            prototypes.Prototypes = prototypes;
            prototypes.Initialize(true);
            return prototypes;
        }
    }
}
