using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Toolkit
{
    /// <summary>
    /// One laid-out piece of compiled markup: a word, an image or a video, at a fixed offset from
    /// the markup's top left corner.
    /// </summary>
    internal sealed class MarkupRun
    {
        private readonly SpriteFont font;
        private readonly string text;
        private readonly Color color;
        private readonly Texture2D texture;
        private readonly Video video;
        private readonly VideoPlayer player;
        private bool stopped;

        public MarkupRun(SpriteFont font, string text, Color color)
        {
            this.font = font;
            this.text = text;
            this.color = color;
            Width = font.MeasureString(text).X;
            Height = font.LineSpacing;
        }

        public MarkupRun(Texture2D texture)
        {
            this.texture = texture;
            Width = texture.Width;
            Height = texture.Height;
        }

        /// <summary>
        /// Each video gets its own looping player, made here so that markup without a video never
        /// creates one.
        /// </summary>
        public MarkupRun(Video video)
        {
            this.video = video;
            player = new VideoPlayer();
            player.IsLooped = true;
            Width = video.Width;
            Height = video.Height;
        }

        public float Width { get; private set; }

        public float Height { get; private set; }

        public Vector2 Offset;

        public void Draw(SpriteBatch spriteBatch, Vector2 topLeft)
        {
            // Whole pixels keep the glyphs sharp when the caller scrolls or centres by fractions.
            var position = new Vector2((float)Math.Round(topLeft.X + Offset.X), (float)Math.Round(topLeft.Y + Offset.Y));
            if (font != null)
            {
                spriteBatch.DrawString(font, text, position, color);
            }
            else if (texture != null)
            {
                spriteBatch.Draw(texture, position, Color.White);
            }
            else if (!stopped)
            {
                // The video starts with the first draw; once stopped, its place stays empty.
                if (player.State == MediaState.Stopped)
                {
                    player.Play(video);
                }
                spriteBatch.Draw(player.GetTexture(), new Rectangle((int)position.X, (int)position.Y, (int)Width, (int)Height), Color.White);
            }
        }

        public void Stop()
        {
            if (player != null)
            {
                player.Stop();
                stopped = true;
            }
        }
    }
}
