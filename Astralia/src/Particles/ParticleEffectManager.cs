using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;
using System.IO;
using SpriteSheetRuntime;

using Toolkit;
using Astralia.Physics;

namespace Astralia.Particles
{
	/// <summary>
	/// Runs and draws active particle effects. Each type keeps a fixed pool made at registration,
	/// and spawns reuse inactive entries.
	/// </summary>
	public class ParticleEffectManager
	{
		private readonly ContentManager contentManager;
		public SpriteSheet SpriteSheet;

		private readonly BatchRemovalList<ParticleEffect> activeParticleEffects = new BatchRemovalList<ParticleEffect>(1024);

		private readonly Dictionary<ParticleEffectType, List<ParticleEffect>> particleEffectCache = new Dictionary<ParticleEffectType, List<ParticleEffect>>(1024);

		
		/// <summary>
		/// Initializes a new instance of the ParticleEffectManager class.
		/// </summary>
		/// <param name="contentManager">The game's <see cref="ContentManager"/>.</param>
		public ParticleEffectManager(ContentManager contentManager, SpriteSheet spriteSheet)
		{
			if (contentManager == null) throw new System.ArgumentNullException(nameof(contentManager));

			SpriteSheet = spriteSheet;
			this.contentManager = contentManager;
		} // ParticleEffectManager (ContentManager)


		/// <summary>
		/// Updates the manager.
		/// </summary>
		/// <param name="elapsedTime">The elapsed game time, in seconds.</param>
		public void Update(float elapsedTime)
		{
			// The count is taken before the loop; removals are queued and applied only after it
			// ends, so indexes stay valid.
			int actualCount = activeParticleEffects.Count;

			for (int index = 0; index < actualCount; index++)
			{
				ParticleEffect effect =  activeParticleEffects[index];

				if (effect.Active)
				{
					effect.Update(elapsedTime);
				}

				// Also an effect that a caller stopped at once, before this update.
				if (!effect.Active)
				{
					activeParticleEffects.QueuePendingRemoval(effect);
				}
			}

			activeParticleEffects.ApplyPendingRemovals();
		}
		public void StopAll()
		{
			for (int i = 0; i < activeParticleEffects.Count; i++)
			{
				ParticleEffect effect = activeParticleEffects[i];
				effect.Stop(true);
			}
			// Each effect is stopped before the list is cleared, so it reads as inactive and can
			// be spawned again.
			activeParticleEffects.Clear();
		}

		public virtual void Draw(SpriteBatch spriteBatch, BlendState blendMode)
		{
			int actualCount = activeParticleEffects.Count;

			for (int index = 0; index < actualCount; index++)
			{
				ParticleEffect effect = activeParticleEffects[index];

				if (effect.Active)
				{
					effect.Draw(spriteBatch, blendMode);
				}
			}
		}


		/// <summary>
		/// Forces a particle effect to play at a certain position.
		/// <para>This method assumes it's a Normal type <see cref="ParticleEffectType">ParticleEffect</see></para>
		/// </summary>
		/// <param name="position">The position to be used.</param>
		/// <param name="effectType">The type of <see cref="ParticleEffectType">ParticleEffect</see>.</param>
		/// <returns>The <see cref="ParticleEffect"/> corresponding to position, if available.</returns>
		public ParticleEffect SpawnEffect(ParticleEffectType effectType, Vector2 position)
		{
			return SpawnEffect(effectType, position, null, Vector2.Zero);
		}

		/// <summary>
		/// Tells a particle effect to spawn at a certain position on a <see cref="RigidBody"/> object.
		/// <para>This changes the particle effect to Custom particle type.</para>
		/// </summary>
		/// <param name="effectType">The type of <see cref="ParticleEffectType">ParticleEffect</see>.</param>
		/// <param name="gameplayObject">An object derived from RigidBody.</param>
		/// <param name="gameplayObjectOffset">An offset from said object, for accurate spawning positions.</param>
		/// <returns>The <see cref="ParticleEffect"/> corresponding to the gameplay object or offset, if available.</returns>
		public ParticleEffect SpawnEffect(ParticleEffectType effectType, RigidBody gameplayObject, Vector2 gameplayObjectOffset)
		{
			if (gameplayObject == null) throw new System.ArgumentNullException(nameof(gameplayObject));

			return SpawnEffect(effectType, gameplayObject.Item.Position, gameplayObject, gameplayObjectOffset);
		}

