using System.Collections.Generic;
using Astralia.Physics;

namespace Astralia.Tests.Physics
{
    /// <summary>
    /// A circle body that remembers what touched it.
    /// </summary>
    public class RecordingBody : CircleBody
    {
        public readonly List<RigidBody> Touched = new List<RigidBody>();

        public override void Touch(RigidBody otherBody)
        {
            Touched.Add(otherBody);
        }
    }
}
