/*
 * An item controller that fires pooled projectiles at a fixed interval while firing is on,
 * charging its owner's materia for each shot. Initialize reads the configuration from custom
 * properties and looks up the projectile prototype layers in the level's prototype set.
 * StartFiring and StopFiring switch firing on and off and set the target. Update either advances
 * the delay timer or attempts a shot: it fetches a homing or plain projectile from ItemPool,
 * charges the cost, plays a sound, places the projectile in world space, adds it to the gameplay
 * bullets and restarts the timer.
 */
using System;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Physics;
using Astralia.Scripting;
using Toolkit;
using Toolkit.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Astralia.Misc;
using Astralia.Scripts;
using Astralia.Steering;

namespace Astralia.Weapons
{
    public sealed class ProjectileWeapon : ItemController, IWeapon, IFactionAware
    {
        #region Fields
        #region Shared
        /// <summary>
        /// Prototype layers that serve as ItemPool keys; the homing layer is optional.
        /// </summary>
        private Layer bulletPrototype;
        private bool continuousFire;
        private bool firing;
        private float firingDelay;
        private Timer firingDelayTimer;
        private String firingSoundEffect;
        private Layer homingBulletPrototype;
        private Vector2 bulletSpawnPoint;
        /// <summary>
        /// Set by StartFiring and cleared by StopFiring; a homing projectile is used only while the
        /// target's item is still on a layer.
        /// </summary>
        private RigidBody target;
        /// <summary>
        /// Read from the plain projectile prototype, and charged for homing shots as well.
        /// </summary>
        private float bulletCost; // Materia cost per bullet
        #endregion
        #endregion
        #region Properties
        public FactionAttribute FactionAttribute { get; set; }

        public WeaponSystem WeaponSystem { get; set; }

        public float DamageMultiplier { get; set; }

        public Vector2 MountPoint { get; set; }
        public String WeaponType { get; private set; }


        public bool IsTargetingSystemAware { get; private set; }

        /// <summary>
        /// Must implement IMateriaAware, which CanFire and Update cast to, and IAudioEmitter when
        /// Apply3D is on.
        /// </summary>
        public RigidBody Owner { get; set; }
        #endregion
        
        #region IWeapon Members

        public void StartFiring(RigidBody targetBody)
        {
            // The timer is left as it is, so the first shot comes only once the timer is ready.
            target = targetBody;
            firing = true;
        }

        public void StopFiring()
        {
            target = null;
            // In continuous-fire mode only the target is cleared, so the weapon keeps firing plain
            // projectiles. Otherwise the timer restarts, so the next StartFiring waits a full
            // delay.
            if (!continuousFire)
            {
                firing = false;
                firingDelayTimer.Restart();
            }
        }


        public bool CanFire
        {
            get
            {
                // A weapon can fire if the owner has enough materia.
                IMateriaAware materiaAware = (IMateriaAware)Owner;
                MateriaAttribute materiaAttribute = materiaAware.MateriaAttribute;
                // With an amount of 5 and a cost of 5, the weapon can fire; with an amount of 4.9,
                // it cannot.
                return materiaAttribute.Amount >= bulletCost;
            }
        }

        public void ForceReady()
        {
            firingDelayTimer.ForceReady();
        }

        public void ForceRestart()
        {
            firingDelayTimer.Restart();
        }

        public bool Apply3D { get; set; }

        #endregion

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            Apply3D = true;

            // Should faction colours be applied?
            bool recolor = Item.GetCustomProperty("Recolor", false);

            // Create a faction handler
            FactionAttribute = new FactionAttribute(Item, recolor);

            firingDelay = Item.CustomProperties.GetCustomProperty<float>("FiringDelay");
            firingSoundEffect = Item.CustomProperties.GetCustomProperty<String>("FiringSoundEffect");

            // Projectile
            String projectilePrototypeName = Item.CustomProperties.GetCustomProperty<String>("ProjectilePrototype");
            if (projectilePrototypeName != null)
            {
                bulletPrototype = Item.Layer.Level.Prototypes.GetLayerByName(projectilePrototypeName);
                if (bulletPrototype == null)
                {
                    throw new ArgumentException(projectilePrototypeName);
                }
            }
            // ProjectilePrototype must be set, since bulletPrototype is null here otherwise; a
            // missing MateriaCost reads as 0, which makes shots free.
            bulletCost = bulletPrototype.GetCustomProperty<float>("MateriaCost");

