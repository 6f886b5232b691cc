using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// One pass of a separable Gaussian blur along (Dx, Dy), the step in texture coordinates
    /// (1 / Width for one texel across); BlurAmount is the kernel's deviation in steps. The image
    /// is drawn several times, shifted and weighted, and added up; each shifted draw between two
    /// texels reads both through linear filtering, so one draw covers two taps of the kernel.
    /// </summary>
    public class GaussianBlur : PostProcessEffect
    {
        private static readonly BlendState add = new BlendState
        {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
        };

        /// <summary>
        /// Width and Height are the back buffer's size times the scale.
        /// </summary>
        public GaussianBlur(PostProcessComponent component, string name, float scale)
            : base(component, name, scale)
        {
        }

        public float BlurAmount { get; set; }

        public float Dx { get; set; }

        public float Dy { get; set; }

        protected internal override void Draw(Texture2D source, int width, int height)
        {
            // The step in pixels of this output; the kernel is laid out in whole pixels along it.
            var step = new Vector2(Dx * width, Dy * height);
            float length = step.Length();
            Vector2 texel = length > 0 ? step / length : Vector2.Zero;
            float deviation = BlurAmount * length;
            // Taps reach three deviations out on each side, two texels per draw.
            int pairs = Math.Max(1, (int) Math.Ceiling(deviation * 1.5f));
            float total = Gaussian(0, deviation);
            for (int n = 1; n <= pairs * 2; n++)
            {
                total += 2 * Gaussian(n, deviation);
            }
            // Weights are whole 255ths; the centre takes what the others leave, so a flat image
            // keeps its level exactly.
            int centre = 255;
            Component.GraphicsDevice.Clear(Color.Transparent);
            Component.Begin(add);
            for (int i = 0; i < pairs; i++)
            {
                float near = Gaussian(2 * i + 1, deviation);
                float far = Gaussian(2 * i + 2, deviation);
                float offset = ((2 * i + 1) * near + (2 * i + 2) * far) / (near + far);
                var level = (int) Math.Round(255 * (near + far) / total);
                var weight = new Color(level, level, level, level);
                Component.DrawTexture(source, width, height, texel * offset, weight);
                Component.DrawTexture(source, width, height, -texel * offset, weight);
                centre -= 2 * level;
            }
            Component.DrawTexture(source, width, height, Vector2.Zero, new Color(centre, centre, centre, centre));
            Component.End();
        }

        private static float Gaussian(float n, float deviation)
        {
            deviation = Math.Max(deviation, 0.01f);
            return (float) Math.Exp(-(n * n) / (2 * deviation * deviation));
        }
    }
}
