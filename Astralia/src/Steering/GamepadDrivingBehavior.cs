/*
 * Steers a ship with the left thumbstick. HandleInput stores the stick values, and Update turns
 * them into a target ahead of the ship before the base driving behavior runs. For example, a stick
 * at (1, 0), MaxSpeed 200 and the ship at (100, 100) give a target of (300, 100).
 */
#region Using Statements
using Toolkit;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Astralia.Physics;
using Toolkit.GameStates;
using Astralia.Gleed2D;
using Astralia.GameStates;

#endregion

namespace Astralia.Steering
{
    /// <summary>
    /// The steering behavior that makes a ship follow the left thumbstick.
    /// </summary>
    internal class GamepadDrivingBehavior : DrivingBehavior
    {
        private Vector2 thumbstick;
        private Vector2 thumbstickTarget;

        public GamepadDrivingBehavior(RigidBody body)
            : base(body)
        {
        }

        #region IDrivingBehavior Members

        public override void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            // controllingPlayer must have a value, because .Value on a null PlayerIndex? throws
            // InvalidOperationException.
            var state = input.CurrentGamePadStates[(int)controllingPlayer.Value];
            var ts = state.ThumbSticks.Left;

            thumbstick.X = ts.X;
            // Stick Y is positive when pushed up, while screen Y grows downward, so Y is negated.
            thumbstick.Y = -ts.Y;
        }

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            var position = Body.Item.Position;
            thumbstickTarget.X = position.X + thumbstick.X*steeringParameters.MaxSpeed;
            thumbstickTarget.Y = position.Y + thumbstick.Y*steeringParameters.MaxSpeed;

            Target = thumbstickTarget;

            base.Update(elapsedTime, steeringParameters);
        }

        #endregion
    }
}
