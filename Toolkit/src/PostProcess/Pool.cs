using System.Collections.Generic;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// Objects made once and handed out again: Fetch gives a free one, or null when none is left.
    /// </summary>
    public class Pool<T> where T : class
    {
        private readonly Stack<T> free = new Stack<T>();

        public T Fetch()
        {
            return free.Count > 0 ? free.Pop() : null;
        }

        public void Release(T item)
        {
            free.Push(item);
        }
    }
}
