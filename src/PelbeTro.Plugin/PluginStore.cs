/*
 * Finds plugins by loading each file in one folder that matches a search pattern as an assembly,
 * then reflecting over its types. Every search skips files that fail to load, returns null when
 * the folder does not exist, and looks only in that folder, not its subfolders. FindPlugins
 * collects each type that implements a named interface and carries a given attribute. The other
 * FindPlugins overload and FindPluginsWithInterface stop at the first matching type. A
 * ReflectionTypeLoadException while listing an assembly's types is reported and then rethrown,
 * which ends the whole scan.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugin
{
    public static class PluginStore
    {
        
        /// <summary>
        /// Any exception from Assembly.LoadFrom, such as a file that is not a .NET assembly,
        /// becomes null, so callers skip that file instead of failing.
        /// </summary>
        public static Assembly LoadAssemblyFrom(String file)
        {
            try
            {
                return Assembly.LoadFrom(@file);
            }
            catch (Exception)
            {
                
            }
            return null;
        }

        /// <summary>
        /// Loads each matching file without inspecting its types. Null means the folder is missing;
        /// an empty collection means nothing matched or loaded.
        /// </summary>
        public static AssemblyCollection FindPluginAssemblies(string path, string searchPattern)
        {
            if (Directory.Exists(path))
            {
                AssemblyCollection ac = new AssemblyCollection();
                foreach (string s in Directory.GetFiles(path, searchPattern))
                {
                    Assembly a = LoadAssemblyFrom(s);
                    if (a != null)
                    {
                        ac.Add(a);
                    }
                }
                return ac;
            }
            return null;
        }

        /// <summary>
        /// Example: a file defining A, which implements the interface and has the attribute, B,
        /// which implements it without the attribute, and C, which has neither, yields one entry, A
        /// with its attributes.
        /// </summary>
        public static PluginCollection FindPlugins(Type interfaceType, Type attributeType, string path,
                                                   string searchPattern)
        {
            if (Directory.Exists(path))
            {
                PluginCollection pc = new PluginCollection();
                foreach (string s in Directory.GetFiles(path, searchPattern))
                {
                    Assembly a = LoadAssemblyFrom(s);

                    if (a != null)
                    {
                        try
                        {
                            foreach (Type t in a.GetTypes())
                            {
                                // Matching uses the case-sensitive full name, so an interface of
                                // that name from another loaded copy of its assembly also matches,
                                // where a typeof comparison would not.
                                Type iface = t.GetInterface(interfaceType.FullName, false);
                                if (iface != null)
                                {
                                    try
                                    {
                                        // With inherit true, the attribute is also found on a base
                                        // class, and subclasses of attributeType match as well.
                                        Object[] attrs = t.GetCustomAttributes(attributeType, true);
                                        if (attrs != null && attrs.Length > 0)
                                        {
                                            pc.Add(t, attrs);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // Only the first loader error is shown. The rethrow then ends the
                            // scan, and the collection built so far is dropped.
                            Exception[] ex2Array = ex.LoaderExceptions;
                            if (ex2Array != null)
                            {
                                ShowLoaderError(ex2Array[0].Message);
                            }
                            throw;
                        }
                    }
                }
                return pc;
            }
            return null;
        }

        /// <summary>
        /// Kept apart so that FindPlugins itself holds no WPF type: a runtime without
        /// PresentationFramework (Mono) can then scan folders; only this error path needs WPF.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowLoaderError(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Returns the given type once a scanned assembly yields a Type equal to it, and null
        /// otherwise. Files are visited in GetFiles order, and loading stops at the first hit.
        /// </summary>
        public static Type FindPlugins(Type plugin, string path, string searchPattern)
        {
            if (Directory.Exists(path))
            {
                PluginCollection pc = new PluginCollection();
                foreach (string s in Directory.GetFiles(path, searchPattern))
                {
                    Assembly a = LoadAssemblyFrom(s);
                    if (a != null)
                    {
                        try
                        {
                            foreach (Type t in a.GetTypes())
                            {
                                // Equality here is between Type objects, not between names.
                                if (t == plugin)
                                {
                                    return t;
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            Exception[] ex2Array = ex.LoaderExceptions;
                            if (ex2Array != null)
                            {
                                // Checks the first loader error for null before passing it to
                                // TraceException. Unlike the attribute-based overload, no message
                                // box is shown.
                                if(ex2Array[0] != null)
                                    ex2Array[0].TraceException();
                            }
                            throw;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first type, in file order and then type order, for which
        /// InterfaceHelper.HasInterface reports true. Returns null when no type qualifies or the
        /// folder is missing.
        /// </summary>
        public static Type FindPluginsWithInterface(Type interfaceType, string path, string searchPattern)
        {
            if (Directory.Exists(path))
            {
                PluginCollection pc = new PluginCollection();
                foreach (string s in Directory.GetFiles(path, searchPattern))
                {
                    Assembly a = LoadAssemblyFrom(s);
                    if (a != null)
                    {
                        try
                        {
                            foreach (Type t in a.GetTypes())
                            {
                                if (InterfaceHelper.HasInterface(t, interfaceType))
                                {
                                    return t;
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            Exception[] ex2Array = ex.LoaderExceptions;
                            if (ex2Array != null)
                            {
                                if(ex2Array[0] != null)
                                    ex2Array[0].TraceException();
                            }
                            throw;
                        }
                    }
                }
            }
            return null;
        }
    }
}
