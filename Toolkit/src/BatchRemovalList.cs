using System.Collections.Generic;

namespace Toolkit
{
    /// <summary>
    /// A list whose removals can be queued while it is being iterated and applied afterwards in
    /// one batch.
    /// </summary>
    public class BatchRemovalList<T> : List<T>
    {
        private readonly List<T> pendingRemovals = new List<T>();

        public BatchRemovalList(int capacity)
            : base(capacity)
        {
        }

        public void QueuePendingRemoval(T item)
        {
            pendingRemovals.Add(item);
        }

        public void ApplyPendingRemovals()
        {
            for (int i = 0; i < pendingRemovals.Count; i++)
            {
                Remove(pendingRemovals[i]);
            }
            pendingRemovals.Clear();
        }
    }
}
