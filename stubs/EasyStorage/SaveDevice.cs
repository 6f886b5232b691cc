// Stand-in for the EasyStorage library (not served by any registry): a save device on the local
// disk. Containers are folders and files are files under the user's local data folder
// ($XDG_DATA_HOME or ~/.local/share on Linux, %LOCALAPPDATA% on Windows), in a folder named after
// the game.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// A device is chosen when Update serves a prompt that PromptForDevice queued; DeviceSelected
    /// is raised there, within that Update call. Until then IsReady is false.
    /// </summary>
    public abstract class SaveDevice : GameComponent, IAsyncSaveDevice
    {
        private bool promptQueued;
        private string folder;

        protected SaveDevice(Game game)
            : base(game)
        {
        }

        public event EventHandler DeviceSelected;

        /// <summary>
        /// Never raised: the local data folder is chosen without asking.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled { add { } remove { } }

        /// <summary>
        /// Never raised: the local data folder cannot be unplugged.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected { add { } remove { } }

        public bool IsReady
        {
            get { return folder != null; }
        }

        public void PromptForDevice()
        {
            promptQueued = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (promptQueued)
            {
                promptQueued = false;
                // Create: a new user account may not have the local data folder yet.
                string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                                             Environment.SpecialFolderOption.Create);
                folder = Path.Combine(localData, typeof(SaveDevice).Assembly.GetName().Name);
                if (DeviceSelected != null)
                {
                    DeviceSelected(this, EventArgs.Empty);
                }
            }
            base.Update(gameTime);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(GetPath(containerName, fileName));
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(GetPath(containerName, fileName)))
            {
                loadAction(stream);
            }
        }

        /// <summary>
        /// Writes what saveAction gives to the file before it returns.
        /// </summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string path = GetPath(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                saveAction(stream);
            }
        }

        private string GetPath(string containerName, string fileName)
        {
            return Path.Combine(folder, containerName, fileName);
        }
    }
}
