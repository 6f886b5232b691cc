/*
 * Moves a pooled projectile in a straight line along the rotation it had when fired, and damages
 * the first body of another faction it touches. It returns itself to ItemPool on impact or when
 * its TTL runs out. Initialize reads damage, armour hit type, lifetime and speed from the item's
 * properties, and OnFetch resets the per-flight state each time the pool hands the item out.
 * Update starts the trail and fixes the direction on the first frame, then moves the projectile
 * and counts down its lifetime on later frames.
 */
namespace Astralia.Weapons
{
    using System;

    using Astralia.Ai;
    using Astralia.Gleed2D;
    using Astralia.Attributes;
    using Astralia.Misc;
    using Astralia.Physics;
    using Astralia.Steering;

    using Microsoft.Xna.Framework;

    using Toolkit;

    public sealed class Projectile : CircleBody, IFactionAware, IMateriaCostAware, IDamageMultiplierAware
    {
        /// <summary>
        /// Seconds since the projectile was fetched. Touch ignores contacts while age is below
        /// 0.05, and age grows only in Update.
        /// </summary>
        private float age;

        private string armorHitType;

        private float damage;

        /// <summary>
        /// Null until the first Update after a fetch, which fixes it from the current rotation.
        /// </summary>
        private Vector2? direction;

        private ExplosionAttribute explosionAttribute;

        private SteeringParameters steeringParameters;

        private TrailAttribute trailAttribute;

        private float ttl;

        private Timer ttlTimer;

        public float DamageMultiplier { get; set; }

        public FactionAttribute FactionAttribute { get; set; }

        public MateriaCostAttribute MateriaCostAttribute { get; private set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            bool recolor = this.Item.GetCustomProperty("Recolor", false);
            this.FactionAttribute = new FactionAttribute(this.Item, recolor);
            this.MateriaCostAttribute = new MateriaCostAttribute(this.Item);

            this.damage = this.Item.CustomProperties.GetCustomProperty<float>("Damage");
            this.armorHitType = this.Item.CustomProperties.GetCustomProperty<string>("ArmorHitType");
            this.ttl = this.Item.CustomProperties.GetCustomProperty<float>("TTL");

            this.ttlTimer = new Timer(this.ttl, false);

            this.steeringParameters = new SteeringParameters(this.Item);

            this.trailAttribute = new TrailAttribute(this);
            this.explosionAttribute = new ExplosionAttribute(this);
        }

        public override void Touch(RigidBody otherBody)
        {
            // 50 ms
            if (this.age < 0.05) return;

            // A projectile already removed from its layer does nothing more.
            if (this.Item.Layer == null) return;

            var factionAware = otherBody as IFactionAware;
            // Bodies without a faction, and bodies of the same faction, are passed through
            // untouched. Any body of another faction ends the projectile, even one without HP.
            if (factionAware != null && factionAware.FactionAttribute.Faction != this.FactionAttribute.Faction)
            {
                // allies don't take damage
                var armorAware = otherBody as IArmorAware;
                var hpAware = otherBody as IHpAware;
                // For example, damage 10 with multiplier 2 against an armour value of 0.5 for this
                // hit type removes 10 * 2 * 0.5 = 10 HP.
                if (hpAware != null)
                {
                    // No armour, or an unknown hit type, leaves the reduction at 0, so the target
                    // takes full damage; a reduction of 0.25 lets 75% of the damage through.
                    float damageReduction = 0;
                    if (armorAware != null)
                        armorAware.ArmorAttribute.Armor.TryGetValue(this.armorHitType, out damageReduction);

                    // interpolate between no damage and full damage according to (1 - armor)
                    hpAware.HpAttribute.Amount -=
                        this.damage * this.DamageMultiplier * (1f - damageReduction);
                }

                // The explosion starts before Die releases the item to the pool.
                this.explosionAttribute.StartEffect();

                this.Die();
            }
        }

        public override void Update(float elapsedTime)
        {
            // age is zero only on the first Update after a fetch, given a positive elapsed time,
            // so the trail starts once per flight.
            if (this.age == 0)
            {
                this.trailAttribute.StartEffects();
            }

            // The first Update only fixes the direction; velocity and the lifetime countdown start
            // on the next frame. Later rotation changes do not alter the path.
            if (!this.direction.HasValue)
            {
                float radians = this.Item.Rotation;
                this.direction = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
            }
            else
            {
                this.ttlTimer.Update(elapsedTime);
                // Velocity is rewritten every frame at full MaxSpeed along the fixed direction.
                this.Velocity.X = this.direction.Value.X * this.steeringParameters.MaxSpeed;
                this.Velocity.Y = this.direction.Value.Y * this.steeringParameters.MaxSpeed;
                if (this.ttlTimer.IsReady)
                {
                    this.Die();
                    return;
                }
            }

            this.age += elapsedTime;
        }

        private void Die()
        {
            // A projectile no longer in a layer is not removed or released again.
            if (this.Item.Layer == null) return;

            this.trailAttribute.StopEffects();
            this.Item.Layer.Remove(this.Item);
            ItemPool.ReleaseItem(this.Item);
        }

        /// <summary>
        /// Called when the pool hands the item out again. Clearing direction and age makes the next
        /// Update restart the trail and take the new rotation, and the TTL timer starts over.
        /// </summary>
        public override void OnFetch()
        {
            base.OnFetch();

            this.direction = null;
            this.age = 0;
            this.ttlTimer.Restart();
        }
    }
}
