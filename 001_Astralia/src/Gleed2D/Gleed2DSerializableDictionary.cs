using System;
using System.Collections.Generic;

namespace Astralia.Gleed2D
{
    public class Gleed2DSerializableDictionary : Dictionary<string, CustomProperty>
    {
        public T GetCustomProperty<T>(string name) { throw new NotImplementedException(); }
        public T GetCustomProperty<T>(string name, T defaultValue) { throw new NotImplementedException(); }
        public bool TryGetCustomProperty<T>(string name, out T value) { throw new NotImplementedException(); }
        public bool TryGetCustomProperty<T>(string name, out T value, T defaultValue) { throw new NotImplementedException(); }
        public void SetCustomProperty(string name, object value) { throw new NotImplementedException(); }
        public void RestoreItemAssociations(Level level) { throw new NotImplementedException(); }
    }
}
