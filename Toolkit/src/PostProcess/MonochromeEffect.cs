using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// Turns the image grey by its luminance. No blend state mixes one colour channel into
    /// another, so this reads the source's pixels and writes them back; it is cheapest after a
    /// reduced-scale pass, whose small output it keeps.
    /// </summary>
    public class MonochromeEffect : PostProcessEffect
    {
        private Color[] pixels;
        private Texture2D image;

        public MonochromeEffect(PostProcessComponent component)
            : base(component, null)
        {
        }

        protected internal override void Draw(Texture2D source, int width, int height)
        {
            if (image == null || image.Width != source.Width || image.Height != source.Height)
            {
                if (image != null)
                {
                    image.Dispose();
                }
                image = new Texture2D(Component.GraphicsDevice, source.Width, source.Height);
                pixels = new Color[source.Width * source.Height];
            }
            source.GetData(pixels);
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                // Rec. 601 weights in 256ths: 0.299, 0.587, 0.114.
                var grey = (byte) ((c.R * 77 + c.G * 150 + c.B * 29) >> 8);
                pixels[i] = new Color(grey, grey, grey, c.A);
            }
            image.SetData(pixels);
            Component.Begin(BlendState.Opaque);
            Component.DrawTexture(image, width, height, Vector2.Zero, Color.White);
            Component.End();
        }
    }
}
