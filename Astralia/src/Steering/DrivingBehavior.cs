/*
 * Steering base for driven bodies: HandleInput is left to subclasses, and Update turns the body
 * toward Target and pushes it along the way. Rotation happens only beyond DrivingRotateRange and
 * thrust only from DrivingMoveRange, both read from the body's item, and nothing is steered within
 * ArriveTolerance or without a target.
 */
using System.Xml.Serialization;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;

namespace Astralia.Steering
{
    public abstract class DrivingBehavior : Behavior
    {
        private readonly float drivingMoveRange;
        private readonly float drivingRotateRange;
        protected Vector2 SteeringDirection;
        /// <summary>
        /// Null means no destination; Update then returns right after the base update without
        /// steering.
        /// </summary>
        protected Vector2? Target;

        protected DrivingBehavior(RigidBody body)
            : base(body)
        {
            drivingMoveRange = body.Item.GetCustomProperty<float>("DrivingMoveRange");
            drivingRotateRange = body.Item.GetCustomProperty<float>("DrivingRotateRange");
        }

        public abstract void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime);

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            base.Update(elapsedTime, steeringParameters);

            if (!Target.HasValue)
            {
                return;
            }

            SteeringDirection = Target.Value - Body.Item.Position;
            float dist = SteeringDirection.Length();

            if (dist > steeringParameters.ArriveTolerance)
            {
                if (dist > drivingRotateRange)
                {
                    float desiredRotation = (float) FastTrig.Atan2(SteeringDirection.Y, SteeringDirection.X);
                    float rotation = Body.Item.Rotation;

                    float maxTurnTweakedByTime = elapsedTime*steeringParameters.MaxTurnRate;
                    // The angle difference is wrapped into -π..π so the turn takes the short way;
                    // e.g. a desired 3.0 and a current -3.0 give 6.0, wrapped to about -0.28.
                    float deltaRotation = desiredRotation - rotation;
                    while (deltaRotation < -MathHelper.Pi)
                    {
                        deltaRotation += MathHelper.TwoPi;
                    }
                    while (deltaRotation > MathHelper.Pi)
                    {
                        deltaRotation -= MathHelper.TwoPi;
                    }
                    // Caps the turn at MaxTurnRate per second, e.g. 3 rad/s over 0.016 s allows
                    // 0.048 rad, then wraps the resulting rotation back into -π..π.
                    deltaRotation = MathHelper.Clamp(deltaRotation, -maxTurnTweakedByTime, maxTurnTweakedByTime);
                    float targetRotation = rotation + deltaRotation;
                    while (targetRotation < -MathHelper.Pi)
                    {
                        targetRotation += MathHelper.TwoPi;
                    }
                    while (targetRotation > MathHelper.Pi)
                    {
                        targetRotation -= MathHelper.TwoPi;
                    }
                    Body.Item.Rotation = targetRotation;
                }

                if (dist >= drivingMoveRange)
                {
                    // The direction is normalized in place, so the force is SeekWeight along the
                    // unit direction scaled by percent, which is derived from dist against the
                    // 0-to-StoppingDistance range.
                    Vector2.Normalize(ref SteeringDirection, out SteeringDirection);
                    float percent = ToolkitMath.Normalize(dist, 0, steeringParameters.StoppingDistance, 0, 1);
                    Reaction.X = steeringParameters.SeekWeight*SteeringDirection.X*percent;
                    Reaction.Y = steeringParameters.SeekWeight*SteeringDirection.Y*percent;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
