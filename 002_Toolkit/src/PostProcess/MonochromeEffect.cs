namespace Toolkit.PostProcess
{
    public class MonochromeEffect : PostProcessEffect
    {
        public MonochromeEffect(PostProcessComponent component) { }
    }
}
