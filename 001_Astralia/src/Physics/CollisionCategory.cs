using System;

namespace Astralia.Physics
{
    [Flags]
    public enum CollisionCategory
    {
        None = 0,
    }
}
