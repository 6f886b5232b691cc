/*
 * Holds one particle's state and advances it by one step: the velocity is updated from the
 * acceleration first, and the position then moves with the new velocity. For example, an
 * acceleration of 10 over 0.5 seconds from rest gives a velocity of 5 and moves the particle by
 * 2.5. Scale cannot go below zero, and opacity stays between 0 and 1.
 */
using Microsoft.Xna.Framework;
using Toolkit;


namespace Astralia.Particles
{
    
    public class Particle
    {
        public float TimeRemaining;
        public Vector2 Acceleration;
        public Vector2 Position;
        public float Rotation;
        public float Scale = 1;
        public float Opacity = 1;

        public Vector2 Velocity;

        public void Update(float elapsedTime, float angularVelocity, float scaleDeltaPerSecond, float opacityDeltaPerSecond)
        {
            Velocity.X += Acceleration.X*elapsedTime;
            Velocity.Y += Acceleration.Y*elapsedTime;
            Position.X += Velocity.X*elapsedTime;
            Position.Y += Velocity.Y*elapsedTime;
            Rotation += angularVelocity*elapsedTime;
            Scale += scaleDeltaPerSecond*elapsedTime;
            if (Scale < 0) Scale = 0;
            Opacity = MathHelper.Clamp(Opacity + opacityDeltaPerSecond*elapsedTime, 0, 1);
        }
    }
}
