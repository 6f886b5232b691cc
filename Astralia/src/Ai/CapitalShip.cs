/*
 * Runs a capital ship each frame. It can follow a path, regains hp over time and keeps its turrets
 * on their mount points. When the level lists producible items, it also runs a production line: a
 * finished item waits at a spawn point on the ship until the player overlaps the pickup circle
 * without cargo, and the player then takes it. Initialize reads these settings from the item's
 * custom properties and must run before Update, which uses the attributes, path, turrets and
 * production state it creates. Once hp is dead, Update calls Die, which removes the ship and kills
 * its turrets.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Toolkit;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Astralia.Steering;
using Astralia.Attributes;
using Astralia.Misc;

#endregion

namespace Astralia.Ai
{
    /// <summary>
    /// Ohh, look, a fancy Capital Ship. So cool!
    /// </summary>
    public sealed class CapitalShip : Physics.CircleBody, IFactionAware, IHpAware, IArmorAware, IDropAware, IProductionLineAware, IMateriaAware, IFollowPathAware
    {
        private ExplosionAttribute explosionAttribute;
        private FollowPathBehavior followPathBehavior;
        /// <summary>
        /// Circle whose position is in ship-local coordinates; Update converts it to world space
        /// each frame before testing it against the player.
        /// </summary>
        private CircleItem pickupRange;
        /// <summary>
        /// Ship-local point where a finished item is held. It is a copy of the SpawnPoint item's
        /// position taken in Initialize, so moving that item later has no effect here.
        /// </summary>
        private Vector2 spawnPoint;
        private SteeringParameters steeringParameters;
        private Timer thinkTimer;
        private TrailAttribute trailAttribute;
        private List<AiTurret> turrets;
        /// <summary>
        /// Hp regained per unit of elapsedTime; Update adds hpRecoveryRate * elapsedTime and then
        /// clamps to FullAmount.
        /// </summary>
        private float hpRecoveryRate;

        public FollowPathBehavior FollowPathBehavior
        {
            get { return followPathBehavior; }
        }

        #region IArmorAware Members

        public ArmorAttribute ArmorAttribute { get; private set; }
        #endregion

        #region IDropAware Members

        public DropAttribute DropAttribute { get; private set; }

        #endregion

        #region IFactionAware Members

        public FactionAttribute FactionAttribute { get; private set; }

        #endregion

        #region IHpAware Members

        public HpAttribute HpAttribute { get; private set; }

        #endregion

        #region IMateriaAware Members

        public MateriaAttribute MateriaAttribute { get; set; }

        #endregion

        #region IProductionLineAware Members

        public Dictionary<string, Layer> ProductionLinePrototypes { get; private set; }
        public Item AvailableItem { get; private set; }

        /// <summary>
        /// Stops production. Useful later if the materia drains.
        /// </summary>
        /// <returns>The amount consumed for production so far.</returns>
        public float StopProduction()
        {
            // Returns the current prototype's whole MateriaCost, however far production got, and
            // returns 0 when nothing is being built.
            if (ProductionLine.CurrentPrototype != null)
            {
                var cost = ProductionLine.CurrentPrototype.GetCustomProperty<float>("MateriaCost");
                ProductionLine.CancelCurrent();
                return cost;
            }

            return 0;
        }

        /// <summary>
        /// Recylces a produced item for its materia.
        /// </summary>
        /// <returns>The amount of materia created through recycling.</returns>
        public float Recycle()
        {
            if (AvailableItem != null)
            {
                // The produced item's Prototype property points back to the layer it was built
                // from, and that layer's MateriaCost is refunded in full.
                var prototype = AvailableItem.GetCustomProperty<Layer>("Prototype");
                var returnAmount = prototype.GetCustomProperty<float>("MateriaCost");
                MateriaAttribute.Amount += returnAmount;
                // The item leaves its layer, goes back to its pool and the slot is cleared, so the
                // player can no longer pick it up and a new item can be queued.
                AvailableItem.Layer.Remove(AvailableItem);
                ItemPool.ReleaseItem(AvailableItem);
                AvailableItem = null;
                return returnAmount;
            }

            return 0;
        }

        public ProductionLine ProductionLine { get; private set; }

        public void AddToProductionLine(string prototypeName)
        {
            // New orders are accepted only while no finished item is waiting, and otherwise the
            // call does nothing. A name that was not in ProducibleItems makes the dictionary
            // indexer throw KeyNotFoundException.
            if (AvailableItem == null)
            {
                ProductionLine.ProductionQueue.Enqueue(ProductionLinePrototypes[prototypeName]);
            }
        }

        #endregion


        #region GleedController Members

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            // modding requirement
            var recolor = Item.GetCustomProperty<bool>("Recolor", false);

            FactionAttribute = new FactionAttribute(Item, recolor);
            HpAttribute = new HpAttribute(item);
            DropAttribute = new DropAttribute(item);
            ArmorAttribute = new ArmorAttribute(item);
            MateriaAttribute = new MateriaAttribute(Item);

            trailAttribute = new TrailAttribute(this);
            trailAttribute.StartEffects();

            explosionAttribute = new ExplosionAttribute(this);

            hpRecoveryRate = Item.CustomProperties.GetCustomProperty<float>("HpRecoveryRate");

            thinkTimer = new Timer(Item.GetCustomProperty<float>("ThinkingTimeSlice"));

            steeringParameters = new SteeringParameters(Item);

            // follow path behavior
            followPathBehavior = new FollowPathBehavior(this);
            // The editor path is hidden and its world points are copied into a new list for the
            // behavior. Loop is true when LoopPath is absent.
            var pathItem = Item.CustomProperties.GetCustomProperty<PathItem>("Path");
            if (pathItem != null)
            {
                pathItem.Visible = false;
                followPathBehavior.Path = new List<Vector2>(pathItem.WorldPoints);
                followPathBehavior.Loop = Item.GetCustomProperty<bool>("LoopPath", true);
            }

            turrets = new List<AiTurret>(8);
            AddTurrets();

            // production line
            var producibleItems = Item.GetCustomProperty<string>("ProducibleItems");
            if (producibleItems != null)
            {
                // Splits on runs of non-word characters, so "Laser, Mine" gives Laser and Mine. A
                // name listed twice makes Dictionary.Add throw.
                var prototypeNames = System.Text.RegularExpressions.Regex.Split(producibleItems, @"\W+");
                ProductionLinePrototypes = new Dictionary<string, Layer>(4);
                for (var i = 0; i < prototypeNames.Length; i++)
                {
                    var prototypeName = prototypeNames[i];
                    ProductionLinePrototypes.Add(prototypeName, item.Layer.Level.Prototypes.GetLayerByName(prototypeName));
                }

                spawnPoint = Item.CustomProperties.GetCustomProperty<Item>("SpawnPoint").Position;
                pickupRange = Item.CustomProperties.GetCustomProperty<CircleItem>("PickupRange");

                // Without ProducibleItems, ProductionLine stays null and Update skips production
                // and pickup.
                ProductionLine = new ProductionLine(Item);
                ProductionLine.Active = true;
                ProductionLine.OnProductionComplete += ProductionComplete;
            }

            
        }

        private void ProductionComplete(Item item)
        {
            // Setting AvailableItem first makes UpdateAvailableItem hold the item at the spawn
            // point from the next update onward. Bullet bodies go into the gameplay bullet list,
            // and other items go into the ship's layer right after the ship.
            AvailableItem = item;

            if (((Physics.RigidBody)item.Controller).IsBullet)
            {
                //So lange wir die Lasers als Bullets adden, muessen die Produzierten Waypoints auch hierein.
                //Da die "richtigen" Bullets eeeewiiig rumliegen, loeschen sich die produzierten jedoch jedes mal sofort.
                Item.Gameplay.Bullets.Add(item);   
            }
            else
            {
                Item.Layer.InsertAfter(item, Item);
            }

            // An item with a weapon system has its weapons switched off before it waits for
            // pickup.
            if (AvailableItem.Controller is IWeaponSystemAware)
            {
                ((IWeaponSystemAware)AvailableItem.Controller).WeaponSystem.SwitchWeaponsOff();
            }

            Item.Gameplay.AudioManager.PlayCue("itemDrop");
        }
        #endregion

        #region Turrets

        private void AddTurrets()
        {
            // kind of supure the way i iterate here -- when a turret at index 1 does not exist
            // the assumption is that all index above will not exist either (Properties[turret2].Exists == false)
            for (var turretCount = 0;; ++turretCount)
            {
                if (Item.CustomProperties.ContainsKey("Turret" + turretCount + "MountPoint") == false)
                {
                    return;
                }

                var mountPoint = Item.GetCustomProperty<Item>("Turret" + turretCount + "MountPoint").Position;

                var turretType = Item.GetCustomProperty<string>("Turret" + turretCount + "Type");
                var prototype = Item.Layer.Level.Prototypes.GetLayerByName(turretType);
                var itemInstance = ItemPool.FetchItem(prototype, FactionAttribute.Faction);
                ((TextureItem)itemInstance).Scale = new Vector2(0.75f, 0.75f);
                var turretAi = (AiTurret)itemInstance.Controller;
                // Each turret gets maximal hp and protection 1 against all four damage kinds, so
                // these values replace whatever its prototype set.
                turretAi.HpAttribute.FullAmount = float.MaxValue;
                turretAi.HpAttribute.Amount = float.MaxValue;

                turretAi.ArmorAttribute.Armor["ArmorBulletProtection"] = 1f;
                turretAi.ArmorAttribute.Armor["ArmorRocketProtection"] = 1f;
                turretAi.ArmorAttribute.Armor["ArmorRayProtection"] = 1f;
                turretAi.ArmorAttribute.Armor["ArmorMineProtection"] = 1f;

                turretAi.MountPoint = mountPoint;
                turrets.Add(turretAi);
                Item.Layer.InsertAfter(itemInstance, Item);
                // An elapsedTime of 0 makes the turn limit 0, so this call only puts the turret on
                // its mount point without turning it.
                UpdateTurretPosition(turretAi, 0);
            }
        }

        private void RemoveTurret(AiTurret turret)
        {
            // While the ship is dead the list is left unchanged, so Die can still reach every
            // turret.
            if (HpAttribute.Dead)
            {
                return;
            }

            turrets.Remove(turret);
        }

        private void UpdateTurrets(float elapsedTime)
        {
            for (var i = 0; i < turrets.Count; i++)
            {
                var turret = turrets[i];

                UpdateTurretPosition(turret, elapsedTime);
            }
        }

        private void UpdateAvailableItem(float elapsedTime)
        {
            if (AvailableItem == null)
            {
                return;
            }

            // Converts the ship-local spawn point to world space every frame, so the waiting item
            // moves and turns with the ship.
            Item.LocalToWorld(ref spawnPoint, out AvailableItem.Position);
            AvailableItem.Rotation = Item.Rotation; 
        }

        private void UpdateTurretPosition(AiTurret turret, float elapsedTime)
        {
            var mp = turret.MountPoint;
            var turretItem = turret.Item;
            var capitalShipItem = Item;

            // if turret has no enemy, face in ship's direction
            if (turret.CurrentEnemy == null)
            {
                var turretOldRotation = turretItem.Rotation;
                var maxTurnRate = turret.SteeringParameters.MaxTurnRate * elapsedTime;
                // An idle turret turns toward the ship's heading. Example: ship at 3.0 and turret
                // at -3.0 give a delta of 6.0, which wraps to about -0.283. With MaxTurnRate 2 and
                // elapsedTime 0.1, the delta is clamped to -0.2, giving -3.2, which wraps to about
                // 3.083.
                var turretNewRotationDelta = Item.Rotation - turretOldRotation;

                var i = turretNewRotationDelta;
                for (; i < -MathHelper.Pi; i += MathHelper.TwoPi) ;
                for (; i > MathHelper.Pi; i -= MathHelper.TwoPi) ;
                turretNewRotationDelta = i;

                turretNewRotationDelta = MathHelper.Clamp(turretNewRotationDelta, -maxTurnRate, maxTurnRate);
                var turretNewRotation = turretOldRotation + turretNewRotationDelta;

                var j = turretNewRotation;
                for (; j < -MathHelper.Pi; j += MathHelper.TwoPi) ;
                for (; j > MathHelper.Pi; j -= MathHelper.TwoPi) ;
                turretNewRotation = j;
                turretItem.Rotation = turretNewRotation;
            }

            // Position is set even when the turret has an enemy; only the rotation is then left to
            // the turret itself.
            capitalShipItem.LocalToWorld(ref mp, out turretItem.Position);
        }

        #endregion

        #region IGleedBasicController Members

        public override void Update(float elapsedTime)
        {
            if (HpAttribute.Dead)
            {
                Die();
                return;
            }

            // Velocity is written only until the path is finished. After Arrived, nothing here
            // changes it, so it keeps its last value.
            if (followPathBehavior != null && !followPathBehavior.Arrived)
            {
                followPathBehavior.Update(elapsedTime, steeringParameters);
                Velocity.X = followPathBehavior.Reaction.X*steeringParameters.MaxSpeed;
                Velocity.Y = followPathBehavior.Reaction.Y*steeringParameters.MaxSpeed;
            }

            if (ProductionLine != null)
            {
                ProductionLine.Update(elapsedTime);

                var player = Item.Gameplay.Player;

                // Pickup works only when the player's cargo is empty.
                Item.LocalToWorld(ref pickupRange.Position, out var worldPickupPos);
                if (CollisionMath.CircleCircleIntersect(ref worldPickupPos, pickupRange.Radius, ref player.Position,
                    player.Radius))
                {
                    var playerAi = ((Player)player.Controller);
                    if (playerAi.Cargo == null)
                    {
                        // Cargo takes AvailableItem even when it is null. AvailableItem is cleared
                        // either way, so the ship stops placing the item at its spawn point.
                        playerAi.Cargo = AvailableItem;
                        if (playerAi.Cargo != null)
                        {
                            // Waypoint-type cargo gets the ship as its MovingItem.
                            if (playerAi.Cargo.Controller is Waypoint)
                            {
                                ((Waypoint) playerAi.Cargo.Controller).MovingItem = Item;
                            }
                            else if (playerAi.Cargo.Controller is MultiWaypoint)
                            {
                                ((MultiWaypoint) playerAi.Cargo.Controller).MovingItem = Item;
                            }
                        }

                        AvailableItem = null;
                    }
                }

                UpdateAvailableItem(elapsedTime);
            }

            var hpToAdd = hpRecoveryRate*elapsedTime;

            HpAttribute.Amount += hpToAdd;
            HpAttribute.Amount = MathHelper.Clamp(HpAttribute.Amount, 0f, HpAttribute.FullAmount);

            // Maps hp to a 0–255 channel value. For example, 50 of 200 hp gives 0.25 * 255 =
            // 63.75, which becomes byte 63. Green and blue drop as hp falls, while red is left as
            // it is.
            var hpColor = (HpAttribute.Amount/HpAttribute.FullAmount)*255f;

            var underlay = ((TextureItem)Item).Underlay;
            if (underlay != null)
            {
                underlay.TintColor.G = (byte)hpColor;
                underlay.TintColor.B = (byte)hpColor;
            }

            UpdateTurrets(elapsedTime);
        }

#endregion

        private void Die()
        {
            // The explosion, stopping the trail and creating drops all happen before the ship
            // leaves its layer. Turrets are killed afterwards, because they are separate items in
            // that layer.
            explosionAttribute.StartEffect();
            trailAttribute.StopEffects();
            DropAttribute.CreateDropItems();
            Item.Layer.Remove(Item);

            // turrets
            for (var i = 0; i < turrets.Count; i++)
            {
                var turret = turrets[i];
                turret.Die();
            }
        }
    }
}
