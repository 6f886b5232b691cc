/*
 * Post-process step that redraws its source once, opaquely, passing Color to DrawTexture as the
 * tint.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// Multiplies the image by Color.
    /// </summary>
    public class ColorTintEffect : PostProcessEffect
    {
        public ColorTintEffect(PostProcessComponent component)
            : base(component, null)
        {
            // White leaves the image as it is, so the tint has no visible effect until Color is
            // set.
            Color = Color.White;
        }

        public Color Color { get; set; }

        protected internal override void Draw(Texture2D source, int width, int height)
        {
            Component.Begin(BlendState.Opaque);
            Component.DrawTexture(source, width, height, Vector2.Zero, Color);
            Component.End();
        }
    }
}
