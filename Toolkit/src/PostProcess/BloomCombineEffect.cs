/*
 * Final bloom pass: draws the unmodified scene opaquely, then adds the source on top in a second
 * batch with additive colour blending. The order matters, because the second batch only adds to
 * whatever the first one wrote.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// Adds its source, the blurred bright part, times BloomIntensity onto the component's scene.
    /// The output has the back buffer's size.
    /// </summary>
    public class BloomCombineEffect : PostProcessEffect
    {
        /// <summary>
        /// Adds the source colour to the target's colour and keeps the target's alpha, because
        /// source alpha is weighted by zero.
        /// </summary>
        private static readonly BlendState addColor = new BlendState
        {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };

        public BloomCombineEffect(PostProcessComponent component)
            : base(component, null, 1)
        {
        }

        /// <summary>
        /// Defaults to zero, which adds nothing. Color clamps each component to 0..1, so values
        /// above 1 add no more than the full source.
        /// </summary>
        public float BloomIntensity { get; set; }

        protected internal override void Draw(Texture2D source, int width, int height)
        {
            Component.Begin(BlendState.Opaque);
            Component.DrawTexture(Component.Scene, width, height, Vector2.Zero, Color.White);
            Component.End();
            Component.Begin(addColor);
            Component.DrawTexture(source, width, height, Vector2.Zero, new Color(new Vector3(BloomIntensity)));
            Component.End();
        }
    }
}
