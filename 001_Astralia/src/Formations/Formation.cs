using System;

namespace Astralia.Formations
{
    public abstract class Formation
    {
        public enum Orientation
        {
            Horizontal,
            Vertical,
        }

        protected int Count { get; set; }
        public static Formation CreateFormation(Gleed2D.Item item) { throw new NotImplementedException(); }
        public void Reset(int count) { throw new NotImplementedException(); }
        public abstract FormationPositionInfo NextPosition();
        public abstract void Reset();
    }
}
