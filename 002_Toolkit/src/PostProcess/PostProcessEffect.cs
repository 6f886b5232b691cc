namespace Toolkit.PostProcess
{
    public abstract class PostProcessEffect
    {
    }
}
