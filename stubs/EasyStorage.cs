using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language { English = 5 }
    public static class EasyStorageSettings
    {
        public static void SetSupportedLanguages(params Language[] languages) { throw new NotImplementedException(); }
    }
    public enum SaveDeviceEventResponse { Force = 2 }
    public class SaveDeviceEventArgs : EventArgs { public SaveDeviceEventResponse Response { get; set; } }
    public delegate void FileAction(Stream stream);
    public interface ISaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void Load(string containerName, string fileName, FileAction loadAction);
    }
    public interface IAsyncSaveDevice : ISaveDevice
    {
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
    }
    public abstract class SaveDevice : GameComponent, IAsyncSaveDevice
    {
        protected SaveDevice(Game game) : base(game) { }
        public bool IsReady { get { throw new NotImplementedException(); } }
        public bool FileExists(string containerName, string fileName) { throw new NotImplementedException(); }
        public void Load(string containerName, string fileName, FileAction loadAction) { throw new NotImplementedException(); }
        public void SaveAsync(string containerName, string fileName, FileAction saveAction) { throw new NotImplementedException(); }
        public void PromptForDevice() { throw new NotImplementedException(); }
        public event EventHandler DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
    }
    public sealed class SharedSaveDevice : SaveDevice
    {
        public SharedSaveDevice() : base(null) { }
    }
}
