/*
 * Declares access to an object's materia cost attribute.
 */
namespace Astralia.Ai
{
    using Astralia.Attributes;

    public interface IMateriaCostAware
    {
        MateriaCostAttribute MateriaCostAttribute { get; }
    }
}
