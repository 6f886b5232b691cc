namespace Astralia.Weapons
{
    /// <summary>
    /// Represents a game object owns a damage multipler property.
    /// </summary>
    public interface IDamageMultiplierAware
    {
        /// <summary>
        /// Gets or sets a multiplier that affects the weapon damage.
        /// </summary>
        float DamageMultiplier { get; set; }
    }
}
