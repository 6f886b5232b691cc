namespace Toolkit.PostProcess
{
    public class BloomExtractEffect : PostProcessEffect
    {
        public BloomExtractEffect(PostProcessComponent component, string name) { }
    }
}
