/*
 * An event engine that starts itself on its first update and then runs as usual.
 */
namespace Astralia.Scripting
{
    public class NullTrigger : EventEngine
    {
        public override void Update(float elapsedTime)
        {
            if (!Started)
            {
                Start();
            }

            base.Update(elapsedTime);
        }
    }
}
