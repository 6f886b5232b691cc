using System;
using System.Collections.Generic;

namespace Toolkit
{
    public class SerializableCfSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
        public void Put(TKey key, TValue value) { throw new NotImplementedException(); }
    }
}
