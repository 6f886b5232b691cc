// Stand-in for the EasyStorage library (not served by any registry): what a handler answers when
// the device choice is cancelled or the device goes away.
using System;

namespace EasyStorage
{
    public enum SaveDeviceEventResponse
    {
        Force = 2
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }
}
