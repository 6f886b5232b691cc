using System.IO;
using System.Xml.Serialization;

namespace Toolkit
{
    /// <summary>
    /// Holds a value that is saved to and loaded from a stream as XML.
    /// </summary>
    public class XmlStoreable<T>
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public XmlStoreable(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// The name of the file the value is kept in; the stream the caller opens for it is given
        /// to Save and Load.
        /// </summary>
        public string FileName { get; private set; }

        public T Data;

        public void Save(Stream stream)
        {
            serializer.Serialize(stream, Data);
        }

        public void Load(Stream stream)
        {
            Data = (T) serializer.Deserialize(stream);
        }
    }
}
