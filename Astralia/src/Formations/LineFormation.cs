/*
 * Gives formation slots along a straight line, one spacing further from the origin on each call;
 * Reset starts the line again from zero.
 */
using Microsoft.Xna.Framework;


namespace Astralia.Formations
{
    public class LineFormation : Formation
    {
        readonly Orientation orientation;
        readonly float spacing;

        Vector2 currentPosition;
        Vector2 step;


        /// <summary>
        /// Reset runs here so step is set before the first NextPosition call.
        /// </summary>
        public LineFormation(Orientation orientation, float spacing)
        {
            this.orientation = orientation;
            this.spacing = spacing;

            Reset();
        }


        public override FormationPositionInfo NextPosition()
        {
            // The step is applied before returning, so the first slot is one spacing behind the
            // origin: vertical with spacing 30 gives (0,-30), then (0,-60).
            currentPosition -= step;
            return new FormationPositionInfo(currentPosition, 0);
        }

        public sealed override void Reset()
        {
            currentPosition = Vector2.Zero;

            // For any other orientation, step keeps its previous value.
            if (orientation == Orientation.Vertical)
                step = new Vector2(0, spacing);
            else if (orientation == Orientation.Horizontal)
                step = new Vector2(spacing, 0);
        }
    }
}
