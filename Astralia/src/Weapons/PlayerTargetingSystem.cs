/*
 * Picks and holds a lock-on target for the player. While attack (gamepad A or left mouse) is held
 * and nothing is locked, HandleInput gathers physics neighbours in range, keeps living bodies of
 * another faction inside a view cone, and locks the closest one. Update drops the lock when its
 * time runs out, when it moves too far away or, while attacking, when it dies, and it keeps the
 * cone sprites attached to the player. A toggle spends materia to start slow time with a narrower,
 * longer-reach cone. Draw shows the active cone and, around a locked target, corner markers and a
 * health bar.
 */
using System;
using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Toolkit;
using Toolkit.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TextureItem=Astralia.Gleed2D.TextureItem;
using Timer=Toolkit.Timer;
using Astralia.Attributes;


namespace Astralia.Weapons
{
    public class PlayerTargetingSystem : IFactionAware
    {
        /// <summary>
        /// Candidates from the latest scan; cleared and refilled on each scan, capacity 256 up
        /// front.
        /// </summary>
        public readonly List<RigidBody> Targets = new List<RigidBody>(256);
        private readonly IGameplay gameplay;
        private readonly TextureItem manualTargetingFov;
        private readonly float manualTargetingFovAngle;
        private readonly float manualTargetingFovRange;
        private readonly float maxTargetLockDistanceSquared;
        private readonly Player player;
        private readonly float slowTimeDuration;
        private readonly float slowTimeMateriaUse;
        /// <summary>
        /// Limits how long one lock lasts; restarted whenever a new target is locked.
        /// </summary>
        private readonly Timer targetTtlTimer;
        private readonly TextureItem targetingFov;
        private readonly float targetingFovAngle;

        private readonly float targetingFovRange;
        private readonly TextureItem targetingMarker;
        /// <summary>
        /// Raw neighbour results from the physics query, cleared before each scan and then filtered
        /// into Targets.
        /// </summary>
        private readonly List<RigidBody> tempListAllNeighbours = new List<RigidBody>(256);
        /// <summary>
        /// Set while attack is held; scanning and the dead-target check only happen while it is
        /// true.
        /// </summary>
        private bool activated;
        private RigidBody currentTarget;

        /// <summary>
        /// The cone currently used for scans: the wide values normally, the narrow ones while
        /// slow-time selection has paid for slow time.
        /// </summary>
        private float currentTargetingFovAngle;
        private float currentTargetingFovRange;
        private Vector2 manualTargetingFovOffset;
        /// <summary>
        /// Set by the slow-time toggle; Update clears it once the gameplay reports slow time is
        /// over.
        /// </summary>
        private bool slowTimeSelectionMode;
        /// <summary>
        /// Scratch corner point reused by both marker and health bar drawing.
        /// </summary>
        private Vector2 targetCorner;
        private Vector2 targetingFovOffset;
        private readonly Item playerItem;

        /// <summary>
        /// Scratch offset for the distance check in Update; only its squared length is used, so its
        /// direction does not matter.
        /// </summary>
        private Vector2 toTarget;

