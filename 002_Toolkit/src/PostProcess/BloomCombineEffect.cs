namespace Toolkit.PostProcess
{
    public class BloomCombineEffect : PostProcessEffect
    {
        public BloomCombineEffect(PostProcessComponent component) { }
        public float BloomIntensity { get; set; }
    }
}
