namespace Astralia.Ai
{
    using Steering;

    /// <summary>
    /// Represents a game object that owns a <see cref="FollowPathBehavior"/> behavior.
    /// </summary>
    public interface IFollowPathAware
    {
        /// <summary>
        /// Gets the follow path behavior.
        /// </summary>
        FollowPathBehavior FollowPathBehavior { get; }
    }
}
