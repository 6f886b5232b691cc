/*
 * Each shockwave is a pooled effect. InitPool builds the instances. A caller sets Position and
 * Duration and calls Start, and Update advances the timer. Once IsFinished reports true, OnRemoved
 * hands the instance back to its pool. Draw rebuilds the grid every frame from the timer's
 * progress and draws the source through it with a BasicEffect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// A refraction ring that grows from Position (in back-buffer pixels) over Duration seconds
    /// and fades as it goes. The image is drawn through a fine grid whose texture coordinates are
    /// pushed towards the centre around the ring, so what lies under the ring looks pushed
    /// outwards. A finished shockwave leaves the chain and goes back to the pool it came from.
    /// </summary>
    public class ShockwaveEffect : PostProcessEffect
    {
        /// <summary>
        /// The grid has 64 by 36 cells, so it has 65 by 37 = 2405 vertices, which keeps every index
        /// within a short.
        /// </summary>
        private const int Columns = 64;
        private const int Rows = 36;
        /// <summary>
        /// The radius reached at full progress, the half width of the distorted band and the peak
        /// push, all in back-buffer pixels.
        /// </summary>
        private const float MaxRadius = 300;
        private const float RingHalfWidth = 60;
        private const float Amplitude = 24;

        /// <summary>
        /// The pool this instance was made for. A later InitPool may replace static Pool, but this
        /// instance still releases itself here.
        /// </summary>
        private readonly Pool<ShockwaveEffect> pool;
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Each instance owns its vertex and index arrays, so every shockwave keeps its own grid.
        /// </summary>
        private readonly VertexPositionTexture[] vertices = new VertexPositionTexture[(Columns + 1) * (Rows + 1)];
        private readonly short[] indices = new short[Columns * Rows * 6];
        /// <summary>
        /// Created lazily on the first Draw and reused after that.
        /// </summary>
        private BasicEffect basicEffect;

        /// <summary>
        /// Private, so instances come only from InitPool. The index list is fixed: each cell
        /// becomes two triangles. For example, row 0, column 0 gives (0, 1, 65) and (1, 66, 65),
        /// because a row of vertices is Columns + 1 long.
        /// </summary>
        private ShockwaveEffect(PostProcessComponent component, Pool<ShockwaveEffect> pool)
            : base(component, null)
        {
            this.pool = pool;
            int index = 0;
            for (int row = 0; row < Rows; row++)
            {
                for (int column = 0; column < Columns; column++)
                {
                    var topLeft = (short) (row * (Columns + 1) + column);
                    var bottomLeft = (short) (topLeft + Columns + 1);
                    indices[index++] = topLeft;
                    indices[index++] = (short) (topLeft + 1);
                    indices[index++] = bottomLeft;
                    indices[index++] = (short) (topLeft + 1);
                    indices[index++] = (short) (bottomLeft + 1);
                    indices[index++] = bottomLeft;
                }
            }
        }

        public static Pool<ShockwaveEffect> Pool { get; private set; }

        public Vector2 Position { get; set; }

        public float Duration { get; set; }

        public override bool IsFinished
        {
            get { return timer.IsReady; }
        }

        /// <summary>
        /// Fills a new pool with shockwaves that draw through the component.
        /// </summary>
        public static void InitPool(int count, PostProcessComponent component)
        {
            // Replaces any earlier pool; instances made for the old pool keep releasing into it.
            Pool = new Pool<ShockwaveEffect>();
            for (int i = 0; i < count; i++)
            {
                Pool.Release(new ShockwaveEffect(component, Pool));
            }
        }

        /// <summary>
        /// Duration must be set before this call, because the timer reads it only here.
        /// </summary>
        public void Start()
        {
            timer.Start(Duration);
        }

        public override void Update(float elapsedTime)
        {
            timer.Update(elapsedTime);
        }

        protected internal override void OnRemoved()
        {
            pool.Release(this);
        }

        protected internal override void Draw(Texture2D source, int width, int height)
        {
            GraphicsDevice device = Component.GraphicsDevice;
            PresentationParameters pp = device.PresentationParameters;
            // Progress runs from 0 to 1 over Duration, so the ring grows to MaxRadius while the
            // push fades to zero. At progress 0.5 the radius is 150 and the peak push is 12
            // pixels.
            float progress = timer.PercentComplete;
            float radius = progress * MaxRadius;
            float amplitude = (1 - progress) * Amplitude;
            var screen = new Vector2(pp.BackBufferWidth, pp.BackBufferHeight);
            for (int row = 0; row <= Rows; row++)
            {
                for (int column = 0; column <= Columns; column++)
                {
                    var uv = new Vector2(column / (float) Columns, row / (float) Rows);
                    // The vertex's texture coordinate, scaled to back-buffer pixels and taken
                    // relative to Position.
                    Vector2 away = uv * screen - Position;
                    float distance = away.Length();
                    // ring runs from -1 to 1 across the band and is 0 on the radius itself. The
                    // distance > 0 check keeps the division below from dividing by zero at the
                    // centre.
                    float ring = (distance - radius) / RingHalfWidth;
                    if (distance > 0 && ring > -1 && ring < 1)
                    {
                        // The cosine gives full push on the radius and none at the band's edges.
                        // With radius 150 and amplitude 12, a vertex 180 pixels out has ring 0.5
                        // and a push of about 8.5 pixels.
                        float push = amplitude * (float) Math.Cos(ring * MathHelper.PiOver2);
                        // Moves the sample point towards Position; dividing by screen turns the
                        // push from pixels into texture units.
                        uv -= away / distance * push / screen;
                    }
                    // Vertex positions span the width by height target, while texture coordinates
                    // use the back-buffer size.
                    vertices[row * (Columns + 1) + column] = new VertexPositionTexture(
                        new Vector3(column * width / (float) Columns, row * height / (float) Rows, 0), uv);
                }
            }
            if (basicEffect == null)
            {
                basicEffect = new BasicEffect(device) { TextureEnabled = true };
            }
            // Top-left origin with y pointing down, matching the vertex positions in pixels.
            basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, width, height, 0, 0, 1);
            basicEffect.Texture = source;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.None;
            // With no culling, triangle winding does not matter. LinearClamp makes pushed
            // coordinates that leave 0..1 sample the image's edge.
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.LinearClamp;
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length / 3);
            }
        }
    }
}
