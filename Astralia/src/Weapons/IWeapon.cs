namespace Astralia.Weapons
{
    using Ai;
    using Gleed2D;
    using Microsoft.Xna.Framework;
    using Physics;

    /// <summary>
    /// Represents a weapon.
    /// </summary>
    public interface IWeapon : IFactionAware
    {
        /// <summary>
        /// Gets the weapon item.
        /// </summary>
        Item Item { get; }

        /// <summary>
        /// Gets or sets the owner of the weapon.
        /// </summary>
        RigidBody Owner { get; set; }

        /// <summary>
        /// Gets or sets the mount point.
        /// </summary>
        Vector2 MountPoint { get; set; }

        /// <summary>
        /// Gets the weapon type: Primary, Secondary, etc.
        /// </summary>
        string WeaponType { get; }

        /// <summary>
        /// Gets a value indicating whether the weapon is ready to fire.
        /// </summary>
        bool CanFire { get; }

        /// <summary>
        /// Gets the weapon system.
        /// </summary>
        WeaponSystem WeaponSystem { get; }

        /// <summary>
        /// Gets a value indicating whether the weapon is a target aware system or not.
        /// </summary>
        bool IsTargetingSystemAware { get; }

        /// <summary>
        /// Gets or sets a multiplier that affects the weapon damage.
        /// </summary>
        float DamageMultiplier { get; set; }
        
        /// <summary>
        /// Starts the weaponry towards the target.
        /// If the weapon type is no targeting aware system the provided paramater is useless and can be <c>Null</c>.
        /// </summary>
        /// <param name="target">The target.</param>
        void StartFiring(RigidBody target);

        /// <summary>
        /// Stops the weaponry towards the target.
        /// If the weapon type is no targeting aware system this method is useless.
        /// </summary>
        void StopFiring();

        /// <summary>
        /// Forces the weaponry to go ready.
        /// </summary>
        void ForceReady();

        /// <summary>
        /// Forces the weaponry to go restart.
        /// </summary>
        void ForceRestart();

        /// <summary>
        /// Gets or sets a value indicating whether this instance shall be 
        /// applied. This value is always <c>True</c> by default.
        /// </summary>
        bool Apply3D { get; set; }
    }
}
