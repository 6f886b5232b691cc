using Microsoft.Xna.Framework;

namespace Toolkit.PostProcess
{
    public class ColorTintEffect : PostProcessEffect
    {
        public ColorTintEffect(PostProcessComponent component) { }
        public Color Color { get; set; }
    }
}
