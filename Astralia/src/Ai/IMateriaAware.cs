namespace Astralia.Ai
{
    using Attributes;

    /// <summary>
    /// Represents a game object that owns a <see cref="MateriaAttribute"/> attribute.
    /// </summary>
    public interface IMateriaAware
    {
        /// <summary>
        /// Gets the Materia attribute.
        /// </summary>
        MateriaAttribute MateriaAttribute { get; }
    }
}
