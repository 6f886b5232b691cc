namespace Astralia.Ai
{
    using Astralia.Physics;

    /// <summary>
    /// Represents a game object that has a target.
    /// Used by <see cref="Steering.SeekBehavior"/> steering behavior.
    /// </summary>
    public interface IHasTarget
    {
        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        RigidBody Target { get; set;  }
    }
}
