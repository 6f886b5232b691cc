/*
 * Drives an enemy fighter with a state machine whose states each hold a per-frame steering action.
 * Each Update first applies transitions, then runs the current state's action, which writes a
 * steering reaction; leaders also add separation from nearby leaders, and the reaction is scaled
 * by max speed to give the velocity. Formation members share state: a leader hands each other
 * member an offset slot through ChangeLeader, and both the chosen target and the rallied flag are
 * written into every member. Two timers pace firing checks and target searches. Die returns the
 * item to ItemPool, and OnFetch resets every field needed for reuse.
 */
using System;
using System.Collections.Generic;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Debugging;
using Astralia.Formations;
using Astralia.Fsm;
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
    /// Combines a circle physics body with faction, hit point, armor, formation, materia and drop
    /// attributes, all built from the item's custom properties in Initialize.
    /// </summary>
    public sealed class AiFighter : CircleBody, IFactionAware, IHpAware, IArmorAware, IFormationMemberAware, IMateriaCostAware,
                                    IMateriaAware, IDropAware
    {
        public delegate void AiFighterDied(AiFighter aiFighter);

        /// <summary>
        /// Each state's Tag is its per-frame action; Update calls it after the machine has applied
        /// transitions, and the lead state has none.
        /// </summary>
        public StateMachine<Action<float>> AiMachine;
        /// <summary>
        /// Reused for every attack: the fighter's own position followed by the chosen pattern's
        /// points placed around the target.
        /// </summary>
        private readonly List<Vector2> attackPath = new List<Vector2>(32);
        private FollowPathBehavior attackPathBehavior;
        private List<List<Vector2>> attackPatternPathList;
        private Item attackPatternReference;
        private Vector2 currentReaction;
        private ExplosionAttribute explosionAttribute;
        private FlockFilter flockFilter;
        private SteeringParameters followSteeringParameters;
        private FormationPositionInfo formationPositionInfo;
        private float fovAngle;
        private float fovRange;
        /// <summary>
        /// Compared against squared distances so no square root is needed.
        /// </summary>
        private float fovRangeSquared;
        private State<Action<float>> idle;
        public bool IsLeader;
        private SteeringParameters leadSteeringParameters;
        private AiFighter leader;
        private NeighboursFilter neighboursFilter;
        private float newLeaderTimeout;
        private PursuitBehavior offsetPursuitBehavior;
        private FollowPathBehavior patrolPathBehavior;
        /// <summary>
        /// Set on every member by the leader's ExitRally; once it is set, lead goes straight to
        /// patrol instead of rallying again.
        /// </summary>
        private bool rallied;
        private SeekBehavior seekBehavior;
        private SeparationBehavior separationBehavior;
        private SteeringParameters steeringParameters;
        private RigidBody target;
        private readonly List<RigidBody> tempListAllNeighbours = new List<RigidBody>(256);
        private Vector2 tempVector;
        private Vector2 tempVector1;
        /// <summary>
        /// Paces FireIfTargetVisible; lookTimer paces LookForTarget and the leaders' separation
        /// flock refresh.
        /// </summary>
        private Timer thinkTimer;
        private Timer lookTimer;
        private TrailAttribute trailAttribute;
        private WeaponSystem weaponSystem;
        /// <summary>
        /// Its Controller is treated as a neutral faction that NeighboursFilter never picks as an
        /// enemy.
        /// </summary>
        private Item worldFaction;
        private float firingRange;
        private float firingRangeSquared;
        public ArmorAttribute ArmorAttribute { get; private set; }

        public DropAttribute DropAttribute { get; private set; }

        public FactionAttribute FactionAttribute { get; private set; }

        public FormationMemberAttribute FormationMemberAttribute { get; set; }

        public HpAttribute HpAttribute { get; private set; }

        public MateriaAttribute MateriaAttribute { get; private set; }

        public MateriaCostAttribute MateriaCostAttribute { get; private set; }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            var recolor = Item.GetCustomProperty<bool>("Recolor", false);

            FactionAttribute = new FactionAttribute(Item, recolor);
            HpAttribute = new HpAttribute(Item);
            DropAttribute = new DropAttribute(item);
            ArmorAttribute = new ArmorAttribute(Item);
            FormationMemberAttribute = new FormationMemberAttribute(Item);
            MateriaAttribute = new MateriaAttribute(Item);
            MateriaCostAttribute = new MateriaCostAttribute(Item);

            followSteeringParameters = new SteeringParameters(Item);
            leadSteeringParameters = new SteeringParameters(Item);

            attackPathBehavior = new FollowPathBehavior(this) { Loop = false, Arrived = true, Path = new List<Vector2>(64) };
            seekBehavior = new SeekBehavior(this);
            separationBehavior = new SeparationBehavior(this) { Flock = new List<RigidBody>(128)};
            patrolPathBehavior = new FollowPathBehavior(this);
            offsetPursuitBehavior = new PursuitBehavior(this, true);

            // The search timer runs three times slower than the firing check: a slice of 0.2
            // checks firing every 0.2 and searches for targets every 0.6.
            var t = Item.GetCustomProperty<float>("ThinkingTimeSlice");
            thinkTimer = new Timer(t);
            lookTimer = new Timer(t * 3);

            fovRange = Item.CustomProperties.GetCustomProperty<float>("FovRange");
            fovRangeSquared = fovRange*fovRange;
            // Falls back to the field of view range when no firing range is set.
            firingRange = Item.CustomProperties.GetCustomProperty<float>("FiringRange", fovRange);
            firingRangeSquared = firingRange * firingRange;
            fovAngle = Item.CustomProperties.GetCustomProperty<float>("FovAngle");

            // Only the lead parameters are read from named properties; followSteeringParameters
            // keeps what the SteeringParameters constructor gives it.
            leadSteeringParameters.MaxSpeed = Item.CustomProperties.GetCustomProperty<float>("LeaderMaxSpeed");
            leadSteeringParameters.MaxTurnRate = Item.CustomProperties.GetCustomProperty<float>("LeaderMaxTurnRate");
            leadSteeringParameters.ArriveTolerance = Item.CustomProperties.GetCustomProperty<float>("LeaderArriveTolerance");
            leadSteeringParameters.StoppingDistance = Item.CustomProperties.GetCustomProperty<float>("LeaderStoppingDistance");

            newLeaderTimeout = Item.CustomProperties.GetCustomProperty<float>("NewLeaderTimeout");

            attackPatternReference = Item.CustomProperties.GetCustomProperty<Item>("AttackPatternReference");
            // Pattern points are stored relative to the reference item so they can later be placed
            // around any target. Slots 0 to 9 are read and gaps are skipped. If no slot exists the
            // list stays empty, and EnterAttack's path then only holds the fighter's position.
            attackPatternPathList = new List<List<Vector2>>(64);
            //read attack pattern paths
            for (var i = 0; i < 10; i++)
                if (Item.CustomProperties.ContainsKey("AttackPatternPath" + i))
                {
                    var patternPath = new List<Vector2>(64);
                    var patternPathItem = Item.CustomProperties.GetCustomProperty<PathItem>("AttackPatternPath" + i);
                    for (var j = 0; j < patternPathItem.LocalPoints.Length; j++)
                    {
                        var worldPathPoint = patternPathItem.WorldPoints[j];
                        patternPath.Add(attackPatternReference.WorldToLocal(ref worldPathPoint));
                    }
                    attackPatternPathList.Add(patternPath);
                }

            // A leader reassigns formation slots whenever membership changes.
            FormationMemberAttribute.OnFormationMemberAdded += FormationMemberAdded;
            FormationMemberAttribute.OnFormationMemberRemoved += FormationMemberRemoved;

            //setup the state machine
            //setup states
            idle = new State<Action<float>>("idle");
            var follow = new State<Action<float>>("follow", Follow, EnterFollow); //follow leader
            var lead = new State<Action<float>>("lead", null, EnterLead); //lead formation or wander
            var rally = new State<Action<float>>("rally", Rally, EnterRally, ExitRally); //move toward rally point
            var patrol = new State<Action<float>>("patrol", Patrol, EnterPatrol); //follow the patrol path
            var attack = new State<Action<float>>("attack", Attack, EnterAttack); //move towards target and attack

            //setup transitions
            idle.AddTransition(lead, () => leader == null);
            idle.AddTransition(follow, () => leader != null);
            // The leader is cleared when it dies or leaves its layer; this fighter then passes
            // through idle into lead and takes over the formation.
            follow.AddTransition(idle, () => leader == null);

            // Rallying only happens once, and only while the member count does not exceed the
            // formation size.
            lead.AddTransition(rally, () => !rallied && FormationMemberAttribute.Members.Count <= FormationMemberAttribute.FormationSize);
            lead.AddTransition(patrol, () => rallied);
            // Rally ends once the seek toward the rally point has arrived there.
            rally.AddTransition(patrol, () => seekBehavior.Arrived);
            // Patrol and attack switch on the shared target, which LookForTarget and Attack set
            // for the whole formation.
            patrol.AddTransition(attack, () => target != null && !target.Dead());
            attack.AddTransition(patrol, () => target == null || target.Dead());

            //start machine with idle state
            AiMachine = new StateMachine<Action<float>>(idle);

            trailAttribute = new TrailAttribute(this);
            explosionAttribute = new ExplosionAttribute(this);

            weaponSystem = new WeaponSystem(this, true);
            weaponSystem.DamageMultiplier = Item.CustomProperties.GetCustomProperty<float>("DamageMultiplier", 1);

            // The world faction is read again here on each layer add, and the trail and weapons
            // are started.
            Item.OnAddedToLayer += AddedToLayer;
            // Needs the item to already be on a layer inside a level.
            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");

            neighboursFilter = new NeighboursFilter(this);
            flockFilter = new FlockFilter();
        }

        #region Follow Leader

        private void EnterFollow()
        {
            steeringParameters = followSteeringParameters;
        }

        #endregion;

        #region Lead

        /// <summary>
        /// Makes this fighter the leader and resets the formation to the current member count
        /// before giving each other member its next slot.
        /// </summary>
        private void EnterLead()
        {
            IsLeader = true;
            leader = null;
            steeringParameters = leadSteeringParameters;
            // The leader's weapons point along its heading, while followers use their slot's
            // rotation.
            weaponSystem.WeaponSystemsOrientation = 0;

            FormationMemberAttribute.Formation.Reset(FormationMemberAttribute.Members.Count);

            //set the members to follow the lead ai

            for (var i = 0; i < FormationMemberAttribute.Members.Count; i++)
            {
                var member = (AiFighter) FormationMemberAttribute.Members[i];
                if (member != this)
                    member.ChangeLeader(this, FormationMemberAttribute.Formation.NextPosition());
            }

        }

        /// <summary>
        /// The follower pursues its leader at the slot's offset, and its weapon heading is set from
        /// the slot's rotation.
        /// </summary>
        private void ChangeLeader(AiFighter newLeader, FormationPositionInfo p)
        {
            formationPositionInfo = p;
            leader = newLeader;

            //accommodate Path and Wander
            offsetPursuitBehavior.TargetBody = leader;
            offsetPursuitBehavior.TargetOffset = formationPositionInfo.Position;
            weaponSystem.WeaponSystemsOrientation = formationPositionInfo.Rotation;
        }

        /// <summary>
        /// The pursuit reaction is computed before the leader check; a leader whose item has left
        /// its layer is cleared, and the follow-to-idle transition reacts on the next update.
        /// </summary>
        private void Follow(float elapsedTime)
        {
            offsetPursuitBehavior.Update(elapsedTime, steeringParameters);
            currentReaction = offsetPursuitBehavior.Reaction;

            if (leader != null)
            {
                if (leader.Item.Layer == null)
                {
                    leader = null;
                    return;
                }

                //last ditch effort to keep asteroids from colliding
                var diff = Vector2.Zero;
                var p1 = Item.Position;
                var p2 = leader.Item.Position;

                diff.X = p1.X - p2.X;
                diff.Y = p1.Y - p2.Y;

                var dist = diff.LengthSquared();
                // 90000 is 300 squared, so within 300 units the follower stops turning on its own
                // and copies the leader's rotation.
                if (dist < 90000.0f)
                {
                    offsetPursuitBehavior.Rotate = false;
                    Item.Rotation = leader.Item.Rotation;
                }
                else
                    offsetPursuitBehavior.Rotate = true;
            }
        }

        /// <summary>
        /// Fires only while the target is inside the firing range and within half the field of view
        /// angle around the weapon heading. For example, a field of view of 1.0 radian fires when
        /// the heading is off by less than 0.5.
        /// </summary>
        private void FireIfTargetVisible()
        {
            if (target == null)
            {
                weaponSystem.StopFiring();
                return;
            }

            var shipWeaponsOrientation = weaponSystem.WeaponSystemsOrientation;

            tempVector1.X = target.Item.Position.X - Item.Position.X;
            tempVector1.Y = target.Item.Position.Y - Item.Position.Y;

            var targetRelativeAngle = (float) FastTrig.Atan2(tempVector1.Y, tempVector1.X);
            // The difference is wrapped into the range from -π to π: a target angle of 3.0 with a
            // heading of -3.0 gives 6.0, which wraps to about -0.28.
            var dAngle = targetRelativeAngle - (Item.Rotation + shipWeaponsOrientation);
            while (dAngle < -MathHelper.Pi) dAngle += MathHelper.TwoPi;
            while (dAngle > MathHelper.Pi) dAngle -= MathHelper.TwoPi;

            var distanceSq = tempVector1.LengthSquared();

            var shouldFire = distanceSq < firingRangeSquared && Math.Abs(dAngle) < fovAngle / 2.0f;
            if (shouldFire)
            {
                weaponSystem.StartFiring(null);
                return;
            }

            weaponSystem.StopFiring();
        }

        #endregion;

        #region Rally

        private void EnterRally()
        {
            // The rally-to-patrol transition waits for this seek to report that it has arrived.
            seekBehavior.Target = FormationMemberAttribute.RallyPoint;
        }

        private void Rally(float elapsedTime)
        {
            seekBehavior.Update(elapsedTime, steeringParameters);
            currentReaction = seekBehavior.Reaction;
        }

        /// <summary>
        /// Marks every member, including this leader, as rallied.
        /// </summary>
        private void ExitRally()
        {
            for (var i = 0; i < FormationMemberAttribute.Members.Count; i++)
            {
                var member = FormationMemberAttribute.Members[i];
                ((AiFighter) member).rallied = true;
            }
        }

        #endregion;

        #region Patrol

        /// <summary>
        /// Every member patrols the shared path of its formation, placed relative to that
        /// formation's reference item.
        /// </summary>
        private void EnterPatrol()
        {
            patrolPathBehavior.Path = FormationMemberAttribute.PatrolPath;
            patrolPathBehavior.PathReferenceItem = FormationMemberAttribute.PatrolReferenceItem;
        }

        private void Patrol(float elapsedTime)
        {
            patrolPathBehavior.Update(elapsedTime, steeringParameters);
            currentReaction = patrolPathBehavior.Reaction;
        }

        #endregion;

        #region Attack

        /// <summary>
        /// Picks a random enemy within the field of view range and passes it to the whole
        /// formation. When nothing is found the target becomes null, so each search can switch or
        /// drop the current target in any state.
        /// </summary>
        private void LookForTarget()
        {
            tempListAllNeighbours.Clear();
            // The layer's controller must implement IWorldPhysics.
            var physics = (IWorldPhysics) Item.Layer.Controller;
            physics.GetNeighbours(Item.Position, fovRange, neighboursFilter, tempListAllNeighbours);

            var currentEnemy = tempListAllNeighbours.Count == 0
                                  ? null
                                  : tempListAllNeighbours[RandomMath.Random.Next(tempListAllNeighbours.Count)];
            SetCurrentEnemy(currentEnemy);
        }

        /// <summary>
        /// Gives the same target to this fighter and to every member of its formation.
        /// </summary>
        private void SetCurrentEnemy(RigidBody currentEnemy)
        {
            target = currentEnemy;
            //set all the members to the same target
            for (var i = 0; i < FormationMemberAttribute.Members.Count; i++)
            {
                var member = (AiFighter) FormationMemberAttribute.Members[i];
                member.target = currentEnemy;
            }
        }

        /// <summary>
        /// Steers along the attack path while the target is alive. Once the path reports arrival,
        /// the target is cleared for the whole formation, which sends each fighter back to patrol.
        /// </summary>
        private void Attack(float elapsedTime)
        {
            // The cast needs the target to implement IHpAware, which NeighboursFilter checks
            // before a body can become a target.
            if (target != null && !(((IHpAware) target).HpAttribute.Amount <= 0))
            {
                attackPathBehavior.Update(elapsedTime, steeringParameters);
                currentReaction = attackPathBehavior.Reaction;
            }

            if (attackPathBehavior.Arrived)
                SetCurrentEnemy(null);
        }

        private void EnterAttack()
        {
            attackPath.Clear();

            attackPath.Add(Item.Position);
            //intersect trajectories: calculate when and where they intersect
            // Intercept estimate: time equals distance divided by the sum of both speeds, and the
            // target is assumed to keep its velocity for that long. For example, a distance of 600
            // with speeds of 200 and 100 gives t = 2, so the path moves by twice the target's
            // velocity.
            var p = target.Item.Position - Item.Position;
            var targetSpeed = target.Velocity.Length();
            var posOffset = Vector2.Zero;
            if (targetSpeed > 0)
            {
                float t = p.Length()/(Velocity.Length() + targetSpeed);
                posOffset = target.Velocity*t;
            }

            // The pattern is turned by the angle from the fighter to the target, placed at the
            // target's current position, and then shifted by the predicted offset.
            var currentTrajektoryAngle = p.GetAngle();
            var targetPosition = target.Item.Position;

            // Chooses one stored pattern at random.
            var pathAsNode = attackPatternPathList.Count == 0
                                 ? new List<Vector2>()
                                 : attackPatternPathList[RandomMath.Random.Next(attackPatternPathList.Count)];
            for (var i = 0; i < pathAsNode.Count; i++)
            {
                var attackPoint = pathAsNode[i];

                attackPoint = attackPoint.LocalToWorld(targetPosition, currentTrajektoryAngle) + posOffset;
                attackPath.Add(attackPoint);
            }

            attackPathBehavior.Path = attackPath;
        }

        #endregion

        #region formationMemberList Aware

        /// <summary>
        /// Only a leader reacts, and a fighter adding itself is ignored.
        /// </summary>
        private void FormationMemberAdded(IFormationMemberAware member)
        {
            var aiFigher = (AiFighter) member;
            if (aiFigher == this)
                return;
            if (IsLeader)
            {
                RepositionFormation();
            }
        }

        private void FormationMemberRemoved(IFormationMemberAware member)
        {
            if (member == this)
                return;
            if (IsLeader)
            {
                RepositionFormation();
            }
        }

        /// <summary>
        /// Gives slots out the same way EnterLead does, but keeps the current leader state and
        /// steering parameters.
        /// </summary>
        private void RepositionFormation()
        {
            FormationMemberAttribute.Formation.Reset(FormationMemberAttribute.Members.Count);

            //set the members to follow the lead ai
            for (var i = 0; i < FormationMemberAttribute.Members.Count; i++)
            {
                var member = (AiFighter) FormationMemberAttribute.Members[i];
                if (member != this)
                    member.ChangeLeader(this, FormationMemberAttribute.Formation.NextPosition());
            }
        }

        #endregion;

        #region Update, die & fetch

        /// <summary>
        /// Steps run in a fixed order: the death check, the leader check, state transitions and
        /// action, weapons, separation, velocity, and then the two timers.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            // A fighter with no hit points left is removed before any steering happens.
            if (HpAttribute.Amount <= 0)
            {
                Die();
                return;
            }

            //reset leader if different layer e.g. transition to boss battle
            if (leader != null && leader.Item.Layer == null)
                leader = null;

            AiMachine.Update();
            if (AiMachine.CurrentState.Tag != null) AiMachine.CurrentState.Tag(elapsedTime);

            weaponSystem.Update(elapsedTime);

            // Only leaders separate from one another; followers keep their spacing through their
            // formation offsets.
            if (IsLeader)
            {
                if(lookTimer.IsReady)
                    UpdateSeparationFlock();
                separationBehavior.Update(elapsedTime, steeringParameters);
                currentReaction.X = currentReaction.X + separationBehavior.Reaction.X;
                currentReaction.Y = currentReaction.Y + separationBehavior.Reaction.Y;
            }

            // The reaction is multiplied by the current state's max speed, so followers and
            // leaders move at the speeds of their own parameter sets.
            Velocity.X = currentReaction.X*steeringParameters.MaxSpeed;
            Velocity.Y = currentReaction.Y*steeringParameters.MaxSpeed;

            // Each timer is checked and restarted before it is advanced, so the action runs on the
            // update after the interval has passed.
            if (thinkTimer.IsReady)
            {
                FireIfTargetVisible();
                thinkTimer.Restart();
            }
            thinkTimer.Update(elapsedTime);

            if (lookTimer.IsReady)
            {
                LookForTarget();
                lookTimer.Restart();
            }
            lookTimer.Update(elapsedTime);
        }

        /// <summary>
        /// Refreshes the separation flock with nearby leaders, using the separation distance as the
        /// radius.
        /// </summary>
        private void UpdateSeparationFlock()
        {
            separationBehavior.Flock.Clear();
            IWorldPhysics physics = (IWorldPhysics)Item.Layer.Controller;
            physics.GetNeighbours(Item.Position, steeringParameters.SeparationDistance, flockFilter, separationBehavior.Flock);
        }

        public void Die()
        {
            Die(false);
        }

        /// <summary>
        /// Has no effect once the item is off its layer, so repeated calls do nothing. A quiet
        /// death skips the explosion, drops, the death event and the formation cleanup, but still
        /// returns the item to the pool.
        /// </summary>
        public void Die(bool quiet)
        {
            if (Item.Layer == null) return;

            if (!quiet)
            {
                explosionAttribute.StartEffect();
                DropAttribute.CreateDropItems();
                if (OnFighterDead != null)
                    OnFighterDead(this);

                //if this fighter is a leader repostion formation positions and tell leader to release followers!
                for (var i = 0; i < FormationMemberAttribute.Members.Count; i++)
                {
                    var member = (AiFighter) FormationMemberAttribute.Members[i];
                    if (member != this)
                    {
                        // Removes this fighter from every other member's formation list; followers
                        // of a dead leader lose their leader and then re-form through idle and
                        // lead.
                        member.FormationMemberAttribute.RemoveFormationMember(this);
                        if (IsLeader)
                            member.leader = null;
                    }
                }
            }


            // Cleared in both modes so that the pooled item holds no references to other fighters.
            leader = null;
            IsLeader = false;
            trailAttribute.StopEffects();
            weaponSystem.SwitchWeaponsOff();
            Item.Layer.Remove(Item);

            ItemPool.ReleaseItem(Item);
        }

        public event AiFighterDied OnFighterDead;

        /// <summary>
        /// Resets the fighter for reuse from ItemPool. Death event subscribers are dropped, and the
        /// weapons take on the fighter's faction, which ItemPool.Fetch sets before it calls this
        /// method.
        /// </summary>
        public override void OnFetch()
        {
            base.OnFetch();
            HpAttribute.Amount = HpAttribute.FullAmount;
            FormationMemberAttribute.Reset();
            IsLeader = false;
            rallied = false;
            target = null;
            leader = null;
            OnFighterDead = null;
            AiMachine.CurrentState = idle;
            weaponSystem.WeaponSystemsOrientation = 0;
            weaponSystem.FactionAttribute.Faction = FactionAttribute.Faction;
            for (var i = 0; i < weaponSystem.Weapons.Count; i++)
            {
                var w = weaponSystem.Weapons[i];
                w.FactionAttribute.Faction = FactionAttribute.Faction;
            }
            steeringParameters = followSteeringParameters;
            thinkTimer.Restart();
        }

        private void AddedToLayer(Layer layer)
        {
            worldFaction = Item.Layer.Level.GetItemByName("WorldFaction");
            trailAttribute.StartEffects();
            // Needs at least one weapon, since the first weapon's type is selected.
            weaponSystem.SwitchWeaponsTo(weaponSystem.Weapons[0].WeaponType);
        }

        #endregion

        #region NeighboursFilter

        /// <summary>
        /// Accepts only fighters that are leaders.
        /// </summary>
        private class FlockFilter : Predicate1<RigidBody>
        {
            public override bool Invoke(RigidBody n)
            {
                var f = n as AiFighter;
                if (f == null)
                    return false;

                return f.IsLeader;
            }
        }

        /// <summary>
        /// Accepts bodies that have both a faction and hit points and are still alive. Their
        /// faction must be non-null and must differ from both this fighter's faction and the world
        /// faction, and they must lie within the field of view range.
        /// </summary>
        private class NeighboursFilter : Predicate1<RigidBody>
        {
            private readonly AiFighter fighter;
            private Vector2 tempVector;

            public NeighboursFilter(AiFighter fighter)
            {
                this.fighter = fighter;
            }

            public override bool Invoke(RigidBody n)
            {
                var aware = n as IFactionAware;
                var hpAware = n as IHpAware;
                if (aware == null || hpAware == null)
                    return false;
                if (((IHpAware) n).HpAttribute.Amount <= 0)
                    return false;
                var faction = aware.FactionAttribute.Faction;
                if (faction != null && faction != fighter.FactionAttribute.Faction &&
                    faction != fighter.worldFaction.Controller)
                {
                    tempVector.X = n.Item.Position.X - fighter.Item.Position.X;
                    tempVector.Y = n.Item.Position.Y - fighter.Item.Position.Y;
                    var distanceSq = (tempVector).LengthSquared();
                    if (distanceSq < fighter.fovRangeSquared)
                        return true;
                }


                return false;
            }
        }

        #endregion;
    }
}
