/*
 * Runs the player's ship, a circle body built from a level item whose custom properties supply
 * repair rates, drone limits, formation spacing, targeting textures and the cargo point.
 * Initialize reads those properties, hooks four HUD selection boxes (Weapons, DroneWeapons,
 * Formations, Building) to handlers and creates the starting drones. Each frame Update advances
 * the hit timer, handles death, engine sound and HP tint, runs the selected building action,
 * carries any cargo, then updates targeting, weapons and driving and derives velocity from the
 * driving reaction. HandleInput fires weapons and drops or places cargo. Drones share the player's
 * MateriaAttribute, and RemoveFighter keeps the drone list and formation in step.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Toolkit;
using Toolkit.GameStates;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Formations;
using Astralia.Gleed2D;
using Astralia.Hud;
using Astralia.Misc;
using Astralia.Particles;
using Astralia.Physics;
using Astralia.Steering;
using Astralia.Weapons;

namespace Astralia
{
	public sealed class Player : CircleBody, IFactionAware, IHpAware, IMateriaAware, IArmorAware
	{
		/// <summary>
		/// Item being carried; Update moves it to cargoPoint each frame, and it is null when
		/// nothing is carried.
		/// </summary>
		public Item Cargo;

		/// <summary>
		/// Drone order matters: RepositionFormation hands out formation slots in list order, and
		/// recycling always takes the last entry.
		/// </summary>
		private readonly List<PlayerFighter> fighters = new List<PlayerFighter>(32);

		private Timer buildDroneTimer;
		private String buildingSelection;
		private Item buildingSelectionItem;
		/// <summary>
		/// Offset in the player's local space; Update turns it into a world position with
		/// LocalToWorld.
		/// </summary>
		private Vector2 cargoPoint;
		private String currentDroneWeapon;
		private Formation currentFormation;
		/// <summary>
		/// Remembers which multi-waypoint movingPath is being built for, so that picking up a
		/// different one starts a new path.
		/// </summary>
		private MultiWaypoint currentMultiWaypoint;

		private DrivingBehavior drivingBehavior;
		private int droneBuildingDelay;
		private int droneRecyclingDelay;
		private Cue engineCue;
		private ExplosionAttribute explosionAttribute;
		private float fighterMateriaCost;
		private Layer fighterPrototype;
		private Dictionary<string, Formation> formations;
		private IGameplay gameplay;
		private float hpRecoveryCost;
		private float hpRecoveryRate;
		private RigidBody lastTarget;
		/// <summary>
		/// One list instance that is cleared, refilled and assigned as the Path of the moving
		/// item's follow-path behavior.
		/// </summary>
		private readonly List<Vector2> movingPath = new List<Vector2>(12);
		private int maxFighterCount;
		private Timer recycleDroneTimer;
		private SteeringParameters steeringParameters;
		private PlayerTargetingSystem targetingSystem;
		private TrailAttribute trailAttribute;
		private WeaponSystem weaponSystem;

		private Xact3DAudioManager audioManager;
		private Rumble rumble;
		private PlayerIndex playerIndex;
		/// <summary>
		/// Restarted by Touch on each enemy projectile hit; once it runs out, repair heals six
		/// times as fast.
		/// </summary>
		private Timer lastHitTimer;

		public ArmorAttribute ArmorAttribute { get; private set; }
		public FactionAttribute FactionAttribute { get; private set; }
		public HpAttribute HpAttribute { get; private set; }
		public MateriaAttribute MateriaAttribute { get; private set; }

		/// <summary>
		/// Steps depend on one another. FactionAttribute must exist before HP is adjusted for
		/// difficulty. fighterPrototype must be loaded before AddFighter. ChangeFighterDroneWeapon
		/// runs while the drone list is still empty, so it only records currentDroneWeapon, which
		/// AddFighter then applies to each new drone.
		/// </summary>
		protected override void Initialize(Item item)
		{
			base.Initialize(item);
			gameplay = Item.Layer.Level.Gameplay;

			audioManager = gameplay.AudioManager;
			rumble = gameplay.Rumble;
			playerIndex = gameplay.PlayerIndex;

			HpAttribute = new HpAttribute(item);
			ArmorAttribute = new ArmorAttribute(Item);

			bool recolor = Item.GetCustomProperty<bool>("Recolor", false);
			FactionAttribute = new FactionAttribute(Item, recolor);
			HpAttribute.Adjust(FactionAttribute.DifficultyFactor);

			MateriaAttribute = new MateriaAttribute(Item);

			steeringParameters = new SteeringParameters(Item);
			hpRecoveryRate = Item.CustomProperties.GetCustomProperty<float>("HpRecoveryRate");
			hpRecoveryCost = Item.CustomProperties.GetCustomProperty<float>("HpRecoveryCost");

			// Repair runs six times faster once this much time has passed since the last hit.
			const float fastRepairDelay = 3;
			lastHitTimer = new Timer(fastRepairDelay);

			TextureItem manualTargetingFov = Item.CustomProperties.GetCustomProperty<TextureItem>("ManualTargetingFov");
			TextureItem targetingFov = Item.CustomProperties.GetCustomProperty<TextureItem>("TargetingFov");
			TextureItem marker = Item.CustomProperties.GetCustomProperty<TextureItem>("TargetMarker");
			targetingSystem = new PlayerTargetingSystem(this, manualTargetingFov, manualTargetingFov.Position, targetingFov, targetingFov.Position, marker);

			// Any other controller mode leaves drivingBehavior unset.
			switch (gameplay.Options.Data.ControllerMode)
			{
				case ControllerMode.MouseAndKeyboard:
					drivingBehavior = new MouseDrivingBehavior(this);
					break;

				case ControllerMode.GamePad:
					drivingBehavior = new GamepadDrivingBehavior(this);
					break;
			}

			weaponSystem = new WeaponSystem(this, true);
			weaponSystem.PlaySounds = true;
			weaponSystem.DamageMultiplier = Item.CustomProperties.GetCustomProperty<float>("DamageMultiplier", 1);

			SelectionBox weaponSelection = (SelectionBox) gameplay.Hud.GetLayerByName("Weapons").Controller;
			weaponSystem.SwitchWeaponsTo(weaponSelection.CurrentSelectedValue);
			weaponSystem.ForceWeaponsReady();
			// Targeting runs only for weapons that use it; WeaponsSelectionChanged repeats this
			// check on each switch.
			targetingSystem.Active = weaponSystem.WeaponIsTargetingSystemAware;

			weaponSelection.SelectionChanged += WeaponsSelectionChanged;
			SelectionBox droneSelection = (SelectionBox) gameplay.Hud.GetLayerByName("DroneWeapons").Controller;
			droneSelection.SelectionChanged += DroneWeaponsSelectionChanged;
			currentDroneWeapon = droneSelection.CurrentSelectedValue;
			ChangeFighterDroneWeapon(currentDroneWeapon);

			string fighterLayerName = Item.GetCustomProperty<String>("DronePrototype");
			fighterPrototype = Item.Layer.Level.Prototypes.GetLayerByName(fighterLayerName);
			maxFighterCount = Item.GetCustomProperty<int>("MaxDroneCount");
			int startingFighterCount = Item.GetCustomProperty<Int32>("StartingDroneCount");
			for (int i = 0; i < startingFighterCount; i++)
			{
				AddFighter();
			}

			float spacing = Item.CustomProperties.GetCustomProperty<float>("FormationSpacing");
			float radius = Item.CustomProperties.GetCustomProperty<float>("FormationRadius");

			// The Circle formation is sized for the starting drone count. The other formations use
			// only the spacing.
			formations = new Dictionary<String, Formation>
				         {
					         { "Circle", new CircleFormation(radius, startingFighterCount, true) },
					         { "Line", new CenteredLineFormation(Formation.Orientation.Horizontal, spacing) },
					         { "Delta", new VFormation(-spacing, spacing, false) },
					         { "Claw", new VFormation(spacing, spacing, false) },
					         { "Tail", new LineFormation(Formation.Orientation.Horizontal, spacing) },
				         };

			SelectionBox formation = (SelectionBox) gameplay.Hud.GetLayerByName("Formations").Controller;
			formation.SelectionChanged += FormationsSelectionChanged;
			// Records the HUD's current formation and places the starting drones in it.
			RepositionFormation(currentFormation = formations[formation.CurrentSelectedValue]);

			droneBuildingDelay = Item.CustomProperties.GetCustomProperty<Int32>("DroneBuildingDelay");
			droneRecyclingDelay = Item.CustomProperties.GetCustomProperty<Int32>("DroneRecyclingDelay");
			fighterMateriaCost = fighterPrototype.CustomProperties.GetCustomProperty<float>("MateriaCost");
			buildDroneTimer = new Timer(droneBuildingDelay);
			recycleDroneTimer = new Timer(droneRecyclingDelay);

			SelectionBox building = (SelectionBox) gameplay.Hud.GetLayerByName("Building").Controller;
			building.SelectionChanged += BuildingSelectionChanged;
			buildingSelection = building.CurrentSelectedValue;
			buildingSelectionItem = building.CurrentSelectedItem;


			trailAttribute = new TrailAttribute(this);
			trailAttribute.StartEffects();
			
			cargoPoint = item.CustomProperties.GetCustomProperty<Item>("CargoPoint").Position;

			explosionAttribute = new ExplosionAttribute(this);

			// The manager returns null when this effect type is not registered or all of its
			// pooled effects are active, so the result is checked.
			ParticleEffect spawnEffect = gameplay.ParticleEffectManager.SpawnEffect(ParticleEffectType.MediumSpawn, this, Vector2.Zero);
			if (spawnEffect != null)
			{
				spawnEffect.GenerateForStaticObjects = true;
			}
			gameplay.AudioManager.PlayCue("mediumSpawn");
		}

		/// <summary>
		/// Runs the action picked in the Building box once per frame. Repair example:
		/// hpRecoveryRate 10 and elapsedTime 0.1 give move 1. Materia drops by hpRecoveryCost, and
		/// HP rises by 1, or by 6 once lastHitTimer is ready. The materia cost is not scaled by
		/// that factor. Materia is clamped at 0 and HP at FullAmount.
		/// </summary>
		private void BuildingUpdate(float elapsedTime)
		{
			switch (buildingSelection)
			{
				case "Repair":
					if (HpAttribute.Amount < HpAttribute.FullAmount)
					{
						if (MateriaAttribute.Amount <= 0) break;
						float move = hpRecoveryRate * elapsedTime;
						float factor = lastHitTimer.IsReady ? 6 : 1;

						MateriaAttribute.Amount -= move * hpRecoveryCost;
						if (MateriaAttribute.Amount < 0) MateriaAttribute.Amount = 0;
						HpAttribute.Amount += (move * factor);
						HpAttribute.Amount = MathHelper.Clamp(HpAttribute.Amount, 0, HpAttribute.FullAmount);
					}
					break;

				case "BuildDrone":
					{
						RectangleItem build = buildingSelectionItem.CustomProperties.GetCustomProperty<RectangleItem>("ProgressIndicator");
						ProgressIndicator indicator = (ProgressIndicator) build.Controller;
						// The indicator is refreshed even when materia is short, so it shows the
						// paused progress.
						indicator.ProgressPercentage = buildDroneTimer.PercentComplete;

						// Without enough materia the build timer is not advanced, so progress
						// holds instead of resetting.
						if (MateriaAttribute.Amount < fighterMateriaCost)
						{
							break;
						}

						if (fighters.Count < maxFighterCount)
						{
							// A duration of zero means a fresh build cycle, so the start cue plays
							// once per drone.
							if (buildDroneTimer.CurrentDuration == 0)
							{
								audioManager.PlayCue("Drone_build_start");
							}

							build.Visible = true;
							buildDroneTimer.Update(elapsedTime);

							// The cost is taken only when a drone is actually added, and the timer
							// restarts for the next one.
							if (MateriaAttribute.Amount >= fighterMateriaCost && buildDroneTimer.IsReady)
							{
								AddFighter();
								audioManager.PlayCue("Drone_build_done");
								MateriaAttribute.Amount -= fighterMateriaCost;
								buildDroneTimer.Restart();
							}
							// Reapplied every frame while building, so a new drone gets its slot
							// at once.
							RepositionFormation(currentFormation);
						}
						else
						{
							build.Visible = false;
						}

						break;
					}

				case "RecycleDrone":
					{
						RectangleItem recycle = buildingSelectionItem.CustomProperties.GetCustomProperty<RectangleItem>("ProgressIndicator");
						// Recycling needs at least one drone. Otherwise its indicator is hidden
						// and the timer is not advanced.
						if (fighters.Count > 0)
						{
							recycleDroneTimer.Update(elapsedTime);
							recycle.Visible = true;

							ProgressIndicator indicator = (ProgressIndicator) recycle.Controller;
							indicator.ProgressPercentage = recycleDroneTimer.PercentComplete;

							if (recycleDroneTimer.IsReady)
							{
								// The newest drone is the one recycled, and its full materia cost
								// is refunded.
								fighters[fighters.Count - 1].Die(true);
								MateriaAttribute.Amount += fighterMateriaCost;
								recycleDroneTimer.Restart();
							}
							RepositionFormation(currentFormation);
						}
						else
						{
							recycle.Visible = false;
						}

						break;
					}
			}
		}

		/// <summary>
		/// Hides the old action's progress indicator and shows the new one. Both timers restart, so
		/// progress does not carry over to another action.
		/// </summary>
		private void BuildingSelectionChanged(object sender, EventArgs e)
		{
			SelectionBox selectionBox = (SelectionBox) sender;
			RectangleItem pi = buildingSelectionItem.CustomProperties.GetCustomProperty<RectangleItem>("ProgressIndicator");
			if (pi != null) pi.Visible = false;

			buildingSelection = selectionBox.CurrentSelectedValue;
			buildingSelectionItem = selectionBox.CurrentSelectedItem;

			pi = buildingSelectionItem.CustomProperties.GetCustomProperty<RectangleItem>("ProgressIndicator");
			if (pi != null) pi.Visible = true;

			buildDroneTimer.Restart();
			recycleDroneTimer.Restart();
		}

		private void DroneWeaponsSelectionChanged(object sender, EventArgs e)
		{
			string weapon = ((SelectionBox) sender).CurrentSelectedValue;
			ChangeFighterDroneWeapon(weapon);
		}

		/// <summary>
		/// The value "WeaponsOff" turns drone weapons off. Any other value is passed to each drone
		/// as a weapon name.
		/// </summary>
		private void ChangeFighterDroneWeapon(string weapon)
		{
			currentDroneWeapon = weapon;

			if (weapon.Equals("WeaponsOff"))
			{
				for (int i = 0; i < fighters.Count; i++)
				{
					PlayerFighter fighter = fighters[i];
					fighter.SwitchWeaponOff();
				}
			}
			else
			{
				for (int i = 0; i < fighters.Count; i++)
				{
					PlayerFighter fighter = fighters[i];
					fighter.ChangeWeapon(weapon);
				}
			}
		}

		private void FormationsSelectionChanged(object sender, EventArgs e)
		{
			audioManager.PlayCue("Formation");
			string selection = ((SelectionBox) sender).CurrentSelectedValue;
			RepositionFormation(formations[selection]);
		}

		private void WeaponsSelectionChanged(object sender, EventArgs e)
		{
			string weapon = ((SelectionBox) sender).CurrentSelectedValue;
			weaponSystem.SwitchWeaponsTo(weapon);
			targetingSystem.Active = weaponSystem.WeaponIsTargetingSystemAware;
			weaponSystem.ForceWeaponsReady();
		}

		/// <summary>
		/// Resets the formation for the current drone count, then gives each drone the next
		/// position in list order.
		/// </summary>
		private void RepositionFormation(Formation formation)
		{
			currentFormation = formation;
			currentFormation.Reset(fighters.Count);
			for (int i = 0; i < fighters.Count; i++)
			{
				PlayerFighter fighter = fighters[i];
				fighter.ChangeFormationPosition(currentFormation.NextPosition());
			}
		}

		/// <summary>
		/// Takes a drone from the item pool with the player's faction, places it at the player's
		/// position and inserts it before the player's item in the layer. The drone shares the
		/// player's MateriaAttribute object and reports its death through RemoveFighter.
		/// </summary>
		private void AddFighter()
		{
			Item fighterItem = ItemPool.FetchItem(fighterPrototype, FactionAttribute.Faction);
			fighterItem.Position = Item.Position;
			Item.Layer.InsertBefore(fighterItem, Item);
			PlayerFighter fighter = (PlayerFighter) fighterItem.Controller;
			fighter.HpAttribute.Adjust(FactionAttribute.DifficultyFactor);
			fighter.MateriaAttribute = MateriaAttribute;
			fighter.OnFighterDead += RemoveFighter;
			fighter.ChangeFormationLeader(this);

			if (currentDroneWeapon != null && currentDroneWeapon.Equals("WeaponsOff"))
			{
				fighter.SwitchWeaponOff();
			}
			else
			{
				fighter.ChangeWeapon(currentDroneWeapon);
			}

			fighters.Add(fighter);
		}

		/// <summary>
		/// Does nothing once the player is dead, so neither the drone list nor the formation is
		/// changed then.
		/// </summary>
		private void RemoveFighter(PlayerFighter fighter)
		{
			if (HpAttribute.Dead) return;

			fighters.Remove(fighter);

			RepositionFormation(currentFormation);
		}

		/// <summary>
		/// Shuts the ship down in order: trail, weapons, explosion effect, every drone, engine
		/// sound and rumble, then removes the item from its layer.
		/// </summary>
		private void Die()
		{
			trailAttribute.StopEffects();

			weaponSystem.SwitchWeaponsOff();
			explosionAttribute.StartEffect();

			for (int i = 0; i < fighters.Count; i++)
			{
				PlayerFighter fighter = fighters[i];
				fighter.Die();
			}
			if (engineCue != null)
			{
				engineCue.Stop(AudioStopOptions.AsAuthored);
				engineCue = null;
			}

			rumble.RumbleKilled(playerIndex);
			Item.Layer.Remove(Item);
		}


		/// <summary>
		/// All ship input is ignored while the HUD has input focus.
		/// </summary>
		public override void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
		{
			if (Item.Gameplay.HudHasInput) return;

			drivingBehavior.HandleInput(input, controllingPlayer, elapsedTime);
			targetingSystem.HandleInput(input, controllingPlayer, elapsedTime);

			GamePadState current = input.CurrentGamePadStates[(int) controllingPlayer];
			GamePadState old = input.LastGamePadStates[(int) controllingPlayer];
			PlayerIndex index;

			// Firing restarts on a new A press, on a new left click, or whenever the targeting
			// system switches to a new target, so the weapons follow the current target.
			if (input.IsNewButtonPress(Buttons.A, controllingPlayer, out index)
			    || input.IsNewLeftMouseClick()
			    || lastTarget != targetingSystem.CurrentTarget)
			{
				lastTarget = targetingSystem.CurrentTarget;
				weaponSystem.StartFiring(targetingSystem.CurrentTarget);
			}

			// drop the cargo
			if (Cargo != null)
			{
				if (
					input.IsNewButtonPress(Buttons.B, controllingPlayer, out index) ||
					input.IsNewKeyPress(Keys.B, controllingPlayer, out index))
				{
					// Dropping removes the cargo from its layer and returns it to the pool. Cargo
					// becomes null, so the placing branch below is skipped in this frame.
					Cargo.Layer.Remove(Cargo);
					ItemPool.ReleaseItem(Cargo);
					Cargo = null;
				}
			}

			// Space places the cargo
			if (Cargo != null)
			{
				if (input.IsNewButtonPress(Buttons.Y, controllingPlayer, out index) ||
				    input.IsNewKeyPress(Keys.Space, controllingPlayer, out index))
				{
					// If you are holding a WeaponSystem (like a mine), place it.
					if (Cargo.Controller is IWeaponSystemAware)
					{
						((IWeaponSystemAware) Cargo.Controller).WeaponSystem.SwitchWeaponsOn();
						// A placed mine stays in the level with its weapons switched on; the
						// player just stops carrying it.
						Cargo = null;
					}

					else if (Cargo.Controller is Superbomb)
					{
						((Superbomb) Cargo.Controller).StartTimer();
						Cargo = null;
					}
						// or a single waypoint.
					else if (Cargo.Controller is Waypoint)
					{
						// A single waypoint becomes a one-point path for its moving item.
						Waypoint w = (Waypoint) Cargo.Controller;
						w.StartTimer();

						movingPath.Clear();
						movingPath.Add(w.Item.Position);
						((IFollowPathAware) w.MovingItem.Controller).FollowPathBehavior.Path = movingPath;
						Cargo = null;
					}

						// or a multi-waypoint.
					else if (Cargo.Controller is MultiWaypoint)
					{
						// Each press places one queued waypoint at the cargo's position. Example:
						// with three queued, the third press adds the last point, hands the full
						// path to the moving item and releases the carrier.
						MultiWaypoint w = (MultiWaypoint) Cargo.Controller;
						if (currentMultiWaypoint != w)
						{
							currentMultiWaypoint = (MultiWaypoint) Cargo.Controller;
							movingPath.Clear();
						}

						if (w.Waypoints.Count > 0)
						{
							Item wayItem = w.Waypoints.Dequeue();
							((Waypoint) wayItem.Controller).StartTimer();
							wayItem.Position = Cargo.Position;
							Item.Gameplay.Bullets.Add(wayItem);

							movingPath.Add(wayItem.Position);
						}
						if (w.Waypoints.Count == 0)
						{
							((IFollowPathAware) w.MovingItem.Controller).FollowPathBehavior.Path = movingPath;
							Cargo.Layer.Remove(Cargo);
							ItemPool.ReleaseItem(Cargo);
							Cargo = null;
							currentMultiWaypoint = null;
						}
					}

					// This cue plays on any place press while cargo is held, including types that
					// none of the branches handle.
					Item.Gameplay.AudioManager.PlayCue("itemDrop");
				}
			}

			// stop firing when the fire button is released
			if (weaponSystem.IsFiring && current.IsButtonUp(Buttons.A) && input.CurrentMouseState.LeftButton == ButtonState.Released)
			{
				// Firing stops only when both the A button and the left mouse button are up.
				weaponSystem.StopFiring();
			}

			// or if the release was so fast we didn't pick it up above.
			if ((old.IsButtonDown(Buttons.A) && current.IsButtonUp(Buttons.A))
			    || (input.LastMouseState.LeftButton == ButtonState.Pressed && input.CurrentMouseState.LeftButton == ButtonState.Released))
			{
				// Also catches a release seen only by comparing last and current states, and makes
				// the weapons ready for the next press.
				weaponSystem.StopFiring();
				weaponSystem.ForceWeaponsReady();
			}
		}


		/// <summary>
		/// Runs in a fixed order; velocity is set last, from the driving behavior, after building,
		/// cargo, targeting and weapons have updated.
		/// </summary>
		public override void Update(float elapsedTime)
		{
			lastHitTimer.Update(elapsedTime);

			if (HpAttribute.Amount <= 0)
			{
				// Nothing else runs in a frame where HP has reached zero.
				Die();
				return;
			}
			if (Item.Gameplay.HudHasInput)
			{
				// An open HUD freezes the ship in place and silences the engine.
				Velocity.X = 0;
				Velocity.Y = 0;
				if (engineCue != null)
				{
					engineCue.Stop(AudioStopOptions.AsAuthored);
					engineCue = null;
				}

				return;
			}
			// The engine cue starts only above a speed of 100 and stops at or below it. Example: a
			// reaction of (0.5, 0) with MaxSpeed 200 gives a speed of exactly 100, so no engine
			// sound.
			if (Velocity.Length() > 100)
			{
				if (engineCue == null)
				{
					Item.Gameplay.AudioManager.PlayCue("engine", ref engineCue);
				}
			}
			else if (engineCue != null)
			{
				engineCue.Stop(AudioStopOptions.AsAuthored);
				engineCue = null;
			}

			// Example: at half HP, hpShade is 127.5 and casts to 127, so the underlay turns red
			// as HP falls.
			float hpShade = (HpAttribute.Amount/HpAttribute.FullAmount)*255;

			TextureItem underlay = ((TextureItem) Item).Underlay;
			if (underlay != null)
			{
				// Only green and blue are lowered, so red stays full as HP drops.
				underlay.TintColor.G = (byte) hpShade;
				underlay.TintColor.B = (byte) hpShade;
			}

			BuildingUpdate(elapsedTime);

			if (Cargo != null)
			{
				// Cargo is pinned to the cargo point and turns with the ship.
				Item.LocalToWorld(ref cargoPoint, out Cargo.Position);
				Cargo.Rotation = Item.Rotation;
			}

			targetingSystem.Update(elapsedTime);
			weaponSystem.Update(elapsedTime);
			// All the update routines before will set the velocity, then we are 
			// technically overriding his position in the following update routine based on his velocity
			drivingBehavior.Update(elapsedTime, steeringParameters);

			// The reaction is scaled by MaxSpeed to give the velocity used from the next frame on.
			Velocity.X = drivingBehavior.Reaction.X*steeringParameters.MaxSpeed;
			Velocity.Y = drivingBehavior.Reaction.Y*steeringParameters.MaxSpeed;
		}

		public override void Touch(RigidBody otherBody)
		{
			// Only projectiles from another faction count as hits.
			if (otherBody is Projectile && otherBody.Faction() != FactionAttribute.Faction)
			{
				audioManager.PlayCue("playerHit");
				rumble.RumbleHit(playerIndex);
				lastHitTimer.Restart();
			}
		}

		/// <summary>
		/// The driving and targeting overlays are drawn after the body, so they appear on top of
		/// it.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);

			drivingBehavior.Draw(spriteBatch);
			targetingSystem.Draw(spriteBatch);
		}
	}
}
