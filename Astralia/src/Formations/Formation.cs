using System;
using Astralia.Gleed2D;

namespace Astralia.Formations
{
    /// <summary>
    /// Hands out member slots one at a time, as offsets in the leader's frame (+X forward) with
    /// the rotation the member's weapons should face.
    /// </summary>
    public abstract class Formation
    {
        public enum Orientation
        {
            Horizontal,
            Vertical,
        }

        /// <summary>
        /// The number of members the formation is laid out for.
        /// </summary>
        protected int Count { get; set; }

        /// <summary>
        /// Builds a squad formation from the item's "FormationType" (Line or Circle; Line when
        /// absent), "FormationSpacing" (100 when absent) and, for a circle, "FormationRadius"
        /// (150 when absent). The leader stays at the centre and is not given a slot.
        /// </summary>
        public static Formation CreateFormation(Item item)
        {
            string typeName = item.GetCustomProperty<string>("FormationType", FormationType.Line.ToString());
            var type = (FormationType) Enum.Parse(typeof (FormationType), typeName, true);
            float spacing = item.GetCustomProperty<float>("FormationSpacing", 100f);

            switch (type)
            {
                case FormationType.Circle:
                    return new CircleFormation(item.GetCustomProperty<float>("FormationRadius", 150f), 0, false);
                default:
                    return new CenteredLineFormation(Orientation.Horizontal, spacing);
            }
        }

        /// <summary>
        /// Lays the formation out afresh for count members; the next NextPosition is the first slot.
        /// </summary>
        public void Reset(int count)
        {
            Count = count;
            Reset();
        }

        public abstract FormationPositionInfo NextPosition();
        public abstract void Reset();
    }
}
