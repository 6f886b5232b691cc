using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// Draws a scene through a chain of effects. BeginDraw sends drawing into a back-buffer-sized
    /// scene target; Draw then runs the effects in the order they were added, each reading the
    /// output of the one before, and the last one draws into the final target.
    /// </summary>
    public class PostProcessComponent
    {
        private readonly List<PostProcessEffect> effects = new List<PostProcessEffect>();
        private readonly Game game;
        private RenderTarget2D scene;
        private SpriteBatch spriteBatch;

        public PostProcessComponent(Game game)
        {
            this.game = game;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return game.GraphicsDevice; }
        }

        /// <summary>
        /// What was drawn since the last BeginDraw.
        /// </summary>
        public Texture2D Scene
        {
            get { return scene; }
        }

        public void AddEffect(PostProcessEffect effect)
        {
            effects.Add(effect);
        }

        /// <summary>
        /// Advances the effects; finished ones leave the chain.
        /// </summary>
        public void Update(float elapsedTime)
        {
            for (int i = effects.Count - 1; i >= 0; i--)
            {
                PostProcessEffect effect = effects[i];
                effect.Update(elapsedTime);
                if (effect.IsFinished)
                {
                    effects.RemoveAt(i);
                    effect.OnRemoved();
                }
            }
        }

        /// <summary>
        /// Redirects drawing into the scene target, cleared to black.
        /// </summary>
        public void BeginDraw()
        {
            GraphicsDevice device = GraphicsDevice;
            PresentationParameters pp = device.PresentationParameters;
            if (scene == null || scene.Width != pp.BackBufferWidth || scene.Height != pp.BackBufferHeight)
            {
                if (scene != null)
                {
                    scene.Dispose();
                }
                scene = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, DepthFormat.None);
            }
            device.SetRenderTarget(scene);
            device.Clear(Color.Black);
        }

        /// <summary>
        /// Runs the chain on the scene and leaves the result in the target (null: the back buffer).
        /// With no effects the scene is copied as it is.
        /// </summary>
        public void Draw(RenderTarget2D target)
        {
            GraphicsDevice device = GraphicsDevice;
            Texture2D source = scene;
            if (effects.Count == 0)
            {
                device.SetRenderTarget(target);
                Begin(BlendState.Opaque);
                DrawTexture(source, device.Viewport.Width, device.Viewport.Height, Vector2.Zero, Color.White);
                End();
                return;
            }
            for (int i = 0; i < effects.Count; i++)
            {
                PostProcessEffect effect = effects[i];
                RenderTarget2D output = i == effects.Count - 1 ? target : effect.PrepareOutput(source);
                device.SetRenderTarget(output);
                effect.Draw(source, device.Viewport.Width, device.Viewport.Height);
                source = output;
            }
        }

        internal void Begin(BlendState blendState)
        {
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(GraphicsDevice);
            }
            spriteBatch.Begin(SpriteSortMode.Deferred, blendState, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
        }

        /// <summary>
        /// Draws the texture stretched over a width by height target, moved by the offset in
        /// pixels.
        /// </summary>
        internal void DrawTexture(Texture2D texture, int width, int height, Vector2 offset, Color color)
        {
            var scale = new Vector2(width / (float) texture.Width, height / (float) texture.Height);
            spriteBatch.Draw(texture, offset, null, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        internal void Fill(int width, int height, Color color)
        {
            spriteBatch.DrawLine(Vector2.Zero, width, 0, color, height);
        }

        internal void End()
        {
            spriteBatch.End();
        }
    }
}
