namespace Astralia.Ai
{
    using Attributes;

    /// <summary>
    /// Represents a game object that owns a <see cref="HpAttribute"/> attribute.
    /// </summary>
    public interface IHpAware
    {
        /// <summary>
        /// Gets the Hp attribute.
        /// </summary>
        HpAttribute HpAttribute { get; }
    }
}
