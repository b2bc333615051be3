/*
 * Single-query contract that reports whether the implementer is fragilable.
 */
namespace SydaVio.Interfaces
{
    public interface IFragilable
    {
        bool IsFragilable();
    }
}
