/*
 * Timed bomb body: once StartTimer runs, each Update spins it and shifts its tint toward red until
 * the TTL timer completes, and then it detonates. Detonation gathers nearby bodies through the
 * nested filter, applies damage that falls off linearly with distance and is reduced by armour
 * against ArmorHitType, starts the explosion effect, and hands the item back to the pool. Faction,
 * materia cost and explosion come from attribute objects built in Initialize.
 */
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Toolkit;

namespace Astralia.Weapons
{
    public sealed class Superbomb : CircleBody, IFactionAware, IMateriaCostAware
    {
        /// <summary>
        /// Reused for every detonation and cleared before each neighbour query, so exploding
        /// allocates no new list.
        /// </summary>
        private readonly System.Collections.Generic.List<RigidBody> tempListAllNeighbours =
            new System.Collections.Generic.List<RigidBody>(256);

        private string armorHitType;
        private float damage;
        private float damageRange;
        /// <summary>
        /// The squared range lets the filter compare squared distances without a square root.
        /// </summary>
        private float damageRangeSquared;
        private ExplosionAttribute explosionAttribute;
        private NeighboursFilter neighboursFilter;
        private float ttl;
        private Timer ttlTimer;
        private Item worldFaction;

        private Color originalTintColor;
        private Vector2 toEnemy;

        private float rotationSpeed;
        public FactionAttribute FactionAttribute { get; private set; }
        public MateriaCostAttribute MateriaCostAttribute { get; private set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            FactionAttribute = new FactionAttribute(Item);
            MateriaCostAttribute = new MateriaCostAttribute(Item);

            damage = Item.CustomProperties.GetCustomProperty<float>("Damage");
            damageRange = Item.CustomProperties.GetCustomProperty<float>("DamageRange");
            damageRangeSquared = damageRange*damageRange;
            armorHitType = Item.CustomProperties.GetCustomProperty<string>("ArmorHitType");

            // Spin speed per second, 0.2 when the property is absent.
            rotationSpeed = Item.GetCustomProperty<float>("RotationSpeed", 0.2f);

            ttl = Item.CustomProperties.GetCustomProperty<float>("TTL");
            ttlTimer = new Timer(ttl, false);
            explosionAttribute = new ExplosionAttribute(this);

            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");
            neighboursFilter = new NeighboursFilter(this);

            originalTintColor = ((TextureItem) Item).TintColor;

            Item.OnAddedToLayer += AddedToLayer;
        }

        /// <summary>
        /// WorldFaction is looked up again whenever the item joins a layer, so a pooled bomb reused
        /// in another level compares against that level's item.
        /// </summary>
        private void AddedToLayer(Layer layer)
        {
            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");
        }

        public void StartTimer()
        {
            ttlTimer.Restart();
        }

        public override void Update(float elapsedTime)
        {
            // Until StartTimer restarts the timer, the bomb neither spins, counts down nor changes
            // tint.
            if (!ttlTimer.Running)
            {
                return;
            }

            Item.Rotation += rotationSpeed*elapsedTime;

            // After this update, green and blue fall with progress while red keeps its original
            // value, e.g. half way gives 127, so the bomb reddens; OnFetch restores the tint saved
            // in Initialize.
            ttlTimer.Update(elapsedTime);
            if (ttlTimer.IsReady)
            {
                Die();
            }

            ((TextureItem) Item).TintColor.G = (byte) ((1f - ttlTimer.PercentComplete)*255);
            ((TextureItem) Item).TintColor.B = (byte) ((1f - ttlTimer.PercentComplete)*255);
        }

        private void Die()
        {
            // Returns at once when the item has no layer, before stopping the timer or dealing any
            // damage.
            if (Item.Layer == null)
            {
                return;
            }

            ttlTimer.Stop();

            // The filter has already kept only live enemies inside the range; bodies without
            // armour are skipped below and take no damage.
            tempListAllNeighbours.Clear();
            ((IWorldPhysics) Item.Gameplay.World.Controller).GetNeighbours(Item.Position, damageRange, neighboursFilter, tempListAllNeighbours);
            for (int i = 0; i < tempListAllNeighbours.Count; i++)
            {
                RigidBody neighbour = tempListAllNeighbours[i];
                var armorAware = neighbour as IArmorAware;
                if (armorAware == null)
                {
                    continue;
                }

                toEnemy.X = neighbour.Item.Position.X - Item.Position.X;
                toEnemy.Y = neighbour.Item.Position.Y - Item.Position.Y;
                float dist = toEnemy.Length();
                if (dist < damageRange)
                {
                    // Linear falloff: with damage 100 and range 200, a target 50 away takes 75,
                    // and one at the edge takes about 0; armour against the hit type takes its share.
                    float damageTaken = damage - (damage/damageRange)*dist;
                    float armor;
                    // An armour table without this hit type leaves armor at 0, so the full falloff
                    // damage applies; armour of 0.25 would cut it to 75%.
                    armorAware.ArmorAttribute.Armor.TryGetValue(armorHitType, out armor);
                    ((IHpAware) neighbour).HpAttribute.Amount -= damageTaken * (1 - armor);
                }
            }

            explosionAttribute.StartEffect();

            Item.Layer.Remove(Item);
            ItemPool.ReleaseItem(Item);
        }

        public override void OnFetch()
        {
            base.OnFetch();
            ((TextureItem) Item).TintColor = originalTintColor;
        }

        private class NeighboursFilter : Predicate1<RigidBody>
        {
            private readonly Superbomb superbomb;
            private Vector2 toEnemy;

            public NeighboursFilter(Superbomb superbomb)
            {
                this.superbomb = superbomb;
            }

            /// <summary>
            /// Accepts a body only if it has both faction and HP, is alive, belongs to a faction
            /// that is neither null, the level's world faction nor the bomb's own, and lies
            /// strictly inside the damage range.
            /// </summary>
            public override bool Invoke(RigidBody n)
            {
                var factionAware = n as IFactionAware;
                var hpAware = n as IHpAware;
                if (factionAware == null || hpAware == null)
                {
                    return false;
                }
                if (hpAware.HpAttribute.Dead)
                {
                    return false;
                }

                Ai.Faction faction = factionAware.FactionAttribute.Faction;
                if (faction != null && faction != superbomb.worldFaction.Controller &&
                    faction != superbomb.FactionAttribute.Faction)
                {
                    toEnemy.X = n.Item.Position.X - superbomb.Item.Position.X;
                    toEnemy.Y = n.Item.Position.Y - superbomb.Item.Position.Y;
                    float distSq = toEnemy.LengthSquared();
                    if (distSq < superbomb.damageRangeSquared)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
