/*
 * Runs a stationary turret that picks the nearest living hostile body within range, turns toward
 * it at a capped rate, and fires while that body is inside its field of view. Update drives two
 * timers. The think timer runs FireIfTargetVisible, which starts or stops the weapon system. The
 * slower look timer clears CurrentEnemy and calls LookForTarget, which asks the physics world for
 * neighbours through NeighboursFilter and keeps the closest one. Initialize builds the attributes
 * from the item's custom properties, OnFetch resets hp, target and weapon faction when the turret
 * is reused from the pool, and Die hands the item back to ItemPool.
 */
using System;
using System.Collections.Generic;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Astralia.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Ai
{
    /// <summary>
    /// The aware interfaces let other code read this turret's faction, hp and armor; for example,
    /// HomingProjectile and NeighboursFilter cast bodies to them.
    /// </summary>
    public sealed class AiTurret : CircleBody, IFactionAware, IHpAware, IArmorAware, IMateriaCostAware, IMateriaAware, IWeaponSystemAware, IDropAware
    {
        /// <summary>
        /// Signature of OnTurretDead; the dying turret is passed as the argument.
        /// </summary>
        public delegate void AiTurretDied(AiTurret turret);
        /// <summary>
        /// A buffer reused by every neighbour query; it is cleared before each GetNeighbours call.
        /// </summary>
        private readonly List<RigidBody> tempListAllNeighbours = new List<RigidBody>(256);
        /// <summary>
        /// Null means no target. It is cleared on every look tick and in OnFetch, and set only by
        /// LookForTarget.
        /// </summary>
        public RigidBody CurrentEnemy;

        public Steering.SteeringParameters SteeringParameters;
        private Vector2 enemyDirection;
        private ExplosionAttribute explosionAttribute;
        private float fovAngle;
        private float fovRange;
        /// <summary>
        /// The square of fovRange, so range checks can compare squared lengths and skip a square
        /// root.
        /// </summary>
        private float fovRangeSquared;
        private NeighboursFilter neighboursFilter;
        private Vector2 tempVector;
        private Timer thinkTimer;
        private Timer lookTimer;
        private Vector2 toPosition;
        /// <summary>
        /// The level's item named WorldFaction. A body whose faction equals this item's controller
        /// is never picked as a target.
        /// </summary>
        private Item worldFaction;

        public event AiTurretDied OnTurretDead;

        public Vector2 MountPoint { get; set; }

        public ArmorAttribute ArmorAttribute { get; private set; }
        public DropAttribute DropAttribute { get; private set; }
        public FactionAttribute FactionAttribute { get; private set; }
        public HpAttribute HpAttribute { get; private set; }
        public MateriaAttribute MateriaAttribute { get; private set; }
        public MateriaCostAttribute MateriaCostAttribute { get; private set; }
        public WeaponSystem WeaponSystem { get; private set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            var supportsRecolor = Item.GetCustomProperty<bool>("Recolor", false);
            FactionAttribute = new FactionAttribute(Item, supportsRecolor);
            HpAttribute = new HpAttribute(Item);
            ArmorAttribute = new ArmorAttribute(Item);
            MateriaAttribute = new MateriaAttribute(Item);
            MateriaCostAttribute = new MateriaCostAttribute(Item);
            DropAttribute = new DropAttribute(Item);
            SteeringParameters = new Steering.SteeringParameters(Item);
            // The look interval is three think intervals. Example: ThinkingTimeSlice 0.2 gives a
            // fire check every 0.2 s and a new target search every 0.6 s.
            var stepSize = Item.GetCustomProperty<float>("ThinkingTimeSlice");
            thinkTimer = new Timer(stepSize);
            lookTimer = new Timer(stepSize*3);
            fovRange = Item.CustomProperties.GetCustomProperty<float>("FovRange");
            fovRangeSquared = fovRange*fovRange;
            fovAngle = Item.CustomProperties.GetCustomProperty<float>("FovAngle");
            explosionAttribute = new ExplosionAttribute(this);
            WeaponSystem = new WeaponSystem(this, true);
            // If the property is absent the multiplier is 1, so weapons deal their base damage.
            WeaponSystem.DamageMultiplier = Item.CustomProperties.GetCustomProperty<float>("DamageMultiplier", 1);
            // Placing the item on a layer runs AddedToLayer, which turns the weapons on.
            Item.OnAddedToLayer += AddedToLayer;
            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");
            neighboursFilter = new NeighboursFilter(this);
            // This needs at least one weapon in the list; the first weapon's type becomes the
            // active one.
            WeaponSystem.SwitchWeaponsTo(WeaponSystem.Weapons[0].WeaponType);
        }

        private void AddedToLayer(Layer layer)
        {
            // Looks up WorldFaction again through the layer the item now belongs to, then starts
            // the weapons.
            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");
            WeaponSystem.SwitchWeaponsOn();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Once hp is zero or below, the turret dies and nothing else runs this frame: no
            // aiming and no timer updates.
            if (HpAttribute.Amount <= 0)
            {
                Die();
                return;
            }

            if (thinkTimer.IsReady)
            {
                FireIfTargetVisible();
                thinkTimer.Restart();
            }

            if (lookTimer.IsReady)
            {
                // Clearing the target first makes each look tick a fresh search for the nearest
                // enemy.
                CurrentEnemy = null;
                LookForTarget();
                lookTimer.Restart();
            }

            if (CurrentEnemy != null)
            {
                enemyDirection.X = CurrentEnemy.Item.Position.X - Item.Position.X;
                enemyDirection.Y = CurrentEnemy.Item.Position.Y - Item.Position.Y;
                var oldAngle = Item.Rotation;
                var maxYawIncrement = SteeringParameters.MaxTurnRate * elapsedTime;

                // The heading difference is wrapped into [-π, π] so the turret turns the shorter
                // way, then clamped to MaxTurnRate times elapsedTime. Example: rotation 3.0 and
                // wanted angle -3.0 give -6.0, which wraps to 0.283. At a turn rate of 2 and
                // elapsed 0.1 this is clamped to 0.2, giving 3.2, which wraps to -3.083.
                var wantedAngle = (float) FastTrig.Atan2(enemyDirection.Y, enemyDirection.X);
                var impliedAngle = wantedAngle - oldAngle;
                for (; impliedAngle < -MathHelper.Pi; impliedAngle += MathHelper.TwoPi)
                {
                }
                for (; impliedAngle > MathHelper.Pi; impliedAngle -= MathHelper.TwoPi)
                {
                }

                impliedAngle = MathHelper.Clamp(impliedAngle, -maxYawIncrement, maxYawIncrement);
                var newAngle = oldAngle + impliedAngle;

                // Keeps the stored rotation inside [-π, π] after the step.
                for (; newAngle < -MathHelper.Pi; newAngle += MathHelper.TwoPi)
                {
                }
                for (; newAngle > MathHelper.Pi; newAngle -= MathHelper.TwoPi)
                {
                }

                Item.Rotation = newAngle;
            }

            // The timers advance after they are checked, so a timer that becomes ready during this
            // update is acted on in the next frame.
            WeaponSystem.Update(elapsedTime);
            thinkTimer.Update(elapsedTime);
            lookTimer.Update(elapsedTime);
        }

        public void Die()
        {
            // Drops and the explosion effect run while the item is still on its layer.
            DropAttribute.CreateDropItems();
            explosionAttribute.StartEffect();
            WeaponSystem.SwitchWeaponsOff();
            Item.Layer.Remove(Item);
            // Handlers run after the item has left its layer but before ItemPool takes it back.
            if (OnTurretDead != null)
                OnTurretDead(this);
            ItemPool.ReleaseItem(Item);
        }

        private void LookForTarget()
        {
            var ship = CurrentEnemy;
            if (ship != null)
            {
                if (!ship.Dead())
                {
                    var targetItem = ship.Item;
                    //same test as during detection
                    toPosition.X = targetItem.Position.X - targetItem.Position.X;
                    toPosition.Y = targetItem.Position.Y - targetItem.Position.Y;

                    var wantedAngle = (float) FastTrig.Atan2(toPosition.Y, toPosition.X);
                    var impliedAngle = wantedAngle - targetItem.Rotation;
                    for (; impliedAngle < -MathHelper.Pi; impliedAngle += MathHelper.TwoPi)
                    {
                    }
                    for (; impliedAngle > MathHelper.Pi; impliedAngle -= MathHelper.TwoPi)
                    {
                    }

                    var distanceSquared = toPosition.LengthSquared();
                    var canSee = distanceSquared < fovRangeSquared && Math.Abs(impliedAngle) < (fovAngle/2);
                    //if better enemy is seen, current enemy does not change             
                    if (canSee)
                        return;
                }
            }
           
            //Look For a target
            tempListAllNeighbours.Clear();
            ((IWorldPhysics) Item.Gameplay.World.Controller).GetNeighbours(Item.Position, fovRange, neighboursFilter, tempListAllNeighbours);
            // Picks the nearest accepted neighbour by squared distance. An empty result leaves
            // CurrentEnemy null, and the next think tick then stops firing.
            CurrentEnemy = null;
            var smallestDist = float.MaxValue;

            for (var i = 0; i < tempListAllNeighbours.Count; i++)
            {
                var newEnemy = tempListAllNeighbours[i];
                // The first neighbour sets the starting distance. A later one replaces it only if
                // it is strictly closer, so on a tie the earlier one stays.
                if (CurrentEnemy == null)
                {
                    CurrentEnemy = newEnemy;
                    var d = CurrentEnemy.Item.Position - Item.Position;
                    smallestDist = d.LengthSquared();
                }
                else
                {
                    var v = newEnemy.Item.Position - Item.Position;
                    var dist = v.LengthSquared();
                    if (dist < smallestDist)
                    {
                        smallestDist = dist;
                        CurrentEnemy = newEnemy;
                    }
                }
            }
        }
        
        private void FireIfTargetVisible()
        {
            // Without a target the weapons stop, so firing does not carry on after a target is
            // lost.
            if (CurrentEnemy == null)
            { 
                WeaponSystem.StopFiring();
                return;
            }
            var targetItem = CurrentEnemy.Item;

            toPosition.X = targetItem.Position.X - Item.Position.X;
            toPosition.Y = targetItem.Position.Y - Item.Position.Y;

            // This is the angle between the turret's facing and the direction to the target,
            // wrapped into [-π, π].
            var wantedAngle = (float) FastTrig.Atan2(toPosition.Y, toPosition.X);
            var impliedAngle = wantedAngle - Item.Rotation;
            for (; impliedAngle < -MathHelper.Pi; impliedAngle += MathHelper.TwoPi)
            {
            }
            for (; impliedAngle > MathHelper.Pi; impliedAngle -= MathHelper.TwoPi)
            {
            }

            var distanceSquared = toPosition.LengthSquared();
            // The target must be inside the range and within half the field-of-view angle of the
            // facing. Example: FovAngle 1.0 allows up to ±0.5 rad.
            var canSee = distanceSquared < fovRangeSquared && Math.Abs(impliedAngle) < (fovAngle/2);
            if (canSee)
                WeaponSystem.StartFiring(null);
            else
                WeaponSystem.StopFiring();
        }

        public override void OnFetch()
        {
            base.OnFetch();
            // Reset for reuse from the pool: no target and full hp.
            CurrentEnemy = null;
            HpAttribute.Amount = HpAttribute.FullAmount;
            // Copies the turret's faction to the weapon system and to each weapon, so what they
            // fire carries the turret's current faction.
            WeaponSystem.FactionAttribute.Faction = FactionAttribute.Faction;
            for (int i = 0; i < WeaponSystem.Weapons.Count; i++)
            {
                var weapon = WeaponSystem.Weapons[i];
                weapon.FactionAttribute.Faction = FactionAttribute.Faction;
            }
        }

        /// <summary>
        /// Decides which bodies returned by the physics query count as targets.
        /// </summary>
        private class NeighboursFilter : Predicate1<RigidBody>
        {
            private readonly AiTurret turret;
            private Vector2 tempVector;

            public NeighboursFilter(AiTurret turret)
            {
                this.turret = turret;
            }

            public override bool Invoke(RigidBody n)
            {
                var faction = n as IFactionAware;
                var hp = n as IHpAware;
                // A body needs both a faction and hp to be a target; any other body is rejected.
                if (faction == null || hp == null)
                {
                    return false;
                }
                if (hp.HpAttribute.Amount <= 0)
                {
                    return false;
                }

                var enemyFaction = ((IFactionAware) n).FactionAttribute.Faction;
                // Rejects bodies with no faction, the turret's own faction, or the world faction.
                if (enemyFaction != null && enemyFaction != turret.FactionAttribute.Faction && enemyFaction != turret.worldFaction.Controller)
                {
                    tempVector.X = n.Item.Position.X - turret.Item.Position.X;
                    tempVector.Y = n.Item.Position.Y - turret.Item.Position.Y;
                    //test distance
                    var dist = tempVector.LengthSquared();
                    // The test is strict: a body at exactly fovRange is rejected.
                    if (dist < turret.fovRangeSquared)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
