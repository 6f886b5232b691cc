/*
 * Steers a body away from an optional target point once it comes within FleeDistance. Update turns
 * the body toward the escape direction by at most MaxTurnRate per unit of elapsed time. It returns
 * a reaction along the body's new facing, so the body curves away instead of reversing at once.
 */
namespace Astralia.Steering
{
    using System;

    using Astralia.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Toolkit;

    public class FleeBehavior : Behavior
    {
        #region Constants and Fields
        /// <summary>
        /// Point to flee from; null leaves the behaviour idle.
        /// </summary>
        public Vector2? Target;
        #endregion

        #region Constructors and Destructors

        public FleeBehavior(RigidBody body) : base(body)
        {

        }

        #endregion

        #region Public Methods

        public override void Draw(SpriteBatch spriteBatch)
        {
        }

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            base.Update(elapsedTime, steeringParameters);

            // Without a target the Reaction stays at the zero the base Update gave it.
            if (!this.Target.HasValue) return;
            Vector2 awayFromTarget = Body.Item.Position - Target.Value;
            float distance = awayFromTarget.Length();

            if (distance < steeringParameters.FleeDistance && 
                Vector2.Dot(Vector2Ext.CreateVector2(Body.Item.Rotation, 1f), awayFromTarget / distance) >= -Math.PI / 2)
            {
                Vector2.Normalize(ref awayFromTarget, out awayFromTarget);
                // The reaction's length is FleeWeight times the distance mapped by
                // ToolkitMath.Normalize with ranges 0..StoppingDistance and 0..1, times MaxSpeed.
                // Its direction is the turned facing, not awayFromTarget itself.
                var cappedDistance = ToolkitMath.Normalize(distance, 0f, steeringParameters.StoppingDistance, 0f, 1f);
                Vector2 desiredReaction = steeringParameters.FleeWeight * awayFromTarget * cappedDistance;

                // get change in orientation
                Body.Item.Rotation = ToolkitMath.ChangeAngle(Body.Item.Rotation, Vector2Ext.GetAngle(awayFromTarget), elapsedTime * steeringParameters.MaxTurnRate);

                // generate my forward vector
                var forward = Vector2Ext.CreateVector2(Body.Item.Rotation, 1f);

                // give back my reaction
                this.Reaction = forward * (desiredReaction.Length() * steeringParameters.MaxSpeed);
            }
        }

        #endregion
    }
}
