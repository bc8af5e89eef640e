/*
 * Explorer contract with an IDesigner target, plus CanInsert and Insert methods.
 */
namespace PelbeTro.Plugin
{
	public interface IFileSystemExplorerPlugin : IPlugin
	{
		IDesigner IDesigner { get; set; }
		
		bool CanInsert();
		
		void Insert();
	}
}
