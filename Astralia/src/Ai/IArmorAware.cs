namespace Astralia.Ai
{
    using Astralia.Attributes;

    /// <summary>
    /// Represents a game object that owns a <see cref="ArmorAttribute"/> attribute.
    /// </summary>
    public interface IArmorAware
    {
        /// <summary>
        /// Gets the Armor attribute.
        /// </summary>
        ArmorAttribute ArmorAttribute { get; }
    }
}
