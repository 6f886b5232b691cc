/*
 * Sets up an EasyStorage save device for an XNA game: a shared device is added as a game
 * component, the player is prompted to pick storage, and on selection the device is kept in
 * SaveDevice and the optional callback runs.
 */
using System;

using Microsoft.Xna.Framework;

using EasyStorage;

namespace Toolkit
{
    public class Storage
    {
        public IAsyncSaveDevice SaveDevice;

        public Storage(Game game, Action deviceSelectedCallback)
        {
            Initialize(game, deviceSelectedCallback);
        }

        private void Initialize(Game game, Action deviceSelectedCallback)
        {
            // Only support English for this sample. More languages can be supported by
            // providing the strings in the Partner Portal and/or adding additional
            // entries below.
            EasyStorageSettings.SetSupportedLanguages(new Language[]
            {
                Language.English
            });
            SharedSaveDevice sharedSaveDevice = new SharedSaveDevice();
            game.Components.Add(sharedSaveDevice);
            // Assigned before any device is chosen, so SaveDevice is already non-null when the
            // constructor returns.
            this.SaveDevice = sharedSaveDevice;
            // Force keeps the player from going on without a device after cancelling or
            // disconnecting it.
            sharedSaveDevice.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            sharedSaveDevice.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            sharedSaveDevice.PromptForDevice();
            sharedSaveDevice.DeviceSelected += (s, e) =>
            {
                this.SaveDevice = (SaveDevice)s;
                // A null callback is allowed and is simply skipped.
                if (deviceSelectedCallback != null)
                    deviceSelectedCallback();
            };
        }
    }
}
