/*
 * Pairs an IDataLoader with an untyped parameter in one mutable object.
 */
namespace PelbeTro.Utilities
{
    public class ResourceRequest
    {
        public IDataLoader DataLoader;
        public object param;
    }
}
