using System.Collections.Generic;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Particles;
using Astralia.Physics;
using Microsoft.Xna.Framework;

namespace Astralia.Attributes
{
    /// <summary>
    /// Reads the trail particle type ("TrailType") and the emitter points ("TrailPoint0",
    /// "TrailPoint1", ..., items in the body's local space; the body's origin when there are none)
    /// from item properties, and runs one trail effect per point behind the body.
    /// </summary>
    public sealed class TrailAttribute
    {
        private readonly RigidBody body;
        private readonly ParticleEffectType? trailEffectType;
        private readonly List<Vector2> trailPoints = new List<Vector2>();
        private readonly List<ParticleEffect> trailEffects = new List<ParticleEffect>();

        /// <summary>
        /// The controller must be a RigidBody, which the trail follows.
        /// </summary>
        public TrailAttribute(IItemController controller)
        {
            body = (RigidBody) controller;
            var type = controller.Item.CustomProperties.GetCustomProperty<string>("TrailType");

            if (type != null)
            {
                // Case-insensitive parse; a name that matches no ParticleEffectType throws here at
                // construction time.
                trailEffectType = (ParticleEffectType) System.Enum.Parse(typeof (ParticleEffectType), type, true);
            }

            for (int i = 0; controller.Item.CustomProperties.ContainsKey("TrailPoint" + i); i++)
            {
                trailPoints.Add(controller.Item.GetCustomProperty<Item>("TrailPoint" + i).Position);
            }
            if (trailPoints.Count == 0)
            {
                trailPoints.Add(Vector2.Zero);
            }
        }

        /// <summary>
        /// Spawns the trails unless they already run. Does nothing while the item is not on a
        /// layer of a running level (pooled items are built inside the prototype level); a full
        /// pool leaves that point without a trail until the next call.
        /// </summary>
        public void StartEffects()
        {
            if (trailEffectType == null) return;

            // Effects taken back by the manager (they ended, or were stopped with the level) may
            // since serve another body.
            trailEffects.RemoveAll(effect => !effect.Active || effect.GameplayObject != body);
            if (trailEffects.Count > 0) return;

            Item item = body.Item;
            if (item.Layer == null || item.Layer.Level == null || item.Gameplay == null) return;

            for (int i = 0; i < trailPoints.Count; i++)
            {
                ParticleEffect effect = item.Gameplay.ParticleEffectManager.SpawnEffect(trailEffectType.Value, body, trailPoints[i]);
                if (effect != null)
                {
                    trailEffects.Add(effect);
                }
            }
        }

        /// <summary>
        /// Stops emitting; the particles already out fade as usual.
        /// </summary>
        public void StopEffects()
        {
            for (int i = 0; i < trailEffects.Count; i++)
            {
                ParticleEffect effect = trailEffects[i];
                if (effect.Active && effect.GameplayObject == body)
                {
                    effect.Stop(false);
                }
            }
            trailEffects.Clear();
        }
    }
}
