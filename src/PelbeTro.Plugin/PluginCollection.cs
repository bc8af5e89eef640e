/*
 * Maps each plugin type to the attribute instances that PluginStore.FindPlugins found on it.
 */
using System;
using System.Collections.Generic;

namespace PelbeTro.Plugin
{
	public class PluginCollection : Dictionary<Type, Object[]>
	{
		
	}
}
