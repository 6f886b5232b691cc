/*
 * Types implementing this return a copy of themselves, typed as object.
 */
namespace Toolkit
{
    public interface ICopiable
    {
        object Copy();
    }
}
