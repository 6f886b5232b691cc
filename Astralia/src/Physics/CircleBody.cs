using System;
using System.Collections.Generic;

namespace Astralia.Physics
{
    /// <summary>
    /// A round body of the item's radius; by default a Ship that collides with everything.
    /// </summary>
    public class CircleBody : RigidBody
    {
        public CircleBody() : base(CollisionCategory.Ship, CollisionCategory.All)
        {
        }

        internal override void GenerateContacts(RigidBody otherBody, List<Contact> result)
        {
            var circle = otherBody as CircleBody;
            if (circle != null)
            {
                ContactMath.CircleCircleContact(this, circle, result);
                return;
            }

            var wall = otherBody as WallBody;
            if (wall != null)
            {
                ContactMath.CirclePathContact(this, wall, result);
                return;
            }

            throw new Exception("Unknown body type " + otherBody);
        }
    }
}
