using System;
using Microsoft.Xna.Framework;

namespace Astralia.Formations
{
    /// <summary>
    /// Places members in a circle around a center point.
    /// </summary>
    internal class CircleFormation : Formation
    {
        private readonly float radius;
        private readonly bool includeCenter;
        private float currentAngle;
        private float step;

        /// <summary>
        /// Creates a new instance of the <see cref="CircleFormation"/> class.
        /// </summary>
        public CircleFormation(float radius, int count, bool includeCenter)
        {
            this.radius = radius;
            this.includeCenter = includeCenter;
            Count = count;
            // Without the centre, one fewer member is placed on the ring.
            if (!includeCenter)
            {
                Count--;
            }

            Reset();
        }

        #region Overriden members of Formation

        public override FormationPositionInfo NextPosition()
        {
            // Positions are offsets from the formation centre, and the angle is returned so
            // members can face outward.
            float x = (float) (Math.Cos(currentAngle) * radius);
            float y = (float) (Math.Sin(currentAngle) * radius);

            var vector = new Vector2(x, y);

            var info = new FormationPositionInfo(vector, currentAngle);

            currentAngle += step;

            return info;
        }

        public sealed override void Reset()
        {
            // With fewer than 3 slots the first member starts straight down the Y axis (pi/2)
            // rather than at angle 0.
            if (Count < 3)
            {
                currentAngle = MathHelper.PiOver2;
            }
            else
            {
                currentAngle = 0f;
            }

            // Even spacing round the full circle, e.g. Count 4 gives steps of pi/2. Count 0 makes
            // the step infinite.
            step = MathHelper.TwoPi/Count;
        }

        #endregion
    }
}
