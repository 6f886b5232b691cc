namespace Astralia.Ai
{
    using Attributes;

    /// <summary>
    /// Represents a ship that owns a <see cref="FormationMemberAttribute"/> attribute that can be part of a formation.
    /// </summary>
    public interface IFormationMemberAware
    {
        /// <summary>
        /// Gets or sets the <see cref="FormationMemberAttribute"/> attribute.
        /// </summary>
        FormationMemberAttribute FormationMemberAttribute { get; set; }
    }
}
