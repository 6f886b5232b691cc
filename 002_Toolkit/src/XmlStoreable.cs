using System;
using System.IO;

namespace Toolkit
{
    public class XmlStoreable<T>
    {
        public XmlStoreable(string fileName)
        {
        }

        public T Data;

        public void Save(Stream stream) { throw new NotImplementedException(); }

        public void Load(Stream stream) { throw new NotImplementedException(); }
    }
}
