namespace Astralia.Misc
{
    /// <summary>
    /// Represents an object that takes part in the object pooling mechanism.
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// Called after this object is unpooled.
        /// </summary>
        void OnFetch();

        /// <summary>
        /// Called after this object is pooled.
        /// </summary>
        void OnRelease();
    }
}
