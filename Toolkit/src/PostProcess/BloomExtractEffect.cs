using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// Keeps the bright part of the image: (c - t) / (1 - t) per channel, clamped at zero. The
    /// target is cleared to the threshold, the image is drawn over it with a subtract blend, and
    /// the rest is stretched back to full range by a blend that multiplies the target by itself.
    /// </summary>
    public class BloomExtractEffect : PostProcessEffect
    {
        private const float Threshold = 0.25f;

        /// <summary>
        /// Source minus target, clamped at zero; the source's alpha.
        /// </summary>
        private static readonly BlendState subtract = new BlendState
        {
            ColorBlendFunction = BlendFunction.Subtract,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.Zero,
        };

        /// <summary>
        /// Adds source times target to the target, so a source of k - 1 scales the target by k.
        /// </summary>
        private static readonly BlendState scale = new BlendState
        {
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };

        /// <summary>
        /// The output is half the back buffer's size: it is only there to be blurred.
        /// </summary>
        public BloomExtractEffect(PostProcessComponent component, string name)
            : base(component, name, 0.5f)
        {
        }

        protected internal override void Draw(Texture2D source, int width, int height)
        {
            float stretch = 1 / (1 - Threshold) - 1;
            Component.GraphicsDevice.Clear(new Color(Threshold, Threshold, Threshold));
            Component.Begin(subtract);
            Component.DrawTexture(source, width, height, Vector2.Zero, Color.White);
            Component.End();
            Component.Begin(scale);
            Component.Fill(width, height, new Color(stretch, stretch, stretch));
            Component.End();
        }
    }
}
