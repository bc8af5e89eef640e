/*
 * Plugin contract attached to an untyped file manager through Assign, which returns a bool.
 */
namespace PelbeTro.Plugin
{
	public interface IFileSystemPlugin : IPlugin
	{
		bool Assign(object fileManager);
	}
}
