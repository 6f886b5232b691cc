using System;

namespace Astralia.Physics
{
    /// <summary>
    /// Kinds of body for collision filtering. Level data names them in the "CollisionCategories"
    /// and "CollidesWith" properties, e.g. "Ship, Structure".
    /// </summary>
    [Flags]
    public enum CollisionCategory
    {
        None = 0,
        Ship = 1,
        Wall = 2,
        Structure = 4,
        Pickup = 8,
        Bullet = 16,
        All = Ship | Wall | Structure | Pickup | Bullet,
    }
}
