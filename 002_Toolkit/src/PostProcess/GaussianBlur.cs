using System;

namespace Toolkit.PostProcess
{
    public class GaussianBlur : PostProcessEffect
    {
        public GaussianBlur(PostProcessComponent component, string name, float scale) { }
        public float BlurAmount { get; set; }
        public float Dx { get; set; }
        public float Dy { get; set; }
        public int Width { get { throw new NotImplementedException(); } }
        public int Height { get { throw new NotImplementedException(); } }
    }
}
