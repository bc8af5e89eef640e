/*
 * Contract for loading from an untyped object; implementers decide which types they accept.
 */
namespace PelbeTro.Utilities
{
    public interface IDataLoader
    {
        void Load(object o);
    }
}
