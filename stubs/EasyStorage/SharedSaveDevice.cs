// Stand-in for the EasyStorage library (not served by any registry): the save device that every
// player of the game shares.
namespace EasyStorage
{
    public sealed class SharedSaveDevice : SaveDevice
    {
        public SharedSaveDevice()
            : base(null)
        {
        }
    }
}
