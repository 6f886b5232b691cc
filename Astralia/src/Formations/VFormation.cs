/*
 * Gives out the slot offsets and rotations of a V formation one at a time, relative to the leader
 * at the origin. Reset clears the progress. NextPosition then advances one of the two arms in turn
 * by the spacing step, until the base class's Count slots have been returned. An optional center
 * slot at the origin comes first and counts as one of those slots.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Formations
{
    public class VFormation : Formation
    {
        private readonly float xspacing;
        private readonly float yspacing;
        private readonly bool includeCenter;
        private Vector2 currentSide1Position = Vector2.Zero;
        private Vector2 currentSide2Position = Vector2.Zero;
        private bool sideFlag;
        private Vector2 step;
        private int currentTotalCount;

        public VFormation(float xspacing, float yspacing, bool includeCenter)
        {
            this.xspacing = xspacing;
            this.yspacing = yspacing;
            this.includeCenter = includeCenter;
            Reset();
        }

        public override FormationPositionInfo NextPosition()
        {
            // The caller has to reset the formation with a new count before it asks for more slots
            // than Count.
            if (currentTotalCount == Count)
                throw new System.Exception("Formation already complete. Reset?");

            // With includeCenter, the first slot is the leader's own position and counts as one.
            if (includeCenter && currentTotalCount == 0)
            {
                currentTotalCount++;
                return new FormationPositionInfo(Vector2.Zero, 0.0f);
            }

            // Slots alternate between the two arms, each one step further out. For example, a
            // spacing of (50, 30) gives (50,30), (50,-30), (100,60) and so on.
            sideFlag = !sideFlag;
            FormationPositionInfo fi = default(FormationPositionInfo);
            if(sideFlag)
            {
                currentSide1Position.X += step.X;
                currentSide1Position.Y -= step.Y;
                fi.Position = currentSide1Position;
                // The rotation faces along the perpendicular of the slot offset; the other arm
                // adds π, which makes the two arms mirror each other.
                fi.Rotation = Vector2Ext.GetAngle(Vector2Ext.Perpendicular(fi.Position)); 
            }
            else
            {
                currentSide2Position.X += step.X;
                currentSide2Position.Y += step.Y;
                fi.Position = currentSide2Position;
                fi.Rotation = MathHelper.Pi + Vector2Ext.GetAngle(Vector2Ext.Perpendicular(fi.Position));
            }
            currentTotalCount++;
            return fi;
        }


        /// <summary>
        /// Sealed because the constructor calls it, and it sets the step back from the stored
        /// spacing.
        /// </summary>
        public sealed override void Reset()
        {
            currentTotalCount = 0;
            currentSide1Position = Vector2.Zero;
            currentSide2Position = Vector2.Zero;
            sideFlag = true;
            step = new Vector2(xspacing, yspacing);
        }
    }
}
