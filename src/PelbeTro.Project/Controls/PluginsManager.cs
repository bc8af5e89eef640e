/*
 * Loads edit-tool plugins once, when the type is first used, and keeps them grouped by z-index for
 * lookup through the static EditTools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PelbeTro.Plugin;
using PelbeTro.Controls;

namespace PelbeTro.Project.Controls
{
  public class PluginsManager
  {
    public static PluginsManager Current { get; set; }

    #region Edit tools

    // Dico: edittool - canexecute method
    private SortedList<int, Dictionary<Type, MethodInfo>> _editTools =
      new SortedList<int, Dictionary<Type, MethodInfo>>();

    public static SortedList<int, Dictionary<Type, MethodInfo>> EditTools
    {
      get
      {
        return Current._editTools;
      }
    }

    static PluginsManager()
    {
      PluginsManager.Current = new PluginsManager();
      PluginsManager.Current.LoadEditToolPlugins();
    }

    private void LoadEditToolPlugins()
    {
      string pluginPath = PluginLoader.Path;
      if (string.IsNullOrEmpty(pluginPath))
      {
        // With no configured plugin path the entry assembly's folder is used; either way plugins
        // are read from its Plugins subfolder.
        pluginPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
      }
      pluginPath = Path.Combine(pluginPath, "Plugins");
      PluginCollection editPlugins = PluginStore.FindPlugins(typeof(IEditToolPlugin),
        typeof(EditPluginAttribute), pluginPath, "*.dll");
      if (editPlugins != null)
      {
        foreach (KeyValuePair<Type, object[]> entry in editPlugins)
        {
          // Types without a public static CanExecute are skipped.
          MethodInfo mi = entry.Key.GetMethod(
            "CanExecute",
            BindingFlags.Static | BindingFlags.Public);
          if (mi != null)
          {
            // A type is registered once for each attribute, under that attribute's ZIndex; the
            // same type at the same ZIndex overwrites the earlier entry, and SortedList keeps the
            // z-indices in ascending order.
            foreach (EditPluginAttribute id in entry.Value)
            {
              if (!_editTools.ContainsKey(id.ZIndex))
              {
                _editTools[id.ZIndex] = new Dictionary<Type, MethodInfo>();
              }
              _editTools[id.ZIndex][entry.Key] = mi;
            }
          }
        }
      }
    }

    #endregion

  }
}
