/*
 * Runs an enemy spawner body that builds fighters in batches, one of each prototype named in
 * ProductionQueue, and manages them until it is destroyed. Initialize reads its tuning from the
 * item's custom properties and queues the first batch on the ProductionLine. The line calls
 * FormationMemberComplete for each finished fighter and StartNewFormation when its queue empties,
 * which refills the queue and restarts the batch delay. Update moves or spins the body every
 * frame; on each think tick it scans for enemies and checks the player's distance to decide
 * whether to produce, pause or recall fighters. Removals from the fighter list are queued and
 * applied only on think ticks.
 */
namespace Astralia.Ai
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using Astralia.Attributes;
    using Astralia.Controllers;
    using Astralia.Gleed2D;
    using Astralia.Particles;
    using Astralia.Physics;
    using Astralia.Steering;

    using Microsoft.Xna.Framework;

    using Toolkit;

    /// <summary>
    /// Hit points are scaled by the faction's difficulty factor at start. Once they reach zero, the
    /// next Update destroys the factory and every fighter it still tracks.
    /// </summary>
    public sealed class Factory : CircleBody, IFactionAware, IHpAware, IMateriaAware, IArmorAware, IDropAware
    {
        /// <summary>
        /// Fighters built by this factory that have not been removed yet. Removals go through
        /// QueuePendingRemoval and take effect only at ApplyPendingRemovals, so loops that kill or
        /// recall fighters can index the list without it shrinking under them.
        /// </summary>
        private readonly BatchRemovalList<AiFighter> currentActiveUnits = new BatchRemovalList<AiFighter>(32);

        /// <summary>
        /// Scratch buffer that the neighbour query clears and refills on every think tick; only
        /// whether it ends up empty is used.
        /// </summary>
        private readonly List<RigidBody> tempListAllNeighbours = new List<RigidBody>(256);

        /// <summary>
        /// Members built so far for the batch in progress, used to introduce each new fighter to
        /// the others; StartNewFormation clears it.
        /// </summary>
        private List<IFormationMemberAware> currentFormation;

        private EnemyFilter enemyFilter;

        private ExplosionAttribute explosionAttribute;

        private FollowPathBehavior followPathBehavior;

        private float fovRange;

        private float fovRangeSquared;

        private IGameplay gameplay;

        private bool haveEnemies;

        private float materiaRecoveryRate;

        /// <summary>
        /// Cap on tracked fighters: MaxActiveBatches times the number of prototypes per batch.
        /// </summary>
        private int maxActiveUnits;

        /// <summary>
        /// Delay before a new batch starts. StartNewFormation restarts it, and Update advances it
        /// only while production is allowed and the player is within pause range.
        /// </summary>
        private Timer newBatchTimer;

        private List<Vector2> patrolPath;

        private ProductionLine productionLine;

        private List<Layer> productionLinePrototypes;

        private Vector2 rallyPoint;

        private float rotationSpeed;

        private Vector2 spawnPoint;

        private SteeringParameters steeringParameters;

        /// <summary>
        /// Limits the enemy scan and player-distance checks to one pass per ThinkingTimeSlice.
        /// </summary>
        private Timer thinkTimer;
        /// <summary>
        /// EnemyFilter does not treat bodies whose faction equals this item's controller as
        /// enemies.
        /// </summary>
        private Item worldFaction;

        private Vector2 tempToPlayer;

        /// <summary>
        /// Set on a think tick when the player is beyond the pause distance and no enemy is near;
        /// while set, the batch timer does not advance.
        /// </summary>
        private bool playerTooFar;

        private bool shouldProduceUnits;

        private bool rotationDamage;

        private float rotationDamageSpeed;

        private float rotationDamageDelay;

        private float rotationDamageDuration;

        private Timer rotationDamageDelayTimer;

        private Timer rotationDamageDurationTimer;

        public ArmorAttribute ArmorAttribute { get; private set; }

        public DropAttribute DropAttribute { get; private set; }

        public FactionAttribute FactionAttribute { get; private set; }

        public HpAttribute HpAttribute { get; private set; }

        public MateriaAttribute MateriaAttribute { get; set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            this.gameplay = this.Item.Layer.Level.Gameplay;

            this.HpAttribute = new HpAttribute(item);
            bool recolor = this.Item.GetCustomProperty("Recolor", false);
            this.FactionAttribute = new FactionAttribute(this.Item, recolor);
            // Applied after the faction attribute exists, because the factor comes from it.
            this.HpAttribute.Adjust(this.FactionAttribute.DifficultyFactor);
            this.DropAttribute = new DropAttribute(this.Item);
            this.MateriaAttribute = new MateriaAttribute(this.Item);
            this.ArmorAttribute = new ArmorAttribute(this.Item);
            this.explosionAttribute = new ExplosionAttribute(this);

            this.rotationDamage = item.CustomProperties.GetCustomProperty("RotationDamage", false);
            this.rotationDamageDelay = item.CustomProperties.GetCustomProperty("RotationDamageDelay", 0f);
            this.rotationDamageDuration = item.CustomProperties.GetCustomProperty("RotationDamageDuration", 0f);
            this.rotationDamageSpeed = item.CustomProperties.GetCustomProperty("RotationDamageSpeed", 0f);
            if (this.rotationDamage)
            {
                var pointItem = item.CustomProperties.GetCustomProperty<Item>("SparksPoint0");
                var worldPosition = pointItem.Position;
            }
            rotationDamageDelayTimer = new Timer(this.rotationDamageDelay);
            rotationDamageDurationTimer = new Timer(this.rotationDamageDuration);

            // Variables for spinning factories
            this.rotationSpeed = item.CustomProperties.GetCustomProperty("RotationSpeed", 0f);

            // Get factory spawn and rally points.
            this.spawnPoint = this.Item.CustomProperties.GetCustomProperty<CircleItem>("SpawnPoint").Position;
            this.rallyPoint = this.Item.CustomProperties.GetCustomProperty<CircleItem>("RallyPoint").Position;

            this.materiaRecoveryRate = this.Item.CustomProperties.GetCustomProperty<float>("MateriaRecoveryRate");

            float delay = this.Item.CustomProperties.GetCustomProperty<float>("NewBatchDelay");
            // A difficulty factor below 1 lengthens the delay by 10 per missing unit of factor,
            // and one above 1 shortens it, with a floor of 1. NewBatchDelay 5 at factor 0.5 gives
            // 5 + 0.5 * 10 = 10; NewBatchDelay 2 at factor 1.5 gives 2 - 5 = -3, which is raised
            // to 1.
            delay += (1f - this.FactionAttribute.DifficultyFactor) * 10f;
            if (delay < 1) delay = 1;
            this.newBatchTimer = new Timer(delay, false);

            this.thinkTimer = new Timer(this.Item.GetCustomProperty<float>("ThinkingTimeSlice"));

            this.fovRange = this.Item.CustomProperties.GetCustomProperty<float>("FovRange");
            // Kept squared so EnemyFilter can compare squared distances without a square root.
            this.fovRangeSquared = this.fovRange * this.fovRange;

            // load patrol path.
            PathItem pathItem = this.Item.CustomProperties.GetCustomProperty<PathItem>("Path");
            // The Path property is optional. Without it followPathBehavior stays null and Update
            // only spins the factory in place.
            if (pathItem != null)
            {
                pathItem.Visible = false;
                this.followPathBehavior = new FollowPathBehavior(this) { Path = new List<Vector2>(pathItem.WorldPoints) };
                this.followPathBehavior.Loop = this.Item.GetCustomProperty<bool>("LoopPath", true);
                this.steeringParameters = new SteeringParameters(this.Item);
            }

            // Unlike Path, PatrolPath is read without a null check, so the item must define it.
            // Its points are copied into one list that every produced fighter shares.
            PathItem patrolPathItem = this.Item.CustomProperties.GetCustomProperty<PathItem>("PatrolPath");
            patrolPathItem.Visible = false;
            this.patrolPath = new List<Vector2>(patrolPathItem.WorldPoints);

            string productionLinePrototypeNames = this.Item.GetCustomProperty<string>("ProductionQueue");
            // Any run of non-word characters separates names. "Scout, Scout Bomber" yields three
            // entries, so each batch holds two Scouts and one Bomber, queued in that order.
            var prototypeNames = Regex.Split(productionLinePrototypeNames, @"\W+");
            this.productionLinePrototypes = new List<Layer>(64);
            foreach (string name in prototypeNames)
            {
                Layer pl = item.Layer.Level.Prototypes.GetLayerByName(name);
                if (pl == null)
                {
                    // A name with no matching prototype layer aborts initialization.
                    throw new Exception("Unknown prototype [" + name + "]");
                }
                this.productionLinePrototypes.Add(pl);
            }

            int maxActiveBatches = this.Item.CustomProperties.GetCustomProperty<int>("MaxActiveBatches");
            // For example, 3 batches of 4 prototypes allow 12 tracked fighters.
            this.maxActiveUnits = maxActiveBatches * this.productionLinePrototypes.Count;

            this.currentFormation = new List<IFormationMemberAware>(16);

            this.productionLine = new ProductionLine(this.Item);
            // The line reports each finished unit here and calls StartNewFormation when its queue
            // runs out, which refills the queue for the next batch.
            this.productionLine.OnProductionComplete += this.FormationMemberComplete;
            this.productionLine.OnProductionLineEmpty += this.StartNewFormation;

            if (this.Item.CustomProperties.GetCustomProperty<bool>("SpawnEffect"))
            {
                ParticleEffect effect = this.gameplay.ParticleEffectManager.SpawnEffect(
                    ParticleEffectType.MediumSpawn, 
                    this, 
                    Vector2.Zero);

                if (effect != null)
                {
                    effect.GenerateForStaticObjects = true;
                }

                this.gameplay.AudioManager.PlayCue("mediumSpawn");
            }

            // Create enemy filter for radar.
            this.enemyFilter = new EnemyFilter(this);

            // worldFaction is looked up again whenever the item joins a layer, so it matches the
            // level that layer belongs to.
            this.Item.OnAddedToLayer += this.AddedToLayer;

            this.worldFaction = this.Item.Layer.Level.GetItemByName("WorldFaction");

            // Queues the first batch right away.
            this.StartNewFormation();
        }

        private void AddedToLayer(Layer layer)
        {
            this.worldFaction = this.Item.Layer.Level.GetItemByName("WorldFaction");
        }

        /// <summary>
        /// Receives each unit the production line finishes; the unit's controller must be an
        /// AiFighter or the cast throws. Spawn and rally points are stored in the factory's local
        /// space and converted to world positions here, so a moving or spinning factory spawns from
        /// where it is now.
        /// </summary>
        private void FormationMemberComplete(Item item)
        {
            var aiFighter = (AiFighter)item.Controller;

            currentActiveUnits.Add(aiFighter);

            this.Item.LocalToWorld(ref this.spawnPoint, out item.Position);

            // Places the fighter in the factory's layer directly after the player item.
            this.Item.Layer.InsertAfter(item, this.Item.Gameplay.Player);

            // Get the world rally point.
            this.Item.LocalToWorld(ref this.rallyPoint, out aiFighter.FormationMemberAttribute.RallyPoint);
            // Every member is told the full batch size, which is one unit per prototype.
            aiFighter.FormationMemberAttribute.FormationSize = this.productionLinePrototypes.Count;

            // Setup our path parameters.
            aiFighter.FormationMemberAttribute.PatrolPath = this.patrolPath;
            // The same patrol list instance goes to each fighter, with the factory as the
            // reference item for its points.
            aiFighter.FormationMemberAttribute.PatrolReferenceItem = this.Item;

            // Members already built learn about the newcomer. The newcomer joins currentFormation
            // before the second loop, so it learns about every member including itself. For the
            // third fighter, the first two each gain it, and it gains all three.
            foreach (IFormationMemberAware existingMember in this.currentFormation)
            {
                existingMember.FormationMemberAttribute.AddFormationMember(aiFighter);
            }

            this.currentFormation.Add(aiFighter);
            // A dead fighter is only queued here; it leaves currentActiveUnits at the next
            // ApplyPendingRemovals.
            aiFighter.OnFighterDead += deadFighter => this.currentActiveUnits.QueuePendingRemoval(deadFighter);

            foreach (IFormationMemberAware newFormationMember in this.currentFormation)
            {
                aiFighter.FormationMemberAttribute.AddFormationMember(newFormationMember);
            }
        }

        /// <summary>
        /// Starts a new batch: forgets the previous formation, turns the line off, restarts the
        /// batch delay and enqueues one unit per prototype in ProductionQueue order. Fighters from
        /// earlier batches stay in currentActiveUnits.
        /// </summary>
        private void StartNewFormation()
        {
            this.currentFormation.Clear();

            this.productionLine.Active = false;
            this.newBatchTimer.Restart();

            foreach (Layer pl in this.productionLinePrototypes)
            {
                this.productionLine.ProductionQueue.Enqueue(pl);
            }
        }

        public override void Touch(RigidBody otherBody)
        {
            if(!rotationDamage)
            {
                return;
            }
        }

        public override void Update(float elapsedTime)
        {
            // Death is checked before anything else. Die removes the item from its layer, and the
            // return keeps the rest of Update from running on a destroyed factory.
            if (this.HpAttribute.Amount <= 0)
            {
                this.Die();
                return;
            }

            // Update my location
            if (this.followPathBehavior != null)
            {
                this.followPathBehavior.Update(elapsedTime, this.steeringParameters);
                // The behaviour's reaction, scaled by MaxSpeed, becomes this body's velocity.
                this.Velocity.X = this.followPathBehavior.Reaction.X * this.steeringParameters.MaxSpeed;
                this.Velocity.Y = this.followPathBehavior.Reaction.Y * this.steeringParameters.MaxSpeed;
            }
            // With no path, or once at its end, the factory turns in place.
            if (this.followPathBehavior == null || this.followPathBehavior.Arrived)
            {
                this.Item.Rotation += this.rotationSpeed * elapsedTime;
            }

            // Update other stuff.
            this.thinkTimer.Update(elapsedTime);
            if (this.thinkTimer.IsReady)
            {
                this.thinkTimer.Restart();
                // Removals queued since the last tick, for instance by OnFighterDead, are applied
                // before the list is read.
                currentActiveUnits.ApplyPendingRemovals();

                this.tempListAllNeighbours.Clear();

                var wp = (IWorldPhysics)this.Item.Layer.Controller;
                // Collects only bodies that pass EnemyFilter: alive, of another faction and inside
                // fovRange.
                wp.GetNeighbours(this.Item.Position, this.fovRange, this.enemyFilter, this.tempListAllNeighbours);
                if (this.tempListAllNeighbours.Count > 0)
                {
                    this.haveEnemies = true;
                }
                else
                {
                    this.haveEnemies = false;
                }

                // Production is off by default on each tick, and the branches below turn it back
                // on.
                this.shouldProduceUnits = false;
                this.productionLine.Active = false;

                // Both radii are squared to match LengthSquared: recall at 2500 and pause at 3500
                // from the player.
                float recallDistance = 2500f * 2500f;
                float pauseDistance = 3500f * 3500f;

                var factoryLocation = this.Item.Position;
                var playerLocation = this.Item.Gameplay.Player.Position;
                this.tempToPlayer.X = factoryLocation.X - playerLocation.X;
                this.tempToPlayer.Y = factoryLocation.Y - playerLocation.Y;

                float distance = this.tempToPlayer.LengthSquared();

                // Player beyond 3500 with no enemy near: production and the batch timer pause, and
                // each patrolling formation whose leader is more than 2500 from the player is
                // recalled.
                if (distance > pauseDistance && !haveEnemies)
                {
                    this.shouldProduceUnits = false;
                    this.productionLine.Active = false;
                    this.playerTooFar = true;

                    for (int i = 0; i < currentActiveUnits.Count; i++)
                    {
                        var fighter = this.currentActiveUnits[i];
                        RecallFighter(fighter, recallDistance);
                    }
                }
                else
                {
                    this.playerTooFar = false;
                    this.productionLine.Active = true;
                    // Player between 2500 and 3500 with no enemy near: the line stops. If more
                    // than one batch is alive, the first Count minus batch-size fighters are
                    // checked for recall; with 10 fighters and 4 prototypes that is indices 0 to
                    // 5. Count stays fixed during the loop because removals are only queued.
                    if (distance > recallDistance && !haveEnemies)
                    {
                        this.productionLine.Active = false;
                        if (currentActiveUnits.Count > this.productionLinePrototypes.Count)
                        {
                            this.shouldProduceUnits = false;
                            for (int i = 0; i < currentActiveUnits.Count - this.productionLinePrototypes.Count; i++)
                            {
                                var fighter = this.currentActiveUnits[i];
                                RecallFighter(fighter, recallDistance);
                            }
                        }
                    }
                    else
                    {
                        // Player within 2500, or enemies in view at any distance: production is
                        // allowed.
                        this.shouldProduceUnits = true;
                    }
                }
                // Recalled fighters leave the list before the cap check below.
                currentActiveUnits.ApplyPendingRemovals();
            }

            // do we have to many units?
            if (this.currentActiveUnits.Count >= this.maxActiveUnits)
            {
                // The cap is checked every frame, not only on think ticks, so reaching it stops
                // the line at once.
                this.shouldProduceUnits = false;
                this.productionLine.Active = false;
            }

            // Update del production timer.
            if (this.shouldProduceUnits && !this.playerTooFar)
            {
                // The batch delay advances only while producing and while the player is within
                // pause range.
                this.newBatchTimer.Update(elapsedTime);
            }

            if (this.shouldProduceUnits && this.newBatchTimer.IsReady)
            {
                this.productionLine.Active = true;
            }

            // Updated every frame with whatever Active state the steps above left.
            this.productionLine.Update(elapsedTime);
        }

        /// <summary>
        /// Recalls only a formation whose leader is in the state named "patrol" and is farther than
        /// the squared recall distance from the player, measured from the fighter rather than the
        /// factory. Every member is killed with Die(true) and queued for removal. Each fighter's
        /// member list includes itself, so the leader is killed too.
        /// </summary>
        private void RecallFighter(AiFighter fighter, float recallDistance)
        {
            bool patroling = fighter.IsLeader && fighter.AiMachine.CurrentState.Name.Equals("patrol");
            if (patroling)
            {
                Vector2 fighterLocation = fighter.Item.Position;
                var playerLocation = this.Item.Gameplay.Player.Position;
                this.tempToPlayer.X = fighterLocation.X - playerLocation.X;
                this.tempToPlayer.Y = fighterLocation.Y - playerLocation.Y;

                float distance = this.tempToPlayer.LengthSquared();
                if (distance > recallDistance)
                {
                    var formationMembers = fighter.FormationMembers();
                    foreach (AiFighter m in formationMembers)
                    {
                        m.Die(true);
                        currentActiveUnits.QueuePendingRemoval(m);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the explosion, spawns drops, kills every tracked fighter and removes the factory
        /// item from its layer.
        /// </summary>
        private void Die()
        {
            this.explosionAttribute.StartEffect();
            this.DropAttribute.CreateDropItems();

            for (int i = 0; i < currentActiveUnits.Count; i++)
            {
                var fighter = this.currentActiveUnits[i];
                fighter.Die();
                currentActiveUnits.QueuePendingRemoval(fighter);
            }

            this.Item.Layer.Remove(this.Item);
        }

        /// <summary>
        /// Predicate that the neighbour query uses to pick enemies for the radar scan.
        /// </summary>
        private class EnemyFilter : Predicate1<RigidBody>
        {
            private readonly Factory factory;
            private Vector2 tempVector;

            public EnemyFilter(Factory factory)
            {
                this.factory = factory;
            }

            /// <summary>
            /// Accepts a body only if it exposes both faction and HP, is alive, and has a non-null
            /// faction that is neither the factory's own nor the world faction. It must also lie
            /// strictly inside fovRange: with fovRange 1000, a body at 999 passes and one at 1000
            /// fails.
            /// </summary>
            public override bool Invoke(RigidBody n)
            {
                var factionAware = n as IFactionAware;
                var hpAware = n as IHpAware;

                if (factionAware == null || hpAware == null) return false;
                if (hpAware.HpAttribute.Amount <= 0) return false;
                var faction = factionAware.FactionAttribute.Faction; // could be a gate

                // don't pick my own units
                // don't pick my faction
                // don't pick dead ai fighters
                if (faction != null && 
                    faction != this.factory.FactionAttribute.Faction && 
                    faction != this.factory.worldFaction.Controller)
                {
                    this.tempVector.X = n.Item.Position.X - this.factory.Item.Position.X;
                    this.tempVector.Y = n.Item.Position.Y - this.factory.Item.Position.Y;
                    float dist = this.tempVector.LengthSquared();
                    if (dist < this.factory.fovRangeSquared)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
