/*
 * A continuous beam weapon run as an item controller. StartFiring records a target and starts the
 * firing sound, and Update then does the beam work each frame while firing is set. Each frame it
 * drains the owner's materia, aims from the spawn point's world position, and scans every world
 * item for an active rigid body of another faction that the beam segment touches. The nearest such
 * body shortens the beam, loses hit points scaled by armor, and gets a burn effect at the beam's
 * end. Draw stretches the ray texture from the level's sprite sheet along the beam.
 */
using System;
using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Particles;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using CollisionMath = Toolkit.CollisionMath;

namespace Astralia.Weapons
{
    public sealed class Raygun : ItemController, IWeapon, IFactionAware, IMateriaCostAware
    {
        #region Properties
        public MateriaCostAttribute MateriaCostAttribute { get; private set; }
        public FactionAttribute FactionAttribute { get; private set; }
        public bool Apply3D { get; set; }
        public WeaponSystem WeaponSystem { get; set; }
        public float DamageMultiplier { get; set; }
        /// <summary>
        /// Must implement IMateriaAware, because CanFire and Update cast it to read and drain
        /// materia.
        /// </summary>
        public RigidBody Owner { get; set; }
        public Vector2 MountPoint { get; set; }
        public bool IsTargetingSystemAware { get; private set; }
        public string WeaponType { get; private set; }
        #endregion

        #region Fields
        private float angle;
        private string armorHitType;
        private ParticleEffect beamBurnEffect;
        /// <summary>
        /// Length actually drawn and used for the burn effect: the full rayLength with no hit, the
        /// hit distance (at least 30) with a hit, and 0 after StopFiring.
        /// </summary>
        private float currentRayLength;
        private float damagePerSecond;
        /// <summary>
        /// Set when the frame's materia was paid and cleared when it was not; StopFiring leaves it
        /// set, so a stopped ray is drawn with zero length.
        /// </summary>
        private bool drawRay;
        private bool firing;
        private string firingSoundEffect;
        private Vector2 rayCurrentEndPosition;
        private Vector2 rayCurrentStartPosition;
        private float rayLength;
        private Vector2 raySpawnPoint;
        private TextureItem rayTextureItem;
        private float rayWidth;
        private Cue soundEffectCue;
        private RigidBody target;
        /// <summary>
        /// Reused each frame for the vector from the ray start to a candidate's centre.
        /// </summary>
        private Vector2 tempToNeighbour;
        #endregion

        #region Public Methods
        public void StartFiring(RigidBody targetBody)
        {
            firing = true;
            target = targetBody;

            // A cue already held means the sound is running, so repeated calls only change the
            // target.
            if (soundEffectCue != null) return;
            if (Apply3D) soundEffectCue = Item.Gameplay.AudioManager.PlayCue(firingSoundEffect, Owner);
            else Item.Gameplay.AudioManager.PlayCue(firingSoundEffect, ref soundEffectCue);
        }

        public void StopFiring()
        {
            firing = false;
            // A zero length makes Draw's horizontal scale zero, which hides the ray even though
            // drawRay stays true.
            currentRayLength = 0;

            // The cue reference is dropped only if the cue was still playing; otherwise it is
            // kept.
            if (soundEffectCue != null && !soundEffectCue.IsDisposed && soundEffectCue.IsPlaying)
            {
                soundEffectCue.Stop(AudioStopOptions.AsAuthored);
                soundEffectCue = null;
            }

            if (beamBurnEffect != null)
            {
                beamBurnEffect.Stop(false);
                beamBurnEffect = null;
            }
        }

        public bool CanFire
        {
            get
            {
                MateriaAttribute materiaAttribute = ((IMateriaAware)Owner).MateriaAttribute;
                // Requires more materia than three times the per-second cost over one 1/60-second
                // frame, so a cost of 10 needs more than 0.5.
                return materiaAttribute.Amount > MateriaCostAttribute.Amount * (1f / 60f) * 3f;
            }
        }