            // Homing projectile
            String homingProjectilePrototypeName = Item.CustomProperties.GetCustomProperty<String>("HomingProjectilePrototype");
            if (homingProjectilePrototypeName != null)
            {
                homingBulletPrototype = Item.Layer.Level.Prototypes.GetLayerByName(homingProjectilePrototypeName);
                if (homingBulletPrototype == null)
                {
                    throw new ArgumentException(homingProjectilePrototypeName);
                }
            }

            // Spawn point
            // Kept in the weapon's local space and converted to world space on every shot.
            bulletSpawnPoint = Item.CustomProperties.GetCustomProperty<Item>("ProjectileSpawnPoint").Position;

            // Mount point
            MountPoint = Item.CustomProperties.GetCustomProperty<Vector2>("MountPoint");

            // Continuous fire?
            continuousFire = Item.CustomProperties.GetCustomProperty<bool>("ContinuousFire", false);

            // Targeting system aware?
            IsTargetingSystemAware = Item.CustomProperties.GetCustomProperty<bool>("IsTargetingSystemAware", true);

            // Continuous-fire weapons start firing right after initialization.
            firing = continuousFire;

            // Requires the item's "Prototype" property to resolve to a Layer; the weapon type is
            // that layer's name.
            WeaponType = Item.CustomProperties.GetCustomProperty<Layer>("Prototype").Name;

            firingDelayTimer = new Timer(firingDelay, false);

            // Restarting makes a continuous-fire weapon wait a full delay before its first shot.
            if (firing)
                firingDelayTimer.Restart();

        }


        public override void Update(float elapsedTime)
        {
            // The timer is not advanced in a frame that attempts a shot, so successive shots are
            // at least firingDelay apart plus that frame.
            if (firing && firingDelayTimer.IsReady)
            {
                // Create the bullet for spawning
                Item newProjectile;
                
                // It is a homing bullet that needs to do something, create a homing bullet
                if (homingBulletPrototype != null && target != null && target.Item.Layer != null)
                {
                    // Homing is chosen only if a homing prototype is configured, a target is set
                    // and that target's item is still on a layer.
                    newProjectile = ItemPool.FetchItem(homingBulletPrototype, FactionAttribute.Faction);
                    if (newProjectile != null)
                    {
                        ((HomingProjectile)newProjectile.Controller).Target = target;
                        ((HomingProjectile)newProjectile.Controller).DamageMultiplier = DamageMultiplier;
                    }
                }
                else
                {
                    newProjectile = ItemPool.FetchItem(bulletPrototype, FactionAttribute.Faction);
                    if (newProjectile != null)
                    {
                        ((IDamageMultiplierAware)newProjectile.Controller).DamageMultiplier = DamageMultiplier;
                    }
                }

                // When the pool has nothing to give, no materia is charged and the timer stays
                // ready, so the shot is tried again next frame.
                if (newProjectile == null)
                    return;

                // Take materia from the owner
                IMateriaAware materiaAware = (IMateriaAware)Owner;
                MateriaAttribute materiaAttribute = materiaAware.MateriaAttribute;
                // The cost is checked after fetching, so an unaffordable projectile goes back to
                // the pool: an amount of 3 against a cost of 5 releases it and leaves the amount
                // unchanged.
                if (materiaAttribute.Amount >= bulletCost)
                {
                    materiaAttribute.Amount -= bulletCost;
                }
                else
                {
                    // If it doesn't have enough materia then prevent the
                    // projectile from being fired.
                    ItemPool.ReleaseItem(newProjectile);
                    return;
                }
                // Play a sound
                if (firingSoundEffect != null)
                {
                    if (Apply3D)
                    {
                        // Passing the owner as emitter gives a positioned sound, which requires
                        // Owner to be an IAudioEmitter.
                        Item.Gameplay.AudioManager.PlayCue(firingSoundEffect, (IAudioEmitter)Owner);
                    }
                    else
                    {
                        Item.Gameplay.AudioManager.PlayCue(firingSoundEffect);
                    }
                }


                // Set this new projectile's rotation to its owner's rotation
                // so it looks like it's firing from the gun's barrel.
                newProjectile.Rotation = Item.Rotation;

                // Convert the bullet spawn point from local to world directions
                Item.LocalToWorld(ref bulletSpawnPoint, out newProjectile.Position);

                // Add it to the level
                Item.Gameplay.Bullets.Add(newProjectile);

                // The timer restarts only after a shot has actually been fired.
                firingDelayTimer.Restart();
            }
            else
            {
                // The timer only advances in frames where no shot is attempted.
                firingDelayTimer.Update(elapsedTime);
            }
        }

    }
}