        public PlayerTargetingSystem(Player player, TextureItem manualTargetingFov,
            Vector2 manualTargetingFovOffset, TextureItem targetingFov, Vector2 targetingFovOffset,
            TextureItem targetingMarker)
        {
            this.player = player;
            Active = true;
            gameplay = player.Item.Layer.Level.Gameplay;
            this.manualTargetingFov = manualTargetingFov;
            this.manualTargetingFovOffset = manualTargetingFovOffset;
            this.targetingFov = targetingFov;
            this.targetingFovOffset = targetingFovOffset;
            this.targetingMarker = targetingMarker;
            // Places the narrow cone sprite at the offset turned into world space from the player
            // item, and faces it the way the player does.
            player.Item.LocalToWorld(ref manualTargetingFovOffset, out manualTargetingFov.Position);
            manualTargetingFov.Rotation = player.Item.Rotation;
            // Angles are full cone widths; the scan compares against half of them, so 80 degrees
            // means 40 on each side of the player's facing.
            targetingFovAngle = MathHelper.ToRadians(80f);
            // Reach is the sprite's scaled width plus 20 percent: a 200-pixel-wide texture at
            // scale 1 gives 240.
            targetingFovRange = targetingFov.TextureSourceRectangle.Width*targetingFov.Scale.X*1.2f;
            manualTargetingFovAngle = MathHelper.ToRadians(20f);
            manualTargetingFovRange = manualTargetingFov.TextureSourceRectangle.Width*manualTargetingFov.Scale.X*1.2f;
            currentTargetingFovRange = targetingFovRange;
            currentTargetingFovAngle = targetingFovAngle;
            FactionAttribute = new FactionAttribute(player.Item);
            activated = false;
            float maxTargetLockTime = player.Item.CustomProperties.GetCustomProperty<float>("MaxTargetLockTime");
            float maxTargetLockDistance =
                player.Item.CustomProperties.GetCustomProperty<float>("MaxTargetLockDistance");
            // Stored squared so Update can compare squared lengths with no square root: a lock
            // distance of 300 becomes 90000.
            maxTargetLockDistanceSquared = maxTargetLockDistance*maxTargetLockDistance;
            targetTtlTimer = new Timer(maxTargetLockTime, false);
            // Slow time lasts 5 and costs 10 materia per activation.
            slowTimeDuration = 5f;
            slowTimeMateriaUse = 10f;
            playerItem = this.player.Item;
        }

        public bool Active { get; set; }

        public RigidBody CurrentTarget
        {
            get { return currentTarget; }
        }

        public FactionAttribute FactionAttribute { get; private set; }

        public void Update(float elapsedTime)
        {
            // Runs even when inactive, so the selection mode ends together with slow time however
            // slow time was stopped.
            if (slowTimeSelectionMode && !gameplay.IsSlowTime) slowTimeSelectionMode = false;
            if (!Active)
                return;
            // The lock timer only ticks while a target is held.
            if (currentTarget != null)
            {
                targetTtlTimer.Update(elapsedTime);
                if (targetTtlTimer.IsReady) currentTarget = null;
            }

            if (currentTarget != null)
            {
                toTarget.X = playerItem.Position.X - currentTarget.Item.Position.X;
                toTarget.Y = playerItem.Position.Y - currentTarget.Item.Position.Y;
                float lengthSquared = toTarget.LengthSquared();
                // A target farther than the lock distance is dropped, which lets the next scan in
                // HandleInput pick a new one.
                if (lengthSquared > maxTargetLockDistanceSquared) currentTarget = null;
            }

            // The cone sprites follow the player before the activated check, so they stay placed
            // even while attack is not held.
            playerItem.LocalToWorld(ref manualTargetingFovOffset, out manualTargetingFov.Position);
            manualTargetingFov.Rotation = playerItem.Rotation;
            playerItem.LocalToWorld(ref targetingFovOffset, out targetingFov.Position);
            targetingFov.Rotation = playerItem.Rotation;

            if (!activated)
                return;

            // Dead targets are only dropped while attack is held; otherwise the lock lasts until
            // it times out, goes out of range or attack is released.
            if (currentTarget != null && ((IHpAware) currentTarget).HpAttribute.Dead) currentTarget = null;
        }

        /// <summary>
        /// Accepts a body only when its controller is both faction-aware and HP-aware and its
        /// faction differs from the player's.
        /// </summary>
        private bool TargetsFilter(RigidBody n)
        {
            var factionAware = n.Item.Controller as IFactionAware;
            var hpAware = n.Item.Controller as IHpAware;
            if (factionAware == null || hpAware == null)
                return false;
            return FactionAttribute.Faction != n.Item.Controller.Faction();
        }

        public void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            // While the HUD takes input, no targeting input is read at all, including button
            // releases.
            if (gameplay.HudHasInput)
                return;

            PlayerIndex playerIndex = default(PlayerIndex);
            GamePadState gamePadState = input.CurrentGamePadStates[(int) controllingPlayer.Value];
            GamePadState lastGamePadState = input.LastGamePadStates[(int) controllingPlayer.Value];

