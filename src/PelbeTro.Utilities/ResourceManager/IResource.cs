/*
 * Read-only Priority and MemSize integers that implementers expose for resource management.
 */
namespace PelbeTro.Utilities.ResourceManager
{
    public interface IResource
    {
        int Priority { get; }
        int MemSize { get; }
    }
}
