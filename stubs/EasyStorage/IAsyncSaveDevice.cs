// Stand-in for the EasyStorage library (not served by any registry): a place where the game keeps
// its files, in named containers.
using System.IO;

namespace EasyStorage
{
    /// <summary>
    /// Reads a file from, or writes a file to, the stream it is given.
    /// </summary>
    public delegate void FileAction(Stream stream);

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }

        bool FileExists(string containerName, string fileName);

        void Load(string containerName, string fileName, FileAction loadAction);

        void SaveAsync(string containerName, string fileName, FileAction saveAction);
    }
}