        public void ForceReady()
        {
        }

        public void ForceRestart()
        {
        }
        #endregion

        #region Lifetime Methods
        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            Apply3D = true;
            AlwaysDraw = true;

            bool recolor =  Item.GetCustomProperty("Recolor", false);
            FactionAttribute = new FactionAttribute(Item, recolor);
            MateriaCostAttribute = new MateriaCostAttribute(Item);
            // Only the spawn item's Position is kept. It is read once as a local offset, which
            // Update converts to world space each frame.
            raySpawnPoint = Item.CustomProperties.GetCustomProperty<Item>("RaySpawnPoint").Position;
            // Draw uses this item's source rectangle and Color against the level sprite sheet's
            // texture, so the ray needs a level that has a sprite sheet.
            rayTextureItem = Item.CustomProperties.GetCustomProperty<TextureItem>("RayTexture");
            rayWidth = Item.CustomProperties.GetCustomProperty<float>("RayWidth");
            rayLength = Item.CustomProperties.GetCustomProperty<float>("RayLength");
            armorHitType = Item.CustomProperties.GetCustomProperty<string>("ArmorHitType");
            damagePerSecond = Item.CustomProperties.GetCustomProperty<float>("DamagePerSecond");
            IsTargetingSystemAware = Item.CustomProperties.GetCustomProperty("IsTargetingSystemAware", true);

            firingSoundEffect = Item.CustomProperties.GetCustomProperty<string>("FiringSoundEffect");
            // The weapon type is the name of the layer given as the "Prototype" property.
            WeaponType = Item.CustomProperties.GetCustomProperty<Layer>("Prototype").Name;

            currentRayLength = rayLength;
            firing = false;
        }

