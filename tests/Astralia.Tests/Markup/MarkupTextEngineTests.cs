/*
 * Compiles markup strings with MarkupTextEngine, whose fonts, images, conditions and videos arrive
 * through delegates, and checks the laid-out Size against SpriteFont measurements. It also draws
 * into an off-screen render target and scans columns of the read-back pixels for coloured ink,
 * which shows where text and images landed and in what colour. Every test runs on a game from
 * GameThread.Run and loads fonts from its Content folder. The last test compiles the game's
 * Instructions.xml and Credits.xml under both platform conditions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Xunit;

namespace Astralia.Tests.Markup
{
    public class MarkupTextEngineTests
    {
        /// <summary>
        /// Fonts and videos come from the built content. The program's Video stand-in takes
        /// MonoGame's place, so the tests reach it without naming its type.
        /// </summary>
        private static MarkupTextEngine Engine(ContentManager content, Dictionary<string, Texture2D> images, Dictionary<string, bool> conditions)
        {
            // Each delegate turns a name from the markup into something usable: a font under
            // Fonts, an image or condition from the given dictionary, a video under Video. A null
            // dictionary throws on its first lookup, so a test that passes null also shows its
            // markup needs no image or condition.
            return new MarkupTextEngine(f => content.Load<SpriteFont>("Fonts/" + f), n => images[n], c => conditions[c], v => (dynamic)content.Load<object>("Video/" + v));
        }

        private static Color[] Render(GraphicsDevice device, CompiledMarkup markup, int width, int height)
        {
            return Render(device, markup, width, height, Color.Black);
        }

        /// <summary>
        /// The target is unbound before GetData reads it back; the array is row by row, with width
        /// pixels per row.
        /// </summary>
        private static Color[] Render(GraphicsDevice device, CompiledMarkup markup, int width, int height, Color background)
        {
            using (var target = new RenderTarget2D(device, width, height))
            using (var spriteBatch = new SpriteBatch(device))
            {
                device.SetRenderTarget(target);
                device.Clear(background);
                spriteBatch.Begin();
                markup.Draw(spriteBatch, Vector2.Zero);
                spriteBatch.End();
                device.SetRenderTarget(null);
                var pixels = new Color[width * height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// The rows (first, last) of the pixels in the columns [left, right) that pass the test,
        /// or (-1, -1) when none does.
        /// </summary>
        private static (int First, int Last) InkRows(Color[] pixels, int width, float left, float right, Func<Color, bool> ink)
        {
            int first = -1, last = -1;
            for (int y = 0; y < pixels.Length / width; y++)
            {
                // Columns run from left rounded up to right cut down, so left 10.2 and right 15.9
                // scan x 11 to 14 and skip the partly covered edge columns; the row count is
                // pixels.Length / width.
                for (int x = (int)Math.Ceiling(left); x < (int)right; x++)
                {
                    if (ink(pixels[y * width + x]))
                    {
                        first = first < 0 ? y : first;
                        last = y;
                    }
                }
            }
            return (first, last);
        }

        [Fact]
        public void NestedTextInheritsAndOverridesFontAndColour()
        {
            GameThread.Run(game =>
            {
                using (var content = new ContentManager(game.Services, "Content"))
                {
                    var engine = Engine(content, null, null);
                    var hud = content.Load<SpriteFont>("Fonts/HudFont");
                    var large = content.Load<SpriteFont>("Fonts/StoryLargeFont");
                    var story = content.Load<SpriteFont>("Fonts/StoryFont");

                    // The newline and the spaces after CD collapse into one space, as the expected
                    // width shows: ab, space, CD, space, ef. The height is the larger font's line
                    // spacing.
                    var markup = engine.Compile(
                        "<text font='HudFont' color='#ff0000'>ab <text font='StoryLargeFont'>CD</text>\n   <text color='#00ff00'>ef</text></text>", 1000);
                    float space = hud.MeasureString(" ").X;
                    float ab = hud.MeasureString("ab").X, cd = large.MeasureString("CD").X, ef = hud.MeasureString("ef").X;
                    Assert.Equal(new Vector2(ab + space + cd + space + ef, large.LineSpacing), markup.Size);

                    var pixels = Render(game.GraphicsDevice, markup, 300, 64);
                    // red demands zero green, so the green ef never counts as red; anyRed catches
                    // any trace of red.
                    Func<Color, bool> red = c => c.R > 128 && c.G == 0, green = c => c.G > 128, anyRed = c => c.R > 0;
                    var abRows = InkRows(pixels, 300, 0, ab, red);
                    var cdRows = InkRows(pixels, 300, ab + space, ab + space + cd, red);
                    float efLeft = ab + space + cd + space;
                    Assert.True(abRows.First >= 0 && cdRows.First >= 0);
                    // The inner text keeps the red but draws larger.
                    Assert.True(cdRows.Last - cdRows.First > (abRows.Last - abRows.First) * 3 / 2);
                    // The ef columns are scanned one pixel in from each side. They hold green ink
                    // and no red, so the inner colour replaced the red while the font stayed
                    // HudFont.
                    Assert.True(InkRows(pixels, 300, efLeft + 1, efLeft + ef - 1, green).First >= 0);
                    Assert.Equal(-1, InkRows(pixels, 300, efLeft + 1, efLeft + ef - 1, anyRed).First);

                    // Without any font or colour: StoryFont in white.
                    var plain = engine.Compile("plain  words", 1000);
                    // The double space counts once, and the width uses StoryFont, the default.
                    Assert.Equal(new Vector2(story.MeasureString("plain").X + story.MeasureString(" ").X + story.MeasureString("words").X, story.LineSpacing), plain.Size);
                    pixels = Render(game.GraphicsDevice, plain, 200, 32);
                    Assert.True(InkRows(pixels, 200, 0, 200, c => c.R > 200 && c.G > 200 && c.B > 200).First >= 0);
                }
            });
        }

        [Fact]
        public void IfShowsItsContentOnlyWhenItsConditionIsTrue()
        {
            GameThread.Run(game =>
            {
                using (var content = new ContentManager(game.Services, "Content"))
                {
                    // The false branch names an image that does not exist: it must not be looked up.
                    var conditions = new Dictionary<string, bool> { { "Yes", true }, { "No", false } };
                    var engine = Engine(content, new Dictionary<string, Texture2D>(), conditions);
                    var hud = content.Load<SpriteFont>("Fonts/HudFont");

                    // The image dictionary is empty, so looking up Missing would throw, and
                    // compiling at all shows the false branch is skipped. The width is "shown"
                    // alone: neither the hidden words nor the space before them take room.
                    var markup = engine.Compile("<text font='HudFont'><if clause='Yes'>shown</if> <if clause='No'>hidden <img src='Missing'/></if></text>", 1000);
                    Assert.Equal(new Vector2(hud.MeasureString("shown").X, hud.LineSpacing), markup.Size);
                }
            });
        }

        [Fact]
        public void ImageSitsInlineAndTheLineCentresOnTheTallestPiece()
        {
            GameThread.Run(game =>
            {
                using (var content = new ContentManager(game.Services, "Content"))
                using (var icon = new Texture2D(game.GraphicsDevice, 10, 40))
                {
                    var white = new Color[10 * 40];
                    Array.Fill(white, Color.White);
                    icon.SetData(white);
                    var engine = Engine(content, new Dictionary<string, Texture2D> { { "Icon", icon } }, null);
                    var hud = content.Load<SpriteFont>("Fonts/HudFont");

                    var markup = engine.Compile("<text font='HudFont' color='#ff0000'>b <img src='Icon'/>b</text>", 1000);
                    float b = hud.MeasureString("b").X, space = hud.MeasureString(" ").X;
                    // No space separates the image from the second b, and the 40 pixel image sets
                    // the line height.
                    Assert.Equal(new Vector2(b + space + 10 + b, 40), markup.Size);

                    var pixels = Render(game.GraphicsDevice, markup, 64, 48);
                    int left = (int)Math.Round(b + space);
                    for (int y = 0; y < 48; y++)
                    {
                        for (int x = left; x < left + 10; x++)
                        {
                            // The image columns are white for its 40 rows and keep the cleared
                            // black below.
                            Assert.Equal(y < 40 ? Color.White : Color.Black, pixels[y * 64 + x]);
                        }
                    }
                    // Both words sit in the middle of the 40 pixel line, not at its top.
                    int top = (int)Math.Round((40 - hud.LineSpacing) / 2f);
                    // If the line spacing were 20, top would be 10, and all red ink of both words
                    // would have to lie in rows 10 to 29.
                    foreach (var rows in new[] { InkRows(pixels, 64, 0, b, c => c.R > 0), InkRows(pixels, 64, left + 10, 64, c => c.R > 0) })
                    {
                        Assert.True(rows.First >= top && rows.Last < top + hud.LineSpacing, rows.ToString());
                    }
                }
            });
        }

        [Fact]
        public void TextWrapsBetweenWordsAndBreaksStartNewLines()
        {
            GameThread.Run(game =>
            {
                using (var content = new ContentManager(game.Services, "Content"))
                {
                    var engine = Engine(content, null, null);
                    var story = content.Load<SpriteFont>("Fonts/StoryFont");
                    float word = story.MeasureString("word").X, space = story.MeasureString(" ").X, mark = story.MeasureString("!").X;
                    int line = story.LineSpacing;

                    // The width fits two words and a space with one pixel to spare, so the five
                    // words fall 2, 2 and 1 over three lines; the newline and the run of spaces
                    // act only as word breaks.
                    var wrapped = engine.Compile("word word\n word word     word", 2 * word + space + 1);
                    Assert.Equal(new Vector2(2 * word + space, 3 * line), wrapped.Size);
                    var pixels = Render(game.GraphicsDevice, wrapped, 200, 3 * line);
                    Func<Color, bool> ink = c => c.R > 0;
                    // Right of the first word there is ink only in the first two lines, while the
                    // first word's columns have ink in the third.
                    Assert.True(InkRows(pixels, 200, word + space + 1, 200, ink).Last < 2 * line);
                    Assert.True(InkRows(pixels, 200, 0, word, ink).Last >= 2 * line);

                    // A word and what follows it without whitespace move to the next line together.
                    var glued = engine.Compile("word word<text color='#ff0000'>!</text>", 2 * word + space);
                    // "word!" is wider than the room left after "word ", so both pieces move down
                    // together, giving two lines of width word plus mark.
                    Assert.Equal(new Vector2(word + mark, 2 * line), glued.Size);

                    // Two breaks leave an empty line; spaces at the end of a line take no room.
                    var broken = engine.Compile("word<br/><br/>word <br/>", 1000);
                    // Line one holds word, line two is empty, and line three holds word with its
                    // trailing space; the final break adds no fourth line.
                    Assert.Equal(new Vector2(word, 3 * line), broken.Size);
                }
            });
        }

        [Fact]
        public void InstructionsAndCreditsCompileWithTheGameNames()
        {
            GameThread.Run(game =>
            {
                using (var content = new ContentManager(game.Services, "Content"))
                {
                    // The names and assets AstraliaGame registers.
                    var images = new Dictionary<string, Texture2D> { { "LogoT", content.Load<Texture2D>("LogoT") } };
                    foreach (string name in new[] { "A", "B", "X", "Y" })
                    {
                        images.Add(name, content.Load<Texture2D>("Textures/MarkupXboxControllerButton" + name));
                    }
                    foreach (string name in new[] { "LeftThumbstick", "RightThumbstick", "RightTrigger", "LeftTrigger", "LeftShoulder", "RightShoulder", "DPad", "Start" })
                    {
                        // Thumbstick names are registered as Stick, so LeftThumbstick is looked up
                        // as LeftStick; below, HudIcon is dropped, so HudIconRepair becomes
                        // Repair.
                        images.Add(name.Replace("Thumbstick", "Stick"), content.Load<Texture2D>("Textures/MarkupXboxController" + name));
                    }
                    foreach (string name in new[] { "Materia", "TargetingFov", "HudIconRepair", "HudIconBuildDrone", "HudIconRecycleDrone", "HudIconStop" })
                    {
                        images.Add(name.Replace("HudIcon", ""), content.Load<Texture2D>("Textures/Markup" + name));
                    }
                    var story = content.Load<SpriteFont>("Fonts/StoryFont");

                    // Each file compiles with IsWindows true and IsXbox false, then the other way
                    // round, so every image and font named in either branch must resolve.
                    foreach (bool isWindows in new[] { true, false })
                    {
                        var engine = Engine(content, images, new Dictionary<string, bool> { { "IsWindows", isWindows }, { "IsXbox", !isWindows } });
                        foreach (string file in new[] { "Instructions.xml", "Credits.xml" })
                        {
                            var markup = engine.Compile(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", file)), 1080);
                            // The width must lie between 1 and the 1080 limit, and the height must
                            // exceed ten lines of StoryFont.
                            Assert.InRange(markup.Size.X, 1, 1080);
                            Assert.True(markup.Size.Y > 10 * story.LineSpacing, file);
                            markup.Stop();
                        }
                    }
                }
            });
        }
    }
}