		/// <summary>
		/// Tells a particle effect to spawn at a certain position on a <see cref="RigidBody"/> object.
		/// <para>This changes the particle effect to Custom particle type.</para>
		/// </summary>
		/// <param name="position">The position to be used which might have been changed from the original effect.</param>
		/// <param name="effectType">The type of <see cref="ParticleEffectType">ParticleEffect</see>.</param>
		/// <param name="gameplayObject">An object derived from RigidBody.</param>
		/// <param name="gameplayObjectOffset">An offset from said object, for accurate spawning positions.</param>
		/// <returns>The <see cref="ParticleEffect"/> corresponding to the position, gameplay object or offset, if available.</returns>
		public ParticleEffect SpawnEffect(ParticleEffectType effectType, Vector2 position, RigidBody gameplayObject, Vector2 gameplayObjectOffset)
		{
			ParticleEffect spawnEffect = null;

			// An unregistered type has no pool, so the method returns null, the same as when the
			// pool is full.
			if (particleEffectCache.ContainsKey(effectType))
			{
				List<ParticleEffect> targetList = particleEffectCache[effectType];

				for (int i = 0; i < targetList.Count; i++)
				{
					if (!targetList[i].Active)
					{
						spawnEffect = targetList[i];
						break;
					}
				}

				// no free effects available to recycle
				if (spawnEffect == null)
				{
					// A full pool returns null and makes nothing new; callers must check for null.
					return null;
				}
			}

			if (spawnEffect != null)
			{
				// Reset comes before position and owner are set, so state from the effect's last
				// use does not carry over.
				spawnEffect.Reset();
				spawnEffect.GameplayObject = gameplayObject;
				spawnEffect.GameplayObjectOffset = gameplayObjectOffset;
				spawnEffect.Position = position;

				activeParticleEffects.Add(spawnEffect);
			}

			return spawnEffect;
		}


		/// <summary>
		/// Registers a new particle effect for quick use.
		/// </summary>
		/// <param name="effectType">String corresponding to particle effect.</param>
		/// <param name="filename">Filename of the particle effect's relative file.</param>
		/// <param name="initialCount">The total amount of clones of that effect to pre-cache.</param>
		public void RegisterParticleEffect(ParticleEffectType effectType, string filename, int initialCount)
		{
			// Registering the same type again is ignored, and the first pool size stays.
			if (!particleEffectCache.ContainsKey(effectType))
			{
				string fullPath = Path.Combine(contentManager.RootDirectory, filename);

				ParticleEffect initialEffect = ParticleEffect.Load(fullPath);
				initialEffect.Initialize(contentManager, SpriteSheet);
				initialEffect.Stop(true);

				particleEffectCache.Add(effectType, new List<ParticleEffect>());
				particleEffectCache[effectType].Add(initialEffect);

				// The loaded effect counts as the first entry, so there are always initialCount
				// entries, or exactly one when initialCount is 1 or less.
				for (int i = 1; i < initialCount; i++)
				{
					ParticleEffect cloneEffect = initialEffect.Clone();
					cloneEffect.Initialize(contentManager, SpriteSheet);
					cloneEffect.Stop(true);

					particleEffectCache[effectType].Add(cloneEffect);
				}
			}
		}

		/// <summary>
		/// Unregisters a particle effect and stops using it from the spawning pool.
		/// </summary>
		/// <param name="effectType">String corresponding to particle effect.</param>
		public void UnregisterParticleEffect(ParticleEffectType effectType)
		{
			if (particleEffectCache.ContainsKey(effectType))
			{
				for (int i = 0; i < particleEffectCache[effectType].Count; i++)
				{
					// Pooled effects are taken out of the active list before the pool is dropped,
					// so none keep drawing after unregistering.
					activeParticleEffects.Remove(particleEffectCache[effectType][i]);
				}

				particleEffectCache.Remove(effectType);
			}
		}
	} // ParticleEffectManager
} // Astralia.Particles
