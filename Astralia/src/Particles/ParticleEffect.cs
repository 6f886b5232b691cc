using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Particles
{
    /// <summary>
    /// A particle effect read from a file under Content/Particles: a <c>ParticleEffect</c>
    /// element holding one <c>Emitter</c> element per stream of particles. The manager keeps
    /// clones of it in a pool and restarts one with Reset for each spawn.
    /// </summary>
    /// <remarks>
    /// The effect sits at Position, or, when it follows a GameplayObject, at the body's position
    /// plus GameplayObjectOffset turned by the body's rotation; an emitter's Direction is then
    /// taken relative to the body's heading. A following effect streams by the distance it moved,
    /// unless GenerateForStaticObjects is set, which makes it stream by time even while the body
    /// stands still.
    /// </remarks>
    public class ParticleEffect
    {
        private readonly List<ParticleEmitter> emitters = new List<ParticleEmitter>();
        private bool active;
        private bool firstUpdate;
        private Vector2 previousPosition;

        public static ParticleEffect Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var effect = new ParticleEffect();
            foreach (XElement element in root.Elements("Emitter"))
            {
                effect.emitters.Add(ParticleEmitter.FromXml(element));
            }
            return effect;
        }

        /// <summary>
        /// A copy of the definition, stopped and with no particles; Initialize it before use.
        /// </summary>
        public ParticleEffect Clone()
        {
            var clone = new ParticleEffect();
            for (int i = 0; i < emitters.Count; i++)
            {
                clone.emitters.Add(emitters[i].Clone());
            }
            return clone;
        }

        /// <summary>
        /// Looks up each emitter's sprite in the sheet; an unknown sprite name throws.
        /// </summary>
        public void Initialize(ContentManager content, SpriteSheetRuntime.SpriteSheet spriteSheet)
        {
            for (int i = 0; i < emitters.Count; i++)
            {
                emitters[i].Initialize(spriteSheet);
            }
        }

        public bool Active
        {
            get { return active; }
        }

        public bool GenerateForStaticObjects { get; set; }
        public Physics.RigidBody GameplayObject { get; set; }
        public Vector2 GameplayObjectOffset { get; set; }
        public Vector2 Position { get; set; }

        /// <summary>
        /// Starts the effect over with no particles; the bursts go off at the next Update, where
        /// the effect then is. Following and GenerateForStaticObjects are cleared.
        /// </summary>
        public void Reset()
        {
            active = true;
            firstUpdate = true;
            GenerateForStaticObjects = false;
            GameplayObject = null;
            GameplayObjectOffset = Vector2.Zero;
            for (int i = 0; i < emitters.Count; i++)
            {
                emitters[i].Reset();
            }
        }

        /// <summary>
        /// Immediately: removes every particle and turns the effect inactive at once. Otherwise
        /// it only stops emitting; the effect stays active until an Update finds its last
        /// particle gone, so the manager sees it end and takes it off its list.
        /// </summary>
        public void Stop(bool immediately)
        {
            for (int i = 0; i < emitters.Count; i++)
            {
                if (immediately) emitters[i].Kill();
                else emitters[i].StopEmitting();
            }
            if (immediately) active = false;
        }

        public void Update(float elapsedTime)
        {
            if (!active) return;

            float heading = 0;
            if (GameplayObject != null)
            {
                Vector2 offset = GameplayObjectOffset;
                Vector2 position;
                GameplayObject.Item.LocalToWorld(ref offset, out position);
                Position = position;
                heading = GameplayObject.Item.Rotation;
            }
            if (firstUpdate)
            {
                firstUpdate = false;
                previousPosition = Position;
            }

            bool byDistance = GameplayObject != null && !GenerateForStaticObjects;
            bool alive = false;
            for (int i = 0; i < emitters.Count; i++)
            {
                emitters[i].Update(elapsedTime, previousPosition, Position, heading, byDistance);
                alive |= emitters[i].Alive;
            }
            previousPosition = Position;
            active = alive;
        }

        public void Draw(SpriteBatch spriteBatch, BlendState blendMode)
        {
            for (int i = 0; i < emitters.Count; i++)
            {
                emitters[i].Draw(spriteBatch, blendMode);
            }
        }
    }
}
