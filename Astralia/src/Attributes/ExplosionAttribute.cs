/*
 * Reads an item's explosion settings (particle effect type, sound cue, and whether it has a
 * ripple) once at construction. StartEffect later plays whichever of them are set at the item's
 * current position.
 */
using Astralia.Controllers;
using Astralia.Particles;
using Microsoft.Xna.Framework;
using Toolkit;
using Toolkit.PostProcess;

namespace Astralia.Attributes
{
    public sealed class ExplosionAttribute
    {
        private readonly IItemController controller;
        private readonly bool explosionHasShockwave;
        private readonly string explosionSound;
        private ParticleEffectType? explosionEffectType;

        public ExplosionAttribute(IItemController controller)
        {
            this.controller = controller;
            var type = controller.Item.CustomProperties.GetCustomProperty<string>("ExplosionType");
            explosionSound = controller.Item.CustomProperties.GetCustomProperty<string>("ExplosionSound");
            explosionHasShockwave = controller.Item.CustomProperties.GetCustomProperty<bool>("ExplosionHasRipple", false);

            if (type != null)
            {
                // The name is matched case-insensitively. A name that is not a ParticleEffectType
                // member makes Enum.Parse throw.
                explosionEffectType = (ParticleEffectType) System.Enum.Parse(typeof (ParticleEffectType), type, true);
            }
        }

        public void StartEffect()
        {
            if (explosionEffectType != null)
            {
                controller.Item.Gameplay.ParticleEffectManager.SpawnEffect(explosionEffectType.Value, controller.Item.Position);
            }

            if (explosionSound != null)
            {
                // When a sound is set, the controller must implement IAudioEmitter, or this cast
                // throws.
                controller.Item.Layer.Level.Gameplay.AudioManager.PlayCue(explosionSound, (IAudioEmitter) controller);
            }

            if (explosionHasShockwave)
            {
                // A null result from the pool skips the shockwave; the particles and sound still
                // play.
                var e = ShockwaveEffect.Pool.Fetch();
                if (e != null)
                {
                    var camMatrix = controller.Item.Gameplay.Camera.GetTransformationMatrix();
                    // The world position is turned into screen space with the camera matrix before
                    // it is handed to the post-process effect.
                    e.Position = Vector2.Transform(controller.Item.Position, camMatrix);
                    e.Duration = 0.5f;
                    e.Start();
                    controller.Item.Gameplay.PostProcessComponent.AddEffect(e);
                }
            }           
        }
    }
}
