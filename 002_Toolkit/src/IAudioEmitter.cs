namespace Toolkit
{
    public interface IAudioEmitter
    {
    }
}
