using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Physics
{
	/// <summary>
	/// We can call this a data structuring storing all of the critical information about a single point of collision
	/// </summary>
	public struct Contact
	{
		public readonly float Distance;
		public readonly RigidBody Body1;
		public readonly RigidBody Body2;
		public readonly Vector2 Normal;

		public Contact(RigidBody body1, RigidBody body2, Vector2 normal, float distance)
		{
			this.Body1 = body1;
			this.Body2 = body2;
			this.Normal = normal;
			this.Distance = distance;
		} // Contact ()
	} // Contact
} // Astralia.Physics
