namespace Toolkit
{
    /// <summary>
    /// A reusable filter object: subclasses keep their own state between calls, so queries that
    /// run every frame allocate no delegates.
    /// </summary>
    public abstract class Predicate1<T>
    {
        public abstract bool Invoke(T item);
    }
}
