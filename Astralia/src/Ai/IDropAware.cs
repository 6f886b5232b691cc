namespace Astralia.Ai
{
    using Attributes;

    /// <summary>
    /// Represents a game object that owns a <see cref="DropAttribute"/> attribute.
    /// </summary>
    public interface IDropAware
    {
        /// <summary>
        /// Gets the Drop attribute.
        /// </summary>
        DropAttribute DropAttribute { get; }
    }
}
