using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Particles
{
    public class ParticleEffect
    {
        public static ParticleEffect Load(string path) { throw new NotImplementedException(); }
        public ParticleEffect Clone() { throw new NotImplementedException(); }
        public void Initialize(ContentManager content, SpriteSheetRuntime.SpriteSheet spriteSheet) { throw new NotImplementedException(); }
        public bool Active { get { throw new NotImplementedException(); } }
        public bool GenerateForStaticObjects { get; set; }
        public Physics.RigidBody GameplayObject { get; set; }
        public Vector2 GameplayObjectOffset { get; set; }
        public Vector2 Position { get; set; }
        public void Reset() { throw new NotImplementedException(); }
        public void Stop(bool immediately) { throw new NotImplementedException(); }
        public void Update(float elapsedTime) { throw new NotImplementedException(); }
        public void Draw(SpriteBatch spriteBatch, BlendState blendMode) { throw new NotImplementedException(); }
    }
}
