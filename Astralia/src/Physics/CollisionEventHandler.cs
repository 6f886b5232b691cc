namespace Astralia.Physics
{
    /// <summary>
    /// Represents a contact delegate handler.
    /// </summary>
    /// <param name="b1">The rigid body object 1.</param>
    /// <param name="b2">The rigid body object 2.</param>
    /// <returns><c>True</c> to continue processing collisions, otherwise <c>False</c>.</returns>
    public delegate bool CollisionEventHandler(RigidBody b1, RigidBody b2);
}
