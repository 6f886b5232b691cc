/*
 * A pooled missile that steers toward its Target with PursuitBehavior at the speed set in its
 * steering parameters. On touching a body of another faction, it damages that body by its
 * armor-scaled damage, explodes and dies. It also dies when its TTL timer runs out or when its
 * target is dead.
 */
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Astralia.Steering;
using Toolkit;

namespace Astralia.Weapons
{
    public sealed class HomingProjectile : CircleBody, IFactionAware, IHasTarget, IMateriaCostAware
    {
        /// <summary>
        /// Seconds since the projectile was fetched. At zero, the trail is started; under 0.05 s,
        /// collisions are ignored.
        /// </summary>
        private float age;     
        private string armorHitType;
        private float damage;
        private PursuitBehavior pursuitBehavior;             
        /// <summary>
        /// Lifetime in seconds from the TTL property, used only to build ttlTimer.
        /// </summary>
        private float ttl;
        private Timer ttlTimer;
        private SteeringParameters steeringParameters;
        private TrailAttribute trailAttribute;
        private ExplosionAttribute explosionAttribute;

        public float DamageMultiplier { get; set; }

        public FactionAttribute FactionAttribute { get; private set; }

        public RigidBody Target
        {
            get { return pursuitBehavior.TargetBody; }
            set { pursuitBehavior.TargetBody = value; }
        }

        public MateriaCostAttribute MateriaCostAttribute { get; private set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            pursuitBehavior = new PursuitBehavior(this);
            steeringParameters = new SteeringParameters(Item);

            trailAttribute = new TrailAttribute(this);
            explosionAttribute = new ExplosionAttribute(this);
            var supportsRecolor = Item.GetCustomProperty<bool>("Recolor", false);
            FactionAttribute = new FactionAttribute(Item, supportsRecolor);
            MateriaCostAttribute = new MateriaCostAttribute(Item);

            damage = Item.CustomProperties.GetCustomProperty<float>("Damage");
            armorHitType = Item.CustomProperties.GetCustomProperty<string>("ArmorHitType");
            ttl = Item.CustomProperties.GetCustomProperty<float>("TTL");
            ttlTimer = new Timer(ttl, false);
        }

        public override void Touch(RigidBody otherBody)
        {
            // Contacts in the first 0.05 s are ignored, and so are contacts after the projectile
            // has left its layer.
            if (age < 0.05) return;
            if (Item.Layer == null) return;
            var factionAware = otherBody as IFactionAware;
            // Only bodies with a faction different from this one take damage or set off the
            // explosion; everything else is passed through.
            if (factionAware != null && factionAware.FactionAttribute.Faction != FactionAttribute.Faction)
            {
                var armorAware = otherBody as IArmorAware;
                if (armorAware != null)
                {
                    float armor;
                    // A missing armor entry leaves armor at 0, meaning full damage; example: damage
                    // 10, multiplier 1.5, armor 0.2 deals 12.
                    armorAware.ArmorAttribute.Armor.TryGetValue(armorHitType, out armor);
                    ((IHpAware) otherBody).HpAttribute.Amount -= damage*DamageMultiplier * (1 - armor);
                }

                explosionAttribute.StartEffect();
                Die();
            }
        }

        public override void Update(float elapsedTime)
        {   
            // Age is zero only on the first Update after OnFetch, so the trail starts once per
            // launch.
            if (age == 0)
            {
                trailAttribute.StartEffects();
            }

            ttlTimer.Update(elapsedTime);
            if (ttlTimer.IsReady)
            {
                Die();
                return;
            }

            // Target must implement IHpAware; the projectile dies as soon as the target is dead.
            if (((IHpAware) Target).HpAttribute.Dead)
            {
                Die();
                return;
            }

            pursuitBehavior.Update(elapsedTime, steeringParameters);
            // Velocity is the pursuit direction scaled by MaxSpeed.
            Velocity.X = pursuitBehavior.Reaction.X*steeringParameters.MaxSpeed;
            Velocity.Y = pursuitBehavior.Reaction.Y*steeringParameters.MaxSpeed;
            age += elapsedTime;
        }

        private void Die()
        {
            // A null Layer means the projectile was already removed, so a second Die does nothing.
            if (Item.Layer == null) return;
            Item.Layer.Remove(Item);
            ItemPool.ReleaseItem(Item);
            trailAttribute.StopEffects();
        }

        public override void OnFetch()
        {
            base.OnFetch();
            // Reset for reuse: age 0 starts the trail again, and the old target is dropped until
            // one is set.
            age = 0;
            pursuitBehavior.TargetBody = null;
            ttlTimer.Restart();
        }
    }
}
