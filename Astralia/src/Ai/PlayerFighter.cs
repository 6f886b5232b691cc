/*
 * Drives a pooled fighter that keeps its formation slot beside a leader, regains HP over time and
 * shoots at enemies inside a view cone. Initialize reads tuning values from the item's custom
 * properties and builds the attributes, pursuit behavior, weapon system and neighbour filter. Each
 * Update regains HP, dies if HP is gone, tints the underlay by HP fraction and steers toward the
 * leader's offset. Once per think slice it asks the world physics for enemies through
 * NeighboursFilter, then starts or stops firing. Die releases the item to the pool and OnFetch
 * resets it, so a leader and position must be assigned again before the next Update.
 */
using System;
using System.Collections.Generic;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Formations;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Astralia.Steering;
using Astralia.Weapons;
using Microsoft.Xna.Framework;
using Toolkit;


namespace Astralia.Ai
{
    /// <summary>
    /// The agent for a flock fighter.
    /// </summary>
    public sealed class PlayerFighter : CircleBody, IFactionAware, IArmorAware, IHpAware, IMateriaCostAware, IMateriaAware
    {
        /// <summary>
        /// Scratch list refilled on each think by LookForTarget and read by FireIfTargetVisible; it
        /// is cleared rather than reallocated.
        /// </summary>
        List<RigidBody> tempListAllTargets = new List<RigidBody>(256);

        ExplosionAttribute explosionAttribute;
        PursuitBehavior followLeaderBehavior;
        FormationPositionInfo formationPositionInfo;

        float fovAngle;
        float fovRange;
        /// <summary>
        /// Squared range, so distance tests can compare squared lengths without a square root.
        /// </summary>
        float fovRangeSquared;


        /// <summary>
        /// This is how fast the agent recovers its HP over time.
        /// </summary>
        /// <remarks>
        /// Units is in HP/sec.
        /// </remarks>
        float hpRecoveryRate;

        /// <summary>
        /// Set only by ChangeFormationLeader and cleared by OnFetch; Update dereferences it, so a
        /// leader must be assigned before the fighter updates.
        /// </summary>
        Player leader;
        NeighboursFilter neighboursFilter;

        SteeringParameters steeringParameters;

        /// <summary>
        /// Limits target scanning and fire decisions to once per ThinkingTimeSlice instead of every
        /// frame.
        /// </summary>
        Timer thinkTimer;

        /// <summary>
        /// Reused scratch vector for the offset from this fighter to a candidate target.
        /// </summary>
        Vector2 toEnemy;

        TrailAttribute trailAttribute;

        WeaponSystem weaponSystem;


        public ArmorAttribute ArmorAttribute { get; private set; }
        public FactionAttribute FactionAttribute { get; private set; }
        public HpAttribute HpAttribute { get; private set; }
        public MateriaAttribute MateriaAttribute { get; set; }
        public MateriaCostAttribute MateriaCostAttribute { get; private set; }

        public delegate void PlayerFighterDied(PlayerFighter fighter);
        public event PlayerFighterDied OnFighterDead;


        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            var recolor = Item.GetCustomProperty<bool>("Recolor", false);

            FactionAttribute = new FactionAttribute(Item, recolor);
            HpAttribute = new HpAttribute(Item);
            ArmorAttribute = new ArmorAttribute(Item);
            MateriaCostAttribute = new MateriaCostAttribute(Item);

            followLeaderBehavior = new PursuitBehavior(this, false);
            steeringParameters = new SteeringParameters(Item);

            hpRecoveryRate = Item.CustomProperties.GetCustomProperty<float>("HpRecoveryRate");

            thinkTimer = new Timer(Item.GetCustomProperty<float>("ThinkingTimeSlice"));
            fovRange = Item.CustomProperties.GetCustomProperty<float>("FovRange");
            // Computed once here; fovRange is not reassigned afterwards, so the two stay
            // consistent.
            fovRangeSquared = fovRange * fovRange;

            fovAngle = Item.CustomProperties.GetCustomProperty<float>("FovAngle");

            trailAttribute = new TrailAttribute(this);
            explosionAttribute = new ExplosionAttribute(this);

            // DamageMultiplier defaults to 1.0 when the property is absent, leaving weapon damage
            // unscaled.
            weaponSystem = new WeaponSystem(this, true) { DamageMultiplier = Item.CustomProperties.GetCustomProperty<float>("DamageMultiplier", 1.0f) };