            // Holding attack ends slow-time selection at once: the wide cone comes back and slow
            // time stops, so the next scan uses the wide cone.
            if (gamePadState.IsButtonDown(Buttons.A) ||
                input.CurrentMouseState.LeftButton == ButtonState.Pressed)
            {
                activated = true;
                if (slowTimeSelectionMode)
                {
                    currentTargetingFovRange = targetingFovRange;
                    currentTargetingFovAngle = targetingFovAngle;
                    gameplay.StopSlowTime();
                    slowTimeSelectionMode = false;
                }
            }
            else if ((lastGamePadState.IsButtonDown(Buttons.A) && gamePadState.IsButtonUp(Buttons.A))
                     ||
                     (input.LastMouseState.LeftButton == ButtonState.Pressed &&
                      input.CurrentMouseState.LeftButton == ButtonState.Released))
            {
                activated = false;
                currentTarget = null;
            }


            // A new X press, right click or either Shift toggles selection mode and always clears
            // the current lock.
            if (input.IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex) ||
                input.IsNewRightMouseClick() ||
                input.IsNewKeyPress(Keys.RightShift, controllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.LeftShift, controllingPlayer, out playerIndex))
            {
                currentTarget = null;
                slowTimeSelectionMode = !slowTimeSelectionMode;
                if (!slowTimeSelectionMode)
                {
                    currentTargetingFovRange = targetingFovRange;
                    currentTargetingFovAngle = targetingFovAngle;
                    gameplay.StopSlowTime();
                }
                else if (slowTimeSelectionMode && player.MateriaAttribute.Amount >= slowTimeMateriaUse)
                {
                    player.MateriaAttribute.Amount -= slowTimeMateriaUse;
                    currentTargetingFovRange = manualTargetingFovRange;
                    currentTargetingFovAngle = manualTargetingFovAngle;
                    gameplay.StartSlowTime(slowTimeDuration);
                }
            }


            // Also clears the lock when both inputs are up but no release edge was seen above, for
            // example when the release came while the HUD had input.
            if (activated && gamePadState.IsButtonUp(Buttons.A) &&
                input.CurrentMouseState.LeftButton == ButtonState.Released)
            {
                activated = false;
                currentTarget = null;
            }

            // Scans only when no target is held, so a locked target is kept until Update or a
            // release drops it.
            if (activated && currentTarget == null)
            {
                Targets.Clear();
                tempListAllNeighbours.Clear();
                ((IWorldPhysics) player.Item.Gameplay.World.Controller).GetNeighbours(player.Item.Position,
                    currentTargetingFovRange, null, tempListAllNeighbours);

                for (int i = 0, count = tempListAllNeighbours.Count; i < count; i++)
                {
                    RigidBody n = tempListAllNeighbours[i];
                    if (TargetsFilter(n))
                    {
                        Vector2 toNeighbour = n.Item.Position - player.Item.Position;
                        float angle = toNeighbour.GetAngle();
                        float deltaAnglePlayerDir = ToolkitMath.WrapAngle(angle - player.Item.Rotation);
                        float distance = toNeighbour.Length();
                        // With the player facing 0 and a neighbour at 0.6 radians (about 34
                        // degrees), it passes the wide cone's 40-degree half-width but not the
                        // narrow cone's 10.
                        if (distance < currentTargetingFovRange && Math.Abs(deltaAnglePlayerDir) < currentTargetingFovAngle/2f)
                            Targets.Add(n);
                    }
                }
                if (Targets.Count > 0)
                {
                    // The closest of the candidates is locked and its lock time starts from the
                    // full duration.
                    currentTarget = Tools.GetClosestItem(Targets, player.Item.Position);
                    targetTtlTimer.Restart();
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!Active)
                return;
            // The narrow cone is shown for the whole selection mode; the wide cone only while
            // searching with nothing locked.
            if (slowTimeSelectionMode)
            {
                manualTargetingFov.Draw(spriteBatch);
            }
            else if (activated && currentTarget == null)
            {
                targetingFov.Draw(spriteBatch);
            }
            #region Target Lock Marker

            if (currentTarget != null)
            {
                DrawTargetMarker(spriteBatch, currentTarget);
                DrawTargetHealthBar(spriteBatch, currentTarget);
            }

            #endregion
        }

