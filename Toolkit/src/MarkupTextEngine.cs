using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Toolkit
{
    /// <summary>
    /// Lays out rich text written as an XML fragment. Whitespace collapses to single spaces and
    /// the text wraps at the given width. The elements:
    /// <code>
    /// &lt;text font='NAME' color='#RRGGBB'&gt;...&lt;/text&gt;  both optional, children inherit
    /// &lt;if clause='NAME'&gt;...&lt;/if&gt;                   children only when the condition is true
    /// &lt;img src='NAME'/&gt;                              an inline image
    /// &lt;video src='NAME'/&gt;                            an inline video, looping while drawn
    /// &lt;br/&gt;                                         a line break; two make an empty line
    /// </code>
    /// Names go through the resolvers given to the constructor. Text outside any font attribute
    /// uses StoryFont in white.
    /// </summary>
    public class MarkupTextEngine
    {
        private const string DefaultFont = "StoryFont";

        private readonly Func<string, SpriteFont> fontResolver;
        private readonly Func<string, Texture2D> imageResolver;
        private readonly Func<string, bool> conditionResolver;
        private readonly Func<string, Video> videoResolver;

        public MarkupTextEngine(Func<string, SpriteFont> fontResolver, Func<string, Texture2D> imageResolver, Func<string, bool> conditionResolver, Func<string, Video> videoResolver)
        {
            this.fontResolver = fontResolver;
            this.imageResolver = imageResolver;
            this.conditionResolver = conditionResolver;
            this.videoResolver = videoResolver;
        }

        /// <summary>
        /// Parses and lays out the markup. Throws XmlException for markup that is not well formed.
        /// </summary>
        public CompiledMarkup Compile(string markup, float width)
        {
            // The wrapper lets plain text and several top-level elements through.
            var root = XElement.Parse("<markup>" + markup + "</markup>", LoadOptions.PreserveWhitespace);
            var lines = new LineBuilder(width);
            AddChildren(root, DefaultFont, Color.White, lines);
            return lines.Finish();
        }

        private void AddChildren(XElement element, string font, Color color, LineBuilder lines)
        {
            foreach (XNode node in element.Nodes())
            {
                var text = node as XText;
                if (text != null)
                {
                    AddText(text.Value, font, color, lines);
                    continue;
                }
                var child = node as XElement;
                if (child == null)
                {
                    continue;
                }
                switch (child.Name.LocalName)
                {
                    case "text":
                        AddChildren(child, (string)child.Attribute("font") ?? font, ParseColor((string)child.Attribute("color"), color), lines);
                        break;

                    case "if":
                        if (conditionResolver((string)child.Attribute("clause")))
                        {
                            AddChildren(child, font, color, lines);
                        }
                        break;

                    case "img":
                        lines.Add(new MarkupRun(imageResolver((string)child.Attribute("src"))));
                        break;

                    case "video":
                        lines.Add(new MarkupRun(videoResolver((string)child.Attribute("src"))));
                        break;

                    case "br":
                        lines.Break(fontResolver(font).LineSpacing);
                        break;
                }
            }
        }

        private void AddText(string text, string fontName, Color color, LineBuilder lines)
        {
            SpriteFont font = null;
            int start = 0;
            while (start < text.Length)
            {
                if (char.IsWhiteSpace(text[start]))
                {
                    font = font ?? fontResolver(fontName);
                    lines.Space(font.MeasureString(" ").X);
                    while (start < text.Length && char.IsWhiteSpace(text[start]))
                    {
                        start++;
                    }
                    continue;
                }
                int end = start;
                while (end < text.Length && !char.IsWhiteSpace(text[end]))
                {
                    end++;
                }
                font = font ?? fontResolver(fontName);
                lines.Add(new MarkupRun(font, text.Substring(start, end - start), color));
                start = end;
            }
        }

        private static Color ParseColor(string value, Color inherited)
        {
            if (value == null)
            {
                return inherited;
            }
            int rgb = int.Parse(value.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return new Color((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
        }

        /// <summary>
        /// Places runs left to right and wraps between words. Runs with no whitespace between
        /// them, such as a word and an image, stay together on one line.
        /// </summary>
        private sealed class LineBuilder
        {
            private readonly float width;
            private readonly List<MarkupRun> runs = new List<MarkupRun>();
            private readonly List<MarkupRun> word = new List<MarkupRun>();
            private int lineStart;
            private float x;
            private float top;
            private float widest;
            private float pendingSpace = -1;
            private float wordSpace;
            private float wordWidth;

            public LineBuilder(float width)
            {
                this.width = width;
            }

            public void Add(MarkupRun run)
            {
                if (pendingSpace >= 0)
                {
                    PlaceWord();
                    wordSpace = pendingSpace;
                    pendingSpace = -1;
                }
                word.Add(run);
                wordWidth += run.Width;
            }

            /// <summary>
            /// The first whitespace of a run decides its width; spaces at a line's start or end
            /// take no room.
            /// </summary>
            public void Space(float spaceWidth)
            {
                if (pendingSpace < 0)
                {
                    pendingSpace = spaceWidth;
                }
            }

            /// <summary>
            /// Ends the line; a line with nothing on it is as high as the break's font.
            /// </summary>
            public void Break(float emptyLineHeight)
            {
                PlaceWord();
                pendingSpace = -1;
                EndLine(emptyLineHeight);
            }

            public CompiledMarkup Finish()
            {
                PlaceWord();
                if (runs.Count > lineStart)
                {
                    EndLine(0);
                }
                return new CompiledMarkup(runs, new Vector2(widest, top));
            }

            private void PlaceWord()
            {
                if (word.Count == 0)
                {
                    return;
                }
                bool lineEmpty = runs.Count == lineStart;
                if (!lineEmpty && x + wordSpace + wordWidth > width)
                {
                    EndLine(0);
                    lineEmpty = true;
                }
                if (!lineEmpty)
                {
                    x += wordSpace;
                }
                for (int i = 0; i < word.Count; i++)
                {
                    word[i].Offset.X = x;
                    x += word[i].Width;
                    runs.Add(word[i]);
                }
                word.Clear();
                wordWidth = 0;
                wordSpace = 0;
            }

            /// <summary>
            /// The line is as high as its highest run; the others are centred on it.
            /// </summary>
            private void EndLine(float emptyLineHeight)
            {
                float height = runs.Count == lineStart ? emptyLineHeight : 0;
                for (int i = lineStart; i < runs.Count; i++)
                {
                    height = Math.Max(height, runs[i].Height);
                }
                for (int i = lineStart; i < runs.Count; i++)
                {
                    runs[i].Offset.Y = top + (height - runs[i].Height) / 2;
                }
                widest = Math.Max(widest, x);
                top += height;
                lineStart = runs.Count;
                x = 0;
            }
        }
    }
}