            // Weapons and trail are switched on only once the item enters a layer, through
            // AddedToLayer.
            Item.OnAddedToLayer += AddedToLayer;

            neighboursFilter = new NeighboursFilter(this);
        }

        public void ChangeFormationLeader(Player newLeader)
        {
            this.leader = newLeader;
            followLeaderBehavior.TargetBody = this.leader;
        }

        /// <summary>
        /// The position becomes the pursuit offset from the leader, and the rotation turns the
        /// weapons; FireIfTargetVisible also adds it to the heading when aiming.
        /// </summary>
        public void ChangeFormationPosition(FormationPositionInfo formationPosition)
        {
            this.formationPositionInfo = formationPosition;
            followLeaderBehavior.TargetOffset = formationPositionInfo.Position;
            weaponSystem.WeaponSystemsOrientation = formationPositionInfo.Rotation;
        }

        public override void Update(float elapsedTime)
        {
            // Regeneration runs only below full HP, and the clamp stops one large step from
            // overshooting FullAmount.
            if (HpAttribute.Amount < HpAttribute.FullAmount)
            {
                var hpRecover = hpRecoveryRate * elapsedTime;
                HpAttribute.Amount += hpRecover;
                //minor clamping
                HpAttribute.Amount = MathHelper.Clamp(HpAttribute.Amount, 0f, HpAttribute.FullAmount);
            }

            // Death is checked after regeneration, so a fighter at zero HP that regains some this
            // frame survives if HpAttribute no longer reports it dead.
            if (HpAttribute.Dead)
            {
                Die();
                return;
            }

            //update the tint based on the HP
            // hp: [full,dead] / [0,255] = x, where x is our color diluter
            var dilute = (HpAttribute.Amount / HpAttribute.FullAmount) * 255;
            // The HP fraction is scaled to 0..255 and cast to a byte, so green and blue fade as HP
            // drops and the underlay shifts toward red; for example 50 of 100 HP gives 127.5,
            // written as 127.
            var under = ((TextureItem) Item).Underlay;
            if(under!=null){
                under.TintColor.G = (byte)dilute;//green for the underlay
                under.TintColor.B = (byte)dilute;//blue as well
            }

            // The steering reaction is scaled by MaxSpeed to give this frame's velocity.
            followLeaderBehavior.Update(elapsedTime, steeringParameters);
            Velocity.X = followLeaderBehavior.Reaction.X * steeringParameters.MaxSpeed;
            Velocity.Y = followLeaderBehavior.Reaction.Y * steeringParameters.MaxSpeed;

            // The fighter copies the leader's heading instead of turning on its own.
            Item.Rotation = leader.Item.Rotation;

            weaponSystem.Update(elapsedTime);

            // The scan and fire decision run only when the timer is ready, and it is restarted
            // before being advanced, so the next decision waits a full slice.
            if (thinkTimer.IsReady)
            {
                LookForTarget();
                FireIfTargetVisible();
                thinkTimer.Restart();
            }
            thinkTimer.Update(elapsedTime);
        }

        void LookForTarget()
        {
            tempListAllTargets.Clear();

            IWorldPhysics physics = (IWorldPhysics)Item.Gameplay.World.Controller;
            // Fills tempListAllTargets with bodies within fovRange that pass NeighboursFilter:
            // alive enemies of another, non-null faction.
            physics.GetNeighbours(Item.Position, fovRange, neighboursFilter, tempListAllTargets);
        }

