namespace Astralia.Ai
{
    using Weapons;

    /// <summary>
    /// Represents a game object that owns a <see cref="WeaponSystem"/> system.
    /// </summary>
    public interface IWeaponSystemAware
    {
        /// <summary>
        /// Gets the weapon system.
        /// </summary>
        WeaponSystem WeaponSystem { get; }
    }
}
