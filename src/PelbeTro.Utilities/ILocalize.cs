/*
 * Maps an input string to a localized string; the mapping is up to the implementer.
 */
namespace PelbeTro.Utilities
{
    public interface ILocalize
    {
        string Localize(string s);
    }
}
