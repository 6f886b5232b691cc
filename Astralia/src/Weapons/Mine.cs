using System;
using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Astralia.Steering;
using Toolkit;


#if WINDOWS_PHONE
using Microsoft.Xna.Framework.Phone;
#endif
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Astralia.Weapons
{
    public sealed class Mine : CircleBody, IFactionAware, IMateriaCostAware, IDamageMultiplierAware
    {        
        float age;
        string armorHitType;
        float damage;
        float fovRange;
        float fovRangeSquared;
        float damageRange;
        float damageRangeSquared;
        float rotationSpeed;

        readonly List<RigidBody> tempListAllNeighbours = new List<RigidBody>(256);

        ExplosionAttribute explosionAttribute;
        NeighboursFilter neighboursFilter;
        PursuitBehavior pursuitBehavior;
        SteeringParameters steeringParameters;
        Toolkit.Timer thinkTimer;
        TrailAttribute trailAttribute;

        float ttl;
        Toolkit.Timer ttlTimer;
        Item worldFaction;
        Vector2 toEnemy;

        public float DamageMultiplier { get; set; }
        public FactionAttribute FactionAttribute { get; set; }
        public MateriaCostAttribute MateriaCostAttribute { get; private set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            FactionAttribute = new FactionAttribute(Item);
            MateriaCostAttribute = new MateriaCostAttribute(Item);            
            pursuitBehavior = new PursuitBehavior(this);
            damage = Item.CustomProperties.GetCustomProperty<float>("Damage");
            damageRange = Item.CustomProperties.GetCustomProperty<float>("DamageRange");
            damageRangeSquared = damageRange * damageRange;
            rotationSpeed = Item.GetCustomProperty("RotationSpeed", 0.2f);
            fovRange = Item.CustomProperties.GetCustomProperty<float>("FovRange");
            fovRangeSquared = fovRange * fovRange;
            armorHitType = Item.CustomProperties.GetCustomProperty<string>("ArmorHitType");
            
            ttl = Item.CustomProperties.GetCustomProperty<float>("TTL");
            ttlTimer = new Toolkit.Timer(ttl, false);
        
            float thinkingTimeSlice = Item.GetCustomProperty<float>("ThinkingTimeSlice");
            thinkTimer = new Toolkit.Timer(thinkingTimeSlice, false);
            steeringParameters = new SteeringParameters(Item);
            trailAttribute = new TrailAttribute(this);
            explosionAttribute = new ExplosionAttribute(this);
            neighboursFilter = new NeighboursFilter(this);
            Item.OnAddedToLayer += AddedToLayer;
        }

        public override void Touch(RigidBody otherBody)
        {
            if (age < 0.05)
            {
                return;
            }

            if (Item.Layer == null)
            {
                return;
            }

            if (otherBody.Velocity.LengthSquared() == 0)
            {
                return;
            }

            IFactionAware otherFactionAttributeAware = otherBody as IFactionAware;

            if (otherFactionAttributeAware != null &&
                otherFactionAttributeAware.FactionAttribute.Faction != FactionAttribute.Faction)
            {
                Die();
            }
        }

        public override void Update(float elapsedTime)
        {
            if (age == 0 )
            {
                trailAttribute.StartEffects();
            }

            Item.Rotation += rotationSpeed * elapsedTime;

            ttlTimer.Update(elapsedTime);
            thinkTimer.Update(elapsedTime);

            if( ttlTimer.IsReady )
            {
                Die();
                return;
            }

            if (pursuitBehavior.TargetBody != null &&
                pursuitBehavior.TargetBody.Dead())
            {
                Die();
                return;
            }

            if (pursuitBehavior.TargetBody != null &&
                pursuitBehavior.TargetBody.Dead())
            {
                pursuitBehavior.TargetBody = null;
            }

            if (pursuitBehavior.TargetBody == null &&
                thinkTimer.IsReady)
            {
                pursuitBehavior.TargetBody = null;
                tempListAllNeighbours.Clear();
                ((IWorldPhysics)Item.Gameplay.World.Controller).GetNeighbours(Item.Position, fovRange, neighboursFilter, tempListAllNeighbours);
                pursuitBehavior.TargetBody = tempListAllNeighbours.Count == 0 ? null : tempListAllNeighbours[RandomMath.Random.Next(tempListAllNeighbours.Count)];
                thinkTimer.Restart();
            }

            pursuitBehavior.Update(elapsedTime, steeringParameters);
            Velocity.X = pursuitBehavior.Reaction.X * steeringParameters.MaxSpeed;
            Velocity.Y = pursuitBehavior.Reaction.Y * steeringParameters.MaxSpeed;
            age += elapsedTime;
        }

        void Die()
        {
            if (Item.Layer == null)
            {
                return;
            }

            tempListAllNeighbours.Clear();
            
            ((IWorldPhysics)Item.Gameplay.World.Controller).GetNeighbours(
                Item.Position,
                damageRange,
                neighboursFilter,
                tempListAllNeighbours);

            for (int i = 0; i < tempListAllNeighbours.Count; i++)
            {
                RigidBody neighbour = tempListAllNeighbours[i];

                IArmorAware other = neighbour as IArmorAware;

                if (other != null)
                {
                    toEnemy.X = neighbour.Item.Position.X - Item.Position.X;
                    toEnemy.Y = neighbour.Item.Position.Y - Item.Position.Y;
                    float distSquared = toEnemy.LengthSquared();
                    
                    if (distSquared < damageRangeSquared)
                    {
                        // The weapon's multiplier and the target's armour against the hit type
                        // apply as to a projectile.
                        float damageTaken = damage - ((damage / damageRange) * (float)Math.Sqrt(distSquared));
                        float armor;
                        other.ArmorAttribute.Armor.TryGetValue(armorHitType, out armor);
                        ((IHpAware)neighbour).HpAttribute.Amount -= damageTaken * DamageMultiplier * (1 - armor);
                    }
                }
            }

            explosionAttribute.StartEffect();
            trailAttribute.StopEffects();
            Item.Layer.Remove(Item);
            ItemPool.ReleaseItem(Item);             
        }

        public override void OnFetch()
        {
            base.OnFetch();
            age = 0;
            pursuitBehavior.TargetBody = null;
            ttlTimer.Restart();
            thinkTimer.Restart();
        }

        void AddedToLayer(Layer layer)
        {
            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");
            trailAttribute.StartEffects();
        }

        sealed class NeighboursFilter : Predicate1<RigidBody>
        {
            readonly Mine mine;
            Vector2 toEnemy;

            public NeighboursFilter(Mine mine)
            {
                this.mine = mine;
            }

            public override bool Invoke(RigidBody n)
            {
                IFactionAware factionAware = n as IFactionAware;
                IHpAware hpAware = n as IHpAware;

                if (factionAware == null ||
                    hpAware == null)
                {
                    return false;
                }

                if (hpAware.HpAttribute.Dead)
                {
                    return false;
                }

                if (n.Velocity.LengthSquared() == 0)
                {
                    return false;
                }

                Faction neighbourFaction = n.Faction();

                if( neighbourFaction != null &&
                    neighbourFaction != mine.worldFaction.Controller &&
                    neighbourFaction != mine.FactionAttribute.Faction )
                {
                    toEnemy.X = n.Item.Position.X - mine.Item.Position.X;
                    toEnemy.Y = n.Item.Position.Y - mine.Item.Position.Y;
                    float distSquared = toEnemy.LengthSquared();
                    if( distSquared < mine.fovRangeSquared )
                    {
                        return true;
                    }
                }

                return false;
            }
        }   
    }
}
