namespace Astralia.Physics
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Toolkit;

    /// <summary>
    /// Represents the world physics view.
    /// It is used by other game components to retrieve near ships etc.
    /// </summary>
    public interface IWorldPhysics
    {
        /// <summary>
        /// Retrieves a list of objects that intersect the specified axis aligned bounding box.
        /// </summary>
        /// <param name="aabb">The axis aligned bounding box rectangle.</param>
        /// <param name="result">The results list, previous list items are cleared.</param>
        void GetNeighbours(Rectangle aabb, List<RigidBody> result);

        /// <summary>
        /// Gets the spatial hash keys of the specified rigid body object.
        /// </summary>
        /// <param name="body">The rigidbody.</param>
        /// <returns>The spatial hash keys.</returns>
        List<long> GetSpatialHashKeys(RigidBody body);

        /// <summary>
        /// Gets a list of neighbours inside a given FOV (field-of-view).
        /// </summary>
        /// <param name="position">The position of the source rigidbody.</param>
        /// <param name="fovRange">The FOV range.</param>
        /// <param name="filter">The entities predicate.</param>
        /// <param name="result">The resulting list.</param>
        void GetNeighbours(Vector2 position, float fovRange, Predicate1<RigidBody> filter, List<RigidBody> result);
    }
}
