// Replacement for the outside skin loader (PelbeTro.Tools.Skin.Skins; not served). Only the called
// members: a skin is a resource dictionary kept in a skin assembly; DirectAssemblySkin loads that
// assembly from its file and merges its dictionary "<name>.xaml" into the application resources.
// A missing file or dictionary throws from Load, and the application keeps its own resources.
using System;
using System.Reflection;
using System.Windows;

namespace PelbeTro.Tools.Skin.Skins
{
    /// <summary>
    /// A named set of application resources.
    /// </summary>
    public abstract class Skin
    {
        protected Skin(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Applies the skin to the current application.
        /// </summary>
        public abstract void Load();
    }

    /// <summary>
    /// A skin whose dictionary "<name>.xaml" is a page of the assembly file at assemblyPath.
    /// </summary>
    public class DirectAssemblySkin : Skin
    {
        private readonly string _assemblyPath;

        public DirectAssemblySkin(string name, string assemblyPath)
            : base(name)
        {
            _assemblyPath = assemblyPath;
        }

        public override void Load()
        {
            Assembly assembly = Assembly.LoadFrom(_assemblyPath);
            ResourceDictionary resources = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/" + assembly.GetName().Name + ";component/" + Name + ".xaml", UriKind.Absolute)
            };
            Application.Current.Resources.MergedDictionaries.Add(resources);
        }
    }
}
