namespace Astralia.Ai
{
    using Attributes;

    /// <summary>
    /// Represents a game object that owns a <see cref="FactionAttribute"/> attribute.
    /// </summary>
    public interface IFactionAware
    {
        /// <summary>
        /// Gets the Faction attribute.
        /// </summary>
        FactionAttribute FactionAttribute { get; }
    }
}