        private void DrawTargetHealthBar(SpriteBatch spriteBatch, RigidBody target)
        {
            // The bar sits 8 above the top of a box 1.2 times the target's radius: radius 50 gives
            // r = 60, a 120-wide red bar, and 30 of 100 HP paints 36 of it green.
            float radius = target.Item.Radius*1.2f;
            Vector2 pos = target.Item.Position;
            targetCorner.X = pos.X - radius;
            targetCorner.Y = pos.Y - radius - 8f;
            spriteBatch.DrawLine(targetCorner, 2*radius, 0, Color.Red, 8f);
            float hpLevel = target.Hp()/target.FullHp()*2f*radius;
            spriteBatch.DrawLine(targetCorner, hpLevel, 0, Color.Green, 8f);
        }

        /// <summary>
        /// Draws the marker at the four corners of a box 1.2 times the target's radius, turned 0,
        /// 90, 270 and 180 degrees for top-left, top-right, bottom-left and bottom-right.
        /// </summary>
        private void DrawTargetMarker(SpriteBatch spriteBatch, RigidBody target)
        {
            float radius = target.Item.Radius*1.2f;
            Vector2 pos = target.Item.Position;
            targetCorner.X = pos.X - radius;
            targetCorner.Y = pos.Y - radius;
            // With a level sprite sheet the marker is cut from the sheet by its source rectangle;
            // otherwise its own texture is drawn whole.
            if (player.Item.Layer.Level.SpriteSheet != null)
            {
                spriteBatch.Draw(player.Item.Layer.Level.SpriteSheet.Texture, targetCorner,
                    targetingMarker.TextureSourceRectangle,
                    targetingMarker.TintColor, 0,
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            else
            {
                spriteBatch.Draw(targetingMarker.texture, targetCorner, null,
                    targetingMarker.TintColor, 0,
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            targetCorner.X = pos.X + radius;
            targetCorner.Y = pos.Y - radius;
            if (player.Item.Layer.Level.SpriteSheet != null)
            {
                spriteBatch.Draw(player.Item.Layer.Level.SpriteSheet.Texture, targetCorner,
                    targetingMarker.TextureSourceRectangle,
                    targetingMarker.TintColor, MathHelper.PiOver2,
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            else
            {
                spriteBatch.Draw(targetingMarker.texture, targetCorner, null,
                    targetingMarker.TintColor, MathHelper.PiOver2,
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            targetCorner.X = pos.X - radius;
            targetCorner.Y = pos.Y + radius;
            if (player.Item.Layer.Level.SpriteSheet != null)
            {
                spriteBatch.Draw(player.Item.Layer.Level.SpriteSheet.Texture, targetCorner,
                    targetingMarker.TextureSourceRectangle,
                    targetingMarker.TintColor, MathHelper.ToRadians(270f),
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            else
            {
                spriteBatch.Draw(targetingMarker.texture, targetCorner, null,
                    targetingMarker.TintColor, MathHelper.ToRadians(270f),
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            targetCorner.X = pos.X + radius;
            targetCorner.Y = pos.Y + radius;
            if (player.Item.Layer.Level.SpriteSheet != null)
            {
                spriteBatch.Draw(player.Item.Layer.Level.SpriteSheet.Texture, targetCorner,
                    targetingMarker.TextureSourceRectangle,
                    targetingMarker.TintColor, MathHelper.Pi,
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
            else
            {
                spriteBatch.Draw(targetingMarker.texture, targetCorner, null,
                    targetingMarker.TintColor, MathHelper.Pi,
                    targetingMarker.Origin, 1.0f, SpriteEffects.None, 0.0f);
            }
        }
    }
}
