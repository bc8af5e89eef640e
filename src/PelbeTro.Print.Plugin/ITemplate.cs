/*
 * Describes a template by two settable strings: a file name and a name.
 */
namespace PelbeTro.Print.Plugin
{
    public interface ITemplate
    {
        string FileName { get; set; }
        string Name { get; set; }
    }
}
