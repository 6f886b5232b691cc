/*
 * Base for steering behaviours bound to one rigid body: each Update computes a steering force into
 * the public Reaction vector, which the base version resets to zero. Draw does nothing by default.
 */
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Steering
{
    public abstract class Behavior
    {
        protected readonly RigidBody Body;

        public Vector2 Reaction;

        protected Behavior(RigidBody body)
        {
            Body = body;
        }

        public virtual void Update(
            float elapsedTime,
            SteeringParameters steeringParameters)
        {
            Reaction = Vector2.Zero;
        }

        public virtual void Draw(
            SpriteBatch spriteBatch)
        {
        }

        public static Vector2 SumBehaviors(
            RigidBody body,
            params Behavior[] behavior)
        {
            return Vector2.Zero;
        }
    }
}
