/*
 * Plugin contract activated against a given WPF DependencyObject.
 */
using System.Windows;

namespace PelbeTro.Plugin
{
	public interface IDataEditPlugin : IPlugin
	{
		void Activate(DependencyObject d);
	}
}
