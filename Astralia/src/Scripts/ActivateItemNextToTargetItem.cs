/*
 * When run, activates the item named by "Item" and moves it to the position of "TargetItem". If
 * "HasSpawnEffect" is set, it also spawns a medium spawn particle effect on the activated item and
 * plays the matching sound cue.
 */
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Astralia.Particles;
using Astralia.Scripting;


namespace Astralia.Scripts
{
    public sealed class ActivateItemNextToTargetItem : Script
    {
        private Item inactiveItem;
        private bool hasSpawnEffect;
        private Item targetItem;
        
        
        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            inactiveItem = Item.GetCustomProperty<Item>("Item");
            targetItem = Item.GetCustomProperty<Item>("TargetItem");
            // Defaults to false when the property is absent.
            hasSpawnEffect = Item.GetCustomProperty("HasSpawnEffect", false);
        }

        public override void Run(float elapsedTime)
        {
            inactiveItem.Active = true;
            inactiveItem.Position = targetItem.Position;
            
            if (hasSpawnEffect)
            {
                // The activated item's controller must be a RigidBody, or the cast throws.
                // SpawnEffect may return null, which is why the flag assignment is guarded; the
                // sound cue still plays in that case.
                ParticleEffect effect = Item.Gameplay.ParticleEffectManager.SpawnEffect(
                    ParticleEffectType.MediumSpawn, (RigidBody)inactiveItem.Controller, Vector2.Zero);
                if (effect != null)
                    effect.GenerateForStaticObjects = true;

                Item.Gameplay.AudioManager.PlayCue("mediumSpawn");
            }
        }
        
    }
}
