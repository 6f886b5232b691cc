/*
 * Script that, when run, sets the item named by the "Item" custom property active. If
 * HasSpawnEffect is set (default false), it also spawns a MediumSpawn particle effect on that item
 * and plays the mediumSpawn cue.
 */
using Astralia.Ai;
using Astralia.Particles;
using Astralia.Physics;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;

namespace Astralia.Scripts
{
    /// <summary>
    /// This script activates an inactive item (with possible delay).
    /// </summary>
    public sealed class ActivateItem : Scripting.Script
    {
		Item inactiveItem;
		bool hasSpawnEffect;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            inactiveItem = Item.GetCustomProperty<Item>("Item");
            hasSpawnEffect = Item.GetCustomProperty<bool>("HasSpawnEffect", false);
        }

        public override void Run(float elapsedTime)
        {
            inactiveItem.Active = true;

            if (hasSpawnEffect)
            {
                // The target's Controller must be a RigidBody; the effect may be null, and the cue
                // plays either way.
                var effect = Item.Gameplay.ParticleEffectManager.SpawnEffect(ParticleEffectType.MediumSpawn, (RigidBody)inactiveItem.Controller, Vector2.Zero);
                if (effect != null)
                {
                    effect.GenerateForStaticObjects = true;
                }
                Item.Gameplay.AudioManager.PlayCue("mediumSpawn");
            }
        }
    }
}
