/*
 * Produces formation slots along a line through the origin, spreading outward on both sides in
 * turn, with an optional slot at the origin itself. The constructor calls Reset, which picks the
 * step vector from the orientation and rewinds both side cursors, so calling Reset later restarts
 * the sequence from its first slot.
 */
using Microsoft.Xna.Framework;

namespace Astralia.Formations
{
    public class CenteredLineFormation : Formation
    {
        private Orientation orientation;
        private float spacing;
        private readonly bool includeCenter;
        private Vector2 currentSide1Position;
        private Vector2 currentSide2Position;
        private Vector2 step;
        /// <summary>
        /// Reset sets this true so the first toggle in NextPosition lands on the negative side.
        /// </summary>
        private bool sideFlag;
        /// <summary>
        /// Only compared with zero, to hand out the centre slot once per sequence.
        /// </summary>
        private int currentTotalCount;

        public CenteredLineFormation(Orientation orientation, float spacing) : this(orientation, spacing, false)
        {

        }
        public CenteredLineFormation(Orientation orientation, float spacing, bool includeCenter)
        {
            this.orientation = orientation;
            this.spacing = spacing;
            this.includeCenter = includeCenter;
            Reset();
        }

        /// <summary>
        /// Places positions alternately on each side of the centre, one step further out each time,
        /// starting with the negative side. With spacing 10: (0,-10), (0,10), (0,-20), (0,20). With
        /// includeCenter, the origin comes first.
        /// </summary>
        public override FormationPositionInfo NextPosition()
        {
            if (includeCenter && currentTotalCount == 0)
            {
                ++currentTotalCount;
                return new FormationPositionInfo(Vector2.Zero, 0);
            }

            sideFlag = !sideFlag;
            Vector2 position;
            if (sideFlag)
            {
                currentSide1Position += step;
                position = currentSide1Position;
            }
            else
            {
                currentSide2Position -= step;
                position = currentSide2Position;
            }
            ++currentTotalCount;
            return new FormationPositionInfo(position, 0);
        }

        public sealed override void Reset()
        {
            currentTotalCount = 0;
            currentSide1Position = Vector2.Zero;
            currentSide2Position = Vector2.Zero;
            sideFlag = true;
            // Horizontal steps along Y and Vertical along X; any other orientation keeps the
            // previous step, which is zero on first construction.
            if (orientation == Orientation.Horizontal)
            {
                step = new Vector2(0, spacing);
            }
            else if (orientation == Orientation.Vertical)
            {
                step = new Vector2(spacing, 0);
            }
        }
    }
}
