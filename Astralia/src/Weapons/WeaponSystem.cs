/*
 * Manages the weapons mounted on one rigid body. The constructor builds a weapon from each of the
 * owner's Weapon0 to Weapon9 properties. A weapon is in play only after SwitchWeaponsTo or
 * ActivateWeapon inserts its item into the owner's layer and adds it to the active list. Only
 * active weapons receive StartFiring, StopFiring and ForceReady. Update moves each active weapon
 * item to its mount point, rotated and translated by the owner's current pose. Switching first
 * takes every active weapon out of its layer, so after SwitchWeaponsTo only weapons of the
 * requested type are active.
 */
namespace Astralia.Weapons
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Astralia.Ai;
    using Astralia.Attributes;
    using Astralia.Gleed2D;
    using Astralia.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Toolkit;

    public sealed class WeaponSystem : IFactionAware
    {
        /// <summary>
        /// Weapons built in the constructor, in property-number order; gaps in the numbering are
        /// skipped, so an index here need not match a property number.
        /// </summary>
        public readonly List<IWeapon> Weapons;
        /// <summary>
        /// The weapons currently inserted into the owner's layer; only these fire and get
        /// repositioned.
        /// </summary>
        private readonly List<IWeapon> activeWeapons;
        private readonly RigidBody owner;
        /// <summary>
        /// Copied into a weapon only when it is activated, so a new value reaches active weapons
        /// after the next switch.
        /// </summary>
        public float DamageMultiplier;
        /// <summary>
        /// Added to the owner's rotation to set every active weapon item's rotation in Update.
        /// </summary>
        public float WeaponSystemsOrientation;
        private IGameplay gameplay;
        /// <summary>
        /// When true, a weapon that cannot fire plays an error cue instead of being started.
        /// </summary>
        public bool PlaySounds;

        /// <summary>
        /// The owner's item must be in a layer with a level, because both gameplay and the weapon
        /// prototypes are reached through it.
        /// </summary>
        public WeaponSystem(RigidBody owner, bool apply3d)
        {
            this.owner = owner;
            this.gameplay = this.owner.Item.Layer.Level.Gameplay;
            // Created before the weapons because CreateWeapon reads FactionAttribute.Faction for
            // each new item.
            FactionAttribute = new FactionAttribute(this.owner.Item);
            Weapons = new List<IWeapon>(8);
            activeWeapons = new List<IWeapon>(8);

            // Checks all ten slots, so Weapon0 and Weapon2 alone still give two weapons, at
            // indexes 0 and 1.
            for (int i = 0; i < 10; ++i)
            {
                if (owner.Item.CustomProperties.ContainsKey("Weapon" + i))
                {
                    Weapons.Add(CreateWeapon(i, apply3d));
                }
            }
        }

        public bool IsFiring { get; private set; }

        /// <summary>
        /// Set by SwitchWeaponsTo when any weapon it activates reports IsTargetingSystemAware;
        /// SwitchWeaponsOff leaves it as it was.
        /// </summary>
        public bool WeaponIsTargetingSystemAware { get; private set; }

        public FactionAttribute FactionAttribute { get; set; }

        #region Weapon Creation/Binding

        /// <summary>
        /// n indexes the Weapons list, not the property number.
        /// </summary>
        public void ActivateWeapon(int n)
        {
            IWeapon weapon = Weapons[n];

            ActivateWeapon(weapon);
        }

        private void ActivateWeapon(IWeapon weapon)
        {
            // An owner that has left its layer gets no active weapon, so SwitchWeaponsTo ends with
            // an empty list and throws.
            if (owner.Item.Layer == null)
            {
                return;
            }

            activeWeapons.Add(weapon);

            weapon.ForceRestart();
            weapon.DamageMultiplier = DamageMultiplier;

            // Places the weapon item directly after the owner's item in the layer's order.
            owner.Item.Layer.InsertAfter(weapon.Item, owner.Item);
        }

        public void SwitchWeaponsTo(string type)
        {
            for (int i = 0; i < activeWeapons.Count; ++i)
            {
                IWeapon activeWeapon = activeWeapons[i];

                activeWeapon.StopFiring();
                activeWeapon.Item.Layer.Remove(activeWeapon.Item);
            }

            // Cleared after the loop so the list is not changed while it is being walked.
            activeWeapons.Clear();
            WeaponIsTargetingSystemAware = false;

            for(int i = 0; i < Weapons.Count; ++i)
            {
                IWeapon weapon = Weapons[i];
                
                // Every weapon of a matching type is activated, so two Weapon properties of the
                // same type fire together.
                if(weapon.WeaponType.Equals(type))
                {
                    ActivateWeapon(weapon);

                    if (weapon.IsTargetingSystemAware)
                        WeaponIsTargetingSystemAware = true;
                }
            }

            // An empty list means that no weapon matched or the owner has no layer; the old
            // weapons have already been removed by this point.
            if (activeWeapons.Count == 0)
            {
                throw new Exception("Unkown weapon type " + type);
            }
        }

        public void SwitchWeaponsOff()
        {
            for (int i = 0; i < activeWeapons.Count; ++i)
            {
                IWeapon activeWeapon = activeWeapons[i];

                activeWeapon.StopFiring();
                activeWeapon.Item.Layer.Remove(activeWeapon.Item);
            }

            activeWeapons.Clear();
        }

        public void SwitchWeaponsOn()
        {
            // Uses the type of the first weapon built, so the owner needs at least one Weapon
            // property.
            SwitchWeaponsTo(Weapons[0].WeaponType);
        }

        private IWeapon CreateWeapon(int weaponNumber, bool apply3D)
        {
            string weapon = owner.Item.GetCustomProperty<string>("Weapon" + weaponNumber);
            // Splits on runs of non-word characters: "Laser, Gun1" gives id "Laser" and mount
            // point name "Gun1", and any further parts are ignored.
            string[] values = Regex.Split(weapon, @"\W+");

            string id = values[0];
            string mountPointName = values[1];

            // The id names a prototype layer in the level; the weapon item is made from it at the
            // origin with the owner's faction.
            Layer weaponLayer = owner.Item.Layer.Level.Prototypes.GetLayerByName(id);

            Item item = Layer.CreateItemFromPrototype(weaponLayer, FactionAttribute.Faction, Vector2.Zero);

            ((TextureItem) item).Scale = Vector2.Zero;
            // The prototype's item must be a TextureItem whose controller implements IWeapon.
            IWeapon wpn = (IWeapon)((TextureItem)item).Controller;
            Item mountPointItem = owner.Item.GetCustomProperty<Item>(mountPointName);
            // The mount item's position is read once; Update treats it as an offset in the owner's
            // frame, so later moves of that item have no effect.
            wpn.MountPoint = mountPointItem.Position;
            wpn.Apply3D = apply3D;
            wpn.Owner = owner;
            return wpn;
        }

        #endregion

        #region Weapons Selection and Triggering

        public void StartFiring(RigidBody target)
        {
            // IsFiring is set even when no weapon is active.
            IsFiring = true;

            for (int i = 0; i < activeWeapons.Count; i++)
            {
                IWeapon weapon = activeWeapons[i];

                // When PlaySounds is false, every active weapon is sent StartFiring whatever its
                // CanFire value.
                if (!weapon.CanFire && PlaySounds)
                {
                    this.gameplay.AudioManager.PlayCue("uiError");
                }
                else
                {
                    weapon.StartFiring(target);
                }
            }
        }

        public void StopFiring()
        {
            IsFiring = false;

            // Stops every active weapon, whether or not StartFiring actually started it.
            for (int i = 0; i < activeWeapons.Count; i++)
            {
                IWeapon weapon = activeWeapons[i];

                weapon.StopFiring();
            }
        }

        public void ForceWeaponsReady()
        {
            for (int i = 0; i < activeWeapons.Count; i++)
            {
                IWeapon weapon = activeWeapons[i];

                weapon.ForceReady();
            }
        }

        #endregion

        public void Update(float elapsedTime)
        {
            // Only active weapons are moved; inactive ones keep their last position.
            for (int i = 0; i < activeWeapons.Count; i++)
            {
                IWeapon weapon = activeWeapons[i];
                Vector2 mountPoint = weapon.MountPoint;

                Item wpnItem = weapon.Item;
                Item ownerItem = owner.Item;

                // Row-vector rotation by the owner's angle, since Vector2.Transform multiplies the
                // point on the left: (x, y) becomes (x cos − y sin, x sin + y cos).
                Matrix rotation = new Matrix
                {
                    M11 = (float) FastTrig.Cos(ownerItem.Rotation),
                    M12 = (float) FastTrig.Sin(ownerItem.Rotation),
                    M13 = 0,
                    M14 = 0,
                    M21 = (float) -FastTrig.Sin(ownerItem.Rotation),
                    M22 = (float) FastTrig.Cos(ownerItem.Rotation),
                    M23 = 0,
                    M24 = 0,
                    M31 = 0,
                    M32 = 0,
                    M33 = 1,
                    M34 = 0,
                    M41 = 0,
                    M42 = 0,
                    M43 = 0,
                    M44 = 1,
                };

                // Translation by the owner's position, held in the fourth row.
                Matrix translation = new Matrix
                {
                    M11 = 1,
                    M12 = 0,
                    M13 = 0,
                    M14 = 0,
                    M21 = 0,
                    M22 = 1,
                    M23 = 0,
                    M24 = 0,
                    M31 = 0,
                    M32 = 0,
                    M33 = 1,
                    M34 = 0,
                    M41 = ownerItem.Position.X,
                    M42 = ownerItem.Position.Y,
                    M43 = 0,
                    M44 = 1,
                };

                Matrix worldMatrix = Matrix.Identity;

                // rotation times translation written out in full, so the mount point is rotated
                // first and then moved: with rotation 0 and owner at (100, 50), mount (10, 0) ends
                // at (110, 50).
                worldMatrix.M11 = rotation.M11*translation.M11 + rotation.M12*translation.M21 + rotation.M13*translation.M31 + rotation.M14*translation.M41;
                worldMatrix.M12 = rotation.M11*translation.M12 + rotation.M12*translation.M22 + rotation.M13*translation.M32 + rotation.M14*translation.M42;
                worldMatrix.M13 = rotation.M11*translation.M13 + rotation.M12*translation.M23 + rotation.M13*translation.M33 + rotation.M14*translation.M43;
                worldMatrix.M14 = rotation.M11*translation.M14 + rotation.M12*translation.M24 + rotation.M13*translation.M34 + rotation.M14*translation.M44;
                worldMatrix.M21 = rotation.M21*translation.M11 + rotation.M22*translation.M21 + rotation.M23*translation.M31 + rotation.M24*translation.M41;
                worldMatrix.M22 = rotation.M21*translation.M12 + rotation.M22*translation.M22 + rotation.M23*translation.M32 + rotation.M24*translation.M42;
                worldMatrix.M23 = rotation.M21*translation.M13 + rotation.M22*translation.M23 + rotation.M23*translation.M33 + rotation.M24*translation.M43;
                worldMatrix.M24 = rotation.M21*translation.M14 + rotation.M22*translation.M24 + rotation.M23*translation.M34 + rotation.M24*translation.M44;
                worldMatrix.M31 = rotation.M31*translation.M11 + rotation.M32*translation.M21 + rotation.M33*translation.M31 + rotation.M34*translation.M41;
                worldMatrix.M32 = rotation.M31*translation.M12 + rotation.M32*translation.M22 + rotation.M33*translation.M32 + rotation.M34*translation.M42;
                worldMatrix.M33 = rotation.M31*translation.M13 + rotation.M32*translation.M23 + rotation.M33*translation.M33 + rotation.M34*translation.M43;
                worldMatrix.M34 = rotation.M31*translation.M14 + rotation.M32*translation.M24 + rotation.M33*translation.M34 + rotation.M34*translation.M44;
                worldMatrix.M41 = rotation.M41*translation.M11 + rotation.M42*translation.M21 + rotation.M43*translation.M31 + rotation.M44*translation.M41;
                worldMatrix.M42 = rotation.M41*translation.M12 + rotation.M42*translation.M22 + rotation.M43*translation.M32 + rotation.M44*translation.M42;
                worldMatrix.M43 = rotation.M41*translation.M13 + rotation.M42*translation.M23 + rotation.M43*translation.M33 + rotation.M44*translation.M43;
                worldMatrix.M44 = rotation.M41*translation.M14 + rotation.M42*translation.M24 + rotation.M43*translation.M34 + rotation.M44*translation.M44;

                // With rotation π/2 and the owner at (100, 50), mount (10, 0) rotates to (0, 10)
                // and lands at (100, 60).
                Vector2.Transform(ref mountPoint, ref worldMatrix, out wpnItem.Position);
                // All weapons share the owner's angle plus the one orientation offset; a mount
                // point gives no weapon its own angle.
                wpnItem.Rotation = ownerItem.Rotation + WeaponSystemsOrientation;
            }
        }
    }
}
