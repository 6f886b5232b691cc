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
            // When includeCenter is false, one of the Count members (the leader) stays at the
            // centre, so one fewer is placed on the ring.
            int ringCount = includeCenter ? Count : Count - 1;

            // With fewer than 3 slots the first member starts straight down the Y axis (pi/2)
            // rather than at angle 0.
            if (ringCount < 3)
            {
                currentAngle = MathHelper.PiOver2;
            }
            else
            {
                currentAngle = 0f;
            }

            // Even spacing round the full circle, e.g. 4 ring slots give steps of pi/2. No ring
            // slot makes the step infinite.
            step = MathHelper.TwoPi/ringCount;
        }

        #endregion
    }
}
