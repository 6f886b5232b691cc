using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Stars
{
    /// <summary>
    /// The sky behind a level, drawn in screen space over the whole viewport: the background
    /// colour, then two tiled, tinted cloud layers. Each layer scrolls by the position times its
    /// own scale, so layers with different scales move at different speeds.
    /// </summary>
    public class Starfield
    {
        private readonly GraphicsDevice graphicsDevice;
        private readonly ContentManager content;
        private readonly Color backgroundColor;
        private readonly string layer1TextureName;
        private readonly Color layer1Color;
        private readonly float layer1Scale;
        private readonly string layer2TextureName;
        private readonly Color layer2Color;
        private readonly float layer2Scale;
        private Vector2 position;
        private SpriteBatch spriteBatch;
        private Texture2D layer1Texture;
        private Texture2D layer2Texture;

        public Starfield(Vector2 position, GraphicsDevice graphicsDevice, ContentManager content, Color backgroundColor,
            string layer1Texture, Color layer1Color, float layer1Scale, string layer2Texture, Color layer2Color, float layer2Scale)
        {
            this.position = position;
            this.graphicsDevice = graphicsDevice;
            this.content = content;
            this.backgroundColor = backgroundColor;
            layer1TextureName = layer1Texture;
            this.layer1Color = layer1Color;
            this.layer1Scale = layer1Scale;
            layer2TextureName = layer2Texture;
            this.layer2Color = layer2Color;
            this.layer2Scale = layer2Scale;
        }

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(graphicsDevice);
            layer1Texture = content.Load<Texture2D>(layer1TextureName);
            layer2Texture = content.Load<Texture2D>(layer2TextureName);
        }

        /// <summary>
        /// The textures belong to the shared ContentManager and stay loaded.
        /// </summary>
        public void UnloadContent()
        {
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            layer1Texture = null;
            layer2Texture = null;
        }

        /// <summary>
        /// Draws into the render target currently set. The layer colours are not premultiplied:
        /// their alpha says how strongly each layer shows over the sky.
        /// </summary>
        public void Draw(ref Vector2 position)
        {
            this.position = position;
            graphicsDevice.Clear(backgroundColor);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap,
                              DepthStencilState.None, RasterizerState.CullNone);
            DrawLayer(layer1Texture, layer1Color, layer1Scale);
            DrawLayer(layer2Texture, layer2Color, layer2Scale);
            spriteBatch.End();
        }

        /// <summary>
        /// Covers the viewport with the texture repeated at its own size (the sampler wraps), moved
        /// by the scaled position: a position of (100, 0) at scale 0.5 shows the tiles 50 pixels
        /// further right, so they appear to move left.
        /// </summary>
        private void DrawLayer(Texture2D texture, Color color, float scale)
        {
            Viewport viewport = graphicsDevice.Viewport;
            var source = new Rectangle((int) System.Math.Floor(position.X * scale), (int) System.Math.Floor(position.Y * scale),
                                       viewport.Width, viewport.Height);
            spriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), source, color);
        }
    }
}