        /// <summary>
        /// Fires while at least one listed target is inside the view cone and stops otherwise,
        /// including when the list is empty.
        /// </summary>
        private void FireIfTargetVisible()
        {
            if (tempListAllTargets.Count == 0)
            {
                weaponSystem.StopFiring();
            }
            else
            {
                float orientation = formationPositionInfo.Rotation;

                for (int i = 0; i < tempListAllTargets.Count; i++)
                {
                    RigidBody otherBody = tempListAllTargets[i];

                    // Find the signed angle (bearing) between the direction we're heading in and the direction
                    // the target
                    toEnemy.X = otherBody.Item.Position.X - Item.Position.X;
                    toEnemy.Y = otherBody.Item.Position.Y - Item.Position.Y;

                    float angleToEnemy = (float)FastTrig.Atan2(toEnemy.Y, (toEnemy.X));

                    // The bearing is measured from the fighter's heading plus its slot rotation,
                    // so a slot turned sideways aims sideways.
                    float bearing = angleToEnemy - (Item.Rotation + orientation);
                    // Wraps the bearing into [-pi, pi]; for example 3.0 minus -3.0 gives 6.0,
                    // which becomes about -0.28.
                    while (bearing < -(float)Math.PI)
                        bearing += MathHelper.TwoPi;

                    while (bearing > (float)Math.PI)
                        bearing -= MathHelper.TwoPi;

                    var newDistance = toEnemy.LengthSquared();

                    // The cone is fovAngle wide, so half of it is allowed on each side; with
                    // fovAngle 1.0 the bearing -0.28 above is inside.
                    if (newDistance < fovRangeSquared && Math.Abs(bearing) < fovAngle / 2f)
                    {
                        // The first target in the cone is enough, so the rest of the list is
                        // skipped.
                        weaponSystem.StartFiring(null);
                        return;
                    }
                }
                weaponSystem.StopFiring();
            }
        }

        public void Die()
        {
            Die(false);
        }

        /// <summary>
        /// Quiet death skips the explosion but still stops the trail, switches weapons off, removes
        /// the item and notifies subscribers.
        /// </summary>
        public void Die(bool quiet)
        {
            if (!quiet)
            {
                explosionAttribute.StartEffect();
            }
            trailAttribute.StopEffects();
            weaponSystem.SwitchWeaponsOff();

            Item.Layer.Remove(Item);            

            if (OnFighterDead != null)
                OnFighterDead(this);

            // The item goes back to the pool after subscribers are notified, while they can still
            // inspect the fighter.
            ItemPool.ReleaseItem(Item);
        }

        public void ChangeWeapon(string weapon)
        {
            weaponSystem.SwitchWeaponsTo(weapon);
        }

        public void SwitchWeaponOff()
        {
            weaponSystem.SwitchWeaponsOff();
        }

        public override void OnFetch()
        {
            base.OnFetch();

            HpAttribute.Amount = HpAttribute.FullAmount;
            // Pooled fighters come back without a leader or death subscribers, so the new owner
            // must wire them again.
            leader = null;

            OnFighterDead = null;

            // The weapon system and each weapon take the fighter's faction again, so their shots
            // are counted on its side.
            weaponSystem.FactionAttribute.Faction = FactionAttribute.Faction;

            //To carry over the faction from the pool, we have to brute force it...
            //In perspective, there's no real difference between the faction that is set
            //from Initialization and the existing one... I can just re-use the original one.
            for (int i = 0; i < weaponSystem.Weapons.Count; i++)
            {
                IWeapon weapon = weaponSystem.Weapons[i];
                weapon.FactionAttribute.Faction = FactionAttribute.Faction;
            }

            // Restarting the timer makes a reused fighter wait a full slice before its first scan.
            thinkTimer.Restart();
        }
        void AddedToLayer(Layer layer)
        {
            trailAttribute.StartEffects();
            // Arms the first weapon in the list, so the weapon system needs at least one weapon
            // when the item enters a layer.
            weaponSystem.SwitchWeaponsTo(weaponSystem.Weapons[0].WeaponType);
        }

        class NeighboursFilter: Predicate1<RigidBody>
        {
            readonly PlayerFighter fighter;

            Vector2 toEnemy;

            public NeighboursFilter(PlayerFighter fighter)
            {
                this.fighter = fighter;
            }

            public override bool Invoke(RigidBody n)
            {
                // Rejects bodies lacking faction or HP, and those with zero or negative HP.
                if (!(n is IFactionAware) || !(n is IHpAware) || ((IHpAware) n).HpAttribute.Amount<=0) return false;

                Faction f = n.Faction();

                // Bodies with no faction or the fighter's own faction are ignored; enemies must
                // also lie strictly inside fovRange.
                if (f != null && f != fighter.FactionAttribute.Faction)
                {
                    toEnemy.X = n.Item.Position.X - fighter.Item.Position.X;
                    toEnemy.Y = n.Item.Position.Y - fighter.Item.Position.Y;

                    float newDistance = toEnemy.LengthSquared();
                    if (newDistance < fighter.fovRangeSquared)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
