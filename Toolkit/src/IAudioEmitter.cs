using Microsoft.Xna.Framework;

namespace Toolkit
{
    /// <summary>
    /// Something that plays 3D sounds: where it is, where it faces and how it moves.
    /// </summary>
    public interface IAudioEmitter
    {
        Vector3 Position { get; }
        Vector3 Forward { get; }
        Vector3 Up { get; }
        Vector3 Velocity { get; }
    }
}
