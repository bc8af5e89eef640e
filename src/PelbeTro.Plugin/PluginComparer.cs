/*
 * Comparison methods that order plugin types, or WPF elements whose Tag holds a plugin type, by
 * the UIOrder of their IconablePluginAttribute. Smaller orders come first and entries without the
 * attribute come last.
 */
using System.Windows;

namespace PelbeTro.Plugin
{
	public class PluginComparer
	{
		public static int CompareIconablePluginAttributeUIOrder(System.Type plugin1, System.Type plugin2)
		{
			// With inherit true, an attribute declared on a base class counts. Only the first
			// attribute found is compared.
			System.Object[] a1 = plugin1.GetCustomAttributes(typeof(IconablePluginAttribute), true);
			System.Object[] a2 = plugin2.GetCustomAttributes(typeof(IconablePluginAttribute), true);
			
			// Types without an IconablePluginAttribute sort after those with one.
			if(a1 == null || a1.Length <= 0) return (a2 == null || a2.Length <= 0) ? 0 : 1;
			if(a2 == null || a2.Length <= 0) return -1;
			
			// Example: UIOrder 2 against 5 returns -1, 5 against 2 returns 1, and equal orders
			// return 0.
			if( (a1[0] as IconablePluginAttribute).UIOrder < (a2[0] as IconablePluginAttribute).UIOrder )
				return -1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder != (a2[0] as IconablePluginAttribute).UIOrder)
				return 1;
			
			return 0;
		}

		/// <summary>
		/// Same ordering as CompareIconablePluginAttributeUIOrder, but reads the plugin type from
		/// each element's Tag so a list of elements can be sorted directly.
		/// </summary>
		public static int CompareFrameworkElementTaggedWithUIOrder(FrameworkElement element1, FrameworkElement element2)
		{
			// Elements whose Tag is not a Type, including a null Tag, sort last.
			if (!(element1.Tag is System.Type)) return (element2.Tag is System.Type) ? 1 : 0;
			if (!(element2.Tag is System.Type)) return -1;
			if (element1.Tag == null || element2.Tag == null) return 1;
			
			System.Object[] a1 = (element1.Tag as System.Type).GetCustomAttributes(typeof(IconablePluginAttribute), true);
			System.Object[] a2 = (element2.Tag as System.Type).GetCustomAttributes(typeof(IconablePluginAttribute), true);
			
			if(a1 == null || a1.Length <= 0) return (a2 == null || a2.Length <= 0) ? 0 : 1;
			if(a2 == null || a2.Length <= 0) return -1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder < (a2[0] as IconablePluginAttribute).UIOrder )
				return -1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder != (a2[0] as IconablePluginAttribute).UIOrder)
				return 1;
			
			return 0;
		}
	}
}
