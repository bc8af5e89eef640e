/*
 * Contract with two parameterless void operations, Reload and CleanUp, defined by implementers.
 */
namespace PelbeTro.Utilities
{
    public interface ICleanUp
    {
        void Reload();
        void CleanUp();
    }
}