        public override void Update(float elapsedTime)
        {
            #region Prevent Unused Sound Effect
            // When not firing or detached, stop the sound and burn effect, leave drawRay as it is,
            // and skip all beam work.
            if (!firing || Item.Layer == null)
            {
                if (soundEffectCue != null && !soundEffectCue.IsDisposed && soundEffectCue.IsPlaying)
                {
                    soundEffectCue.Stop(AudioStopOptions.AsAuthored);
                    soundEffectCue = null;
                }

                if (beamBurnEffect != null)
                {
                    beamBurnEffect.Stop(false);
                    beamBurnEffect = null;
                }

                return;
            }
            #endregion

            #region Raygun Firing Logic
            MateriaAttribute materiaAttribute = ((IMateriaAware)Owner).MateriaAttribute;
            // The drain is three times the cost per second, so a cost of 10 over a 0.02 s frame
            // takes 0.6.
            float materiaCost = MateriaCostAttribute.Amount * elapsedTime * 3f;

            // If the frame cannot be paid in full, nothing is taken; the sound and burn effect
            // stop and the ray is hidden.
            if (materiaAttribute.Amount >= materiaCost)
            {
                materiaAttribute.Amount -= materiaCost;
                drawRay = true;

                if (soundEffectCue == null)
                {
                    if (Apply3D) soundEffectCue = Item.Gameplay.AudioManager.PlayCue(firingSoundEffect, Owner);
                    else Item.Gameplay.AudioManager.PlayCue(firingSoundEffect, ref soundEffectCue);
                }
            }
            else
            {
                if (soundEffectCue != null && !soundEffectCue.IsDisposed && soundEffectCue.IsPlaying)
                {
                    soundEffectCue.Stop(AudioStopOptions.AsAuthored);
                    soundEffectCue = null;
                }

                if (beamBurnEffect != null)
                {
                    beamBurnEffect.Stop(false);
                    beamBurnEffect = null;
                }
                
                drawRay = false;
                return;
            }
            #endregion

            #region Ray Position Calculations
            Item.LocalToWorld(ref raySpawnPoint, out rayCurrentStartPosition);

            // With a target, the beam points from its own start at the target's centre; otherwise
            // it follows the item's rotation.
            if (target == null) angle = Item.Rotation;
            else angle = (target.Item.Position - rayCurrentStartPosition).GetAngle();

            currentRayLength = rayLength;
            // The end point is the start plus the direction at full length, so start (0, 0), angle
            // 0 and length 200 give (200, 0).
            rayCurrentEndPosition.X = rayCurrentStartPosition.X + (float) FastTrig.Cos(angle) * currentRayLength;
            rayCurrentEndPosition.Y = rayCurrentStartPosition.Y + (float) FastTrig.Sin(angle) * currentRayLength;
            #endregion

            #region Collision Detection
            float minDist = float.MaxValue;
            Contact? contact = null;
            // Every world item is checked each frame.
            List<Item> items = Owner.Item.Gameplay.World.Items;

            for (int i = 0, count = items.Count; i < count; i++)
            {
                Item neighbour = items[i];

                if (!neighbour.Active) continue;

                RigidBody neighbourBody = neighbour.Controller as RigidBody;
                if (neighbourBody == null) continue;

                IFactionAware factionAware = neighbourBody as IFactionAware;
                if (factionAware == null) continue;

                Faction faction = factionAware.FactionAttribute.Faction;
                // Bodies with no faction, and bodies of this weapon's own faction, are never hit.
                if (faction == null || faction == FactionAttribute.Faction) continue;

                tempToNeighbour.X = neighbourBody.Item.Position.X - rayCurrentStartPosition.X;
                tempToNeighbour.Y = neighbourBody.Item.Position.Y - rayCurrentStartPosition.Y;

                // Cheap reject: a body whose centre is rayLength or farther from the start is
                // skipped, even if its edge reaches the beam.
                if (tempToNeighbour.LengthSquared() >= currentRayLength * currentRayLength) continue;

                CollisionMath.CircleLineCollisionResult result = new CollisionMath.CircleLineCollisionResult();

                #region CircleLineCollision
                // Inline circle-versus-segment test, worked relative to the ray start.
                float radius = neighbourBody.Item.Radius;
                Vector2 center = Vector2.Zero;
                Vector2 lineEnd = Vector2.Zero;

                center.X = neighbourBody.Item.Position.X - rayCurrentStartPosition.X;
                center.Y = neighbourBody.Item.Position.Y - rayCurrentStartPosition.Y;
                lineEnd.X = rayCurrentEndPosition.X - rayCurrentStartPosition.X;
                lineEnd.Y = rayCurrentEndPosition.Y - rayCurrentStartPosition.Y;

                float radiusSquared;
                float lineMagnitudeSquared = lineEnd.LengthSquared();

                // A zero-length beam never collides, which also keeps the division below from
                // dividing by zero.
                if (lineMagnitudeSquared <= 0)
                {
                    result.Collision = false;
                }
                else
                {
                    #region CPU Optimization
                    float centerDotLineEnd;
                    float unitDot;
                    float distSquared;
                    Vector2 temp = Vector2.Zero;

                    Vector2.Dot(ref center, ref lineEnd, out centerDotLineEnd);
                    // unitDot is the projection of the centre onto the beam as a fraction of its
                    // length, clamped to 0..1 so the closest point stays on the segment. For start
                    // (0, 0), end (200, 0) and a body at (100, 10): 20000 / 40000 = 0.5, giving
                    // closest point (100, 0).
                    unitDot = centerDotLineEnd / lineMagnitudeSquared;
                    if (unitDot < 0.0f) unitDot = 0;
                    else if (unitDot > 1) unitDot = 1;

                    result.Point.X = rayCurrentStartPosition.X + unitDot * lineEnd.X;
                    result.Point.Y = rayCurrentStartPosition.Y + unitDot * lineEnd.Y;
                    result.Normal.X = neighbourBody.Item.Position.X - result.Point.X;
                    result.Normal.Y = neighbourBody.Item.Position.Y - result.Point.Y;

                    // It is a hit when the closest point lies within the radius. With radius 20,
                    // 10² = 100 ≤ 400, giving unit Normal (0, 1) and Distance 20 − 10 = 10, the
                    // depth of the beam inside the circle.
                    distSquared = result.Normal.LengthSquared();
                    radiusSquared = radius * radius;
                    if (distSquared > radiusSquared)
                    {
                        result.Collision = false;
                    }
                    else
                    {
                        result.Normal.Normalize();
                        temp.X = neighbourBody.Item.Position.X - result.Point.X;
                        temp.Y = neighbourBody.Item.Position.Y - result.Point.Y;
                        result.Distance = radius - temp.Length();
                        result.Collision = true;
                    }
                    #endregion
                }

                #endregion

                if (!result.Collision) continue;

                // Centre distance minus depth approximates where the beam enters the body: √(100²
                // + 10²) − 10 ≈ 90.5. Only a strictly nearer body replaces the current one, so
                // ties keep the first found.
                float distance = tempToNeighbour.Length() - result.Distance;
                if (distance >= minDist) continue;

                minDist = distance;
                // Body1 is the body that takes damage below.
                contact = new Contact(neighbourBody, null, result.Normal, result.Distance);
            }

            // With no hit, the beam keeps its full length and does no damage; only the burn effect
            // stops.
            if (contact == null)
            {
                if (beamBurnEffect != null)
                {
                    beamBurnEffect.Stop(false);
                    beamBurnEffect = null;
                }

                return;
            }
            #endregion

            #region Distance Cutoff
            // The beam ends at the hit but is never shorter than 30, so the example's 90.5 stays
            // and 12 would become 30.
            currentRayLength = minDist;

            if (currentRayLength < 30)
            {
                currentRayLength = 30;
            }
            #endregion

            #region Apply Damage
            // Damage is damagePerSecond × DamageMultiplier × elapsed × (1 − armor), with armor
            // looked up by armorHitType: 50 × 1 × 0.02 × (1 − 0.25) = 0.75 hit points. The hit
            // body must implement IArmorAware and IHpAware, or the casts throw.
            float armor;
            RigidBody hit = contact.Value.Body1;

            ((IArmorAware)hit).ArmorAttribute.Armor.TryGetValue(armorHitType, out armor);
            ((IHpAware)hit).HpAttribute.Amount -= damagePerSecond * DamageMultiplier * elapsedTime * (1 - armor);
            #endregion

            #region Beam Burn Effect
            // The effect is spawned once and reused while the contact lasts; the second check
            // covers SpawnEffect returning null.
            if (beamBurnEffect == null) beamBurnEffect = Item.Gameplay.ParticleEffectManager.SpawnEffect(ParticleEffectType.RayContactBurn, Vector2.Zero);
            // Moved each frame to the beam's end, currentRayLength from the start along angle.
            if (beamBurnEffect != null) beamBurnEffect.Position = rayCurrentStartPosition + angle.CreateVector2(currentRayLength);
            #endregion
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn when drawRay is false or the item has no layer.
            if (!drawRay || Item.Layer == null) return;
            // Stretches the source to fit the beam: a 32×8 source with length 90.5 and width 12
            // gives a scale of about (2.83, 1.5).
            Vector2 scale = new Vector2(currentRayLength / rayTextureItem.TextureSourceRectangle.Width, rayWidth / rayTextureItem.TextureSourceRectangle.Height);
            // The origin sits at the left edge, half height, so the beam starts at
            // rayCurrentStartPosition, is centred across its width, and turns about that point by
            // angle.
            spriteBatch.Draw(Item.Layer.Level.SpriteSheet.Texture, rayCurrentStartPosition, rayTextureItem.TextureSourceRectangle, rayTextureItem.Color, angle, new Vector2(0, rayTextureItem.TextureSourceRectangle.Height / 2.0f), scale, SpriteEffects.None, 0);
        }
        #endregion
    }
}
