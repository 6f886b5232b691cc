/*
 * One formation slot: a position offset and a rotation in radians, as NextPosition returns it.
 */
using Microsoft.Xna.Framework;

namespace Astralia.Formations
{
    public struct FormationPositionInfo
    {
        public Vector2 Position;
        public float Rotation;

        public FormationPositionInfo(Vector2 position, float rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }
}
