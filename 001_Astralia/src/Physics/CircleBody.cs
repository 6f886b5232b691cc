namespace Astralia.Physics
{
    public class CircleBody : RigidBody
    {
    }
}
