using System.Windows;

namespace PelbeTro.Plugin
{
	/// <summary>
	/// Helpers that order toolbar plugins by IconablePluginAttribute.UIOrder. Both methods match
	/// Comparison&lt;T&gt;, so they can be passed to List.Sort.
	/// </summary>
	public class PluginComparer
	{
		/// <summary>
		/// Sorts ascending by UIOrder, so 2 comes before 5, and equal orders return 0. Inherited
		/// attributes count, and only the first one found is read.
		/// </summary>
		public static int CompareIconablePluginAttributeUIOrder(System.Type plugin1, System.Type plugin2)
		{
			System.Object[] a1 = plugin1.GetCustomAttributes(typeof(IconablePluginAttribute), true);
			System.Object[] a2 = plugin2.GetCustomAttributes(typeof(IconablePluginAttribute), true);
			
			// Returns 1 when either type has no IconablePluginAttribute.
			if(a1 == null || a1.Length <= 0) return 1;
			if(a2 == null || a2.Length <= 0) return 1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder < (a2[0] as IconablePluginAttribute).UIOrder )
				return -1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder != (a2[0] as IconablePluginAttribute).UIOrder)
				return 1;
			
			return 0;
		}

		/// <summary>
		/// Same ordering, for elements whose Tag holds the plugin Type. A UIOrder that was never
		/// set is 0.
		/// </summary>
		public static int CompareFrameworkElementTaggedWithUIOrder(FrameworkElement element1, FrameworkElement element2)
		{
			// Returns 1 when either Tag is not a Type, including a null Tag.
			if (!(element1.Tag is System.Type)) return 1;
			if (!(element2.Tag is System.Type)) return 1;
			if (element1.Tag == null || element2.Tag == null) return 1;
			
			System.Object[] a1 = (element1.Tag as System.Type).GetCustomAttributes(typeof(IconablePluginAttribute), true);
			System.Object[] a2 = (element2.Tag as System.Type).GetCustomAttributes(typeof(IconablePluginAttribute), true);
			
			if(a1 == null || a1.Length <= 0) return 1;
			if(a2 == null || a2.Length <= 0) return 1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder < (a2[0] as IconablePluginAttribute).UIOrder )
				return -1;
			
			if( (a1[0] as IconablePluginAttribute).UIOrder != (a2[0] as IconablePluginAttribute).UIOrder)
				return 1;
			
			return 0;
		}
	}
}
