using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using SpriteSheetRuntime;
using Xunit;

namespace Astralia.Tests.Content
{
    public class ContentTests
    {
        private static readonly string[] FontNames =
        {
            "Fonts/MenuFont", "Fonts/StoryFont", "Fonts/StoryLargeFont", "Fonts/HudFont", "Fonts/HudSmallFont", "Fonts/DebugFont",
        };

        // AstraliaGame's markup images, the menu art, the level select icons and the sky defaults.
        private static readonly string[] TextureNames =
        {
            "title", "LogoT",
            "Textures/MarkupXboxControllerButtonA", "Textures/MarkupXboxControllerButtonB",
            "Textures/MarkupXboxControllerButtonX", "Textures/MarkupXboxControllerButtonY",
            "Textures/MarkupXboxControllerLeftThumbstick", "Textures/MarkupXboxControllerRightThumbstick",
            "Textures/MarkupXboxControllerRightTrigger", "Textures/MarkupXboxControllerLeftTrigger",
            "Textures/MarkupXboxControllerLeftShoulder", "Textures/MarkupXboxControllerRightShoulder",
            "Textures/MarkupXboxControllerDPad", "Textures/MarkupXboxControllerStart",
            "Textures/MarkupMateria", "Textures/MarkupTargetingFov",
            "Textures/MarkupHudIconRepair", "Textures/MarkupHudIconBuildDrone",
            "Textures/MarkupHudIconRecycleDrone", "Textures/MarkupHudIconStop",
            "Textures/HudIconNextLevel", "Textures/HudIconLockedLevel", "Textures/HudIconCompletetedLevel",
            "Textures/Clouds", "Textures/Clouds2",
        };

        // The gamepad buttons a HUD selection can name as its ButtonShortcut.
        private static readonly string[] ShortcutButtons =
        {
            "A", "B", "X", "Y", "Back", "Start", "BigButton", "LeftShoulder", "RightShoulder", "LeftTrigger",
            "RightTrigger", "LeftStick", "RightStick", "DPadUp", "DPadDown", "DPadLeft", "DPadRight",
        };

        [Fact]
        public void EveryFontAndTextureTheCodeNamesLoads()
        {
            GameThread.Run(game =>
            {
                var content = new ContentManager(game.Services, "Content");
                foreach (string name in FontNames)
                {
                    Assert.True(content.Load<SpriteFont>(name).MeasureString("Astralia").X > 0, name);
                }
                var textureNames = new List<string>(TextureNames);
                foreach (string button in ShortcutButtons)
                {
                    textureNames.Add("Textures/MarkupXboxControllerButton" + button);
                }
                foreach (string name in textureNames)
                {
                    Assert.True(content.Load<Texture2D>(name).Width > 0, name);
                }
                content.Unload();
            });
        }

        [Fact]
        public void TheSpriteSheetHoldsEveryListedSpriteInItsOwnRectangleWithItsPixels()
        {
            string contentSource = Path.Combine(RepositoryRoot(), "001_Astralia", "Content");
            string[] names = Array.FindAll(File.ReadAllLines(Path.Combine(contentSource, "SpriteSheet.txt")),
                                           line => line.Trim().Length > 0);
            GameThread.Run(game =>
            {
                var content = new ContentManager(game.Services, "Content");
                var sheet = content.Load<SpriteSheet>("SpriteSheet");
                var sheetBounds = new Rectangle(0, 0, sheet.Texture.Width, sheet.Texture.Height);
                var taken = new List<Rectangle>();
                foreach (string line in names)
                {
                    string name = line.Trim();
                    Rectangle rectangle = sheet.SourceRectangle(sheet.GetIndex(name));
                    Assert.True(sheetBounds.Contains(rectangle), name);
                    Assert.DoesNotContain(taken, other => other.Intersects(rectangle));
                    taken.Add(rectangle);

                    using (var stream = File.OpenRead(Path.Combine(contentSource, "Sprites", name + ".png")))
                    using (var image = Texture2D.FromStream(game.GraphicsDevice, stream))
                    {
                        Assert.Equal(new Point(image.Width, image.Height), rectangle.Size);
                        var expected = new Color[image.Width * image.Height];
                        image.GetData(expected);
                        var actual = new Color[expected.Length];
                        sheet.Texture.GetData(0, rectangle, actual, 0, actual.Length);
                        Assert.Equal(expected, actual);
                    }
                }
                Assert.Throws<KeyNotFoundException>(() => sheet.GetIndex("NoSuchSprite"));
                content.Unload();
            });
        }

        [Fact]
        public void AVideoPlaysLoopsAndStops()
        {
            GameThread.Run(game =>
            {
                var content = new ContentManager(game.Services, "Content");
                // The program's Video takes MonoGame's place, so the test reaches it by its assembly.
                dynamic video = content.Load<object>("Video/MenuLoop");
                Type playerType = ((object)video).GetType().Assembly.GetType("Microsoft.Xna.Framework.Media.VideoPlayer");
                dynamic player = Activator.CreateInstance(playerType);
                TimeSpan pastTheEnd = (TimeSpan)video.Duration + TimeSpan.FromMilliseconds(200);
                Assert.Equal(MediaState.Stopped, (MediaState)player.State);

                player.IsLooped = true;
                player.Play(video);
                Assert.Equal(MediaState.Playing, (MediaState)player.State);
                Texture2D frame = player.GetTexture();
                Assert.Equal(new Point((int)video.Width, (int)video.Height), new Point(frame.Width, frame.Height));
                Thread.Sleep(pastTheEnd);
                Assert.Equal(MediaState.Playing, (MediaState)player.State);
                player.Stop();
                Assert.Equal(MediaState.Stopped, (MediaState)player.State);

                player.IsLooped = false;
                player.Play(video);
                Assert.Equal(MediaState.Playing, (MediaState)player.State);
                Thread.Sleep(pastTheEnd);
                Assert.Equal(MediaState.Stopped, (MediaState)player.State);
                content.Unload();
            });
        }

        private static string RepositoryRoot()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Astralia.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }
}
