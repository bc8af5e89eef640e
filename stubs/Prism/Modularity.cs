// Stand-in for the outside Prism (Composite Application Library) modularity: IModule, a module catalog, and
// ConfigurationModuleCatalog that reads the <modules> section of the application configuration file
// (<module assemblyFile="..." moduleType="Ns.Type, Assembly" moduleName="..." startupLoaded="true|false" />).
// Module dependencies are not read.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    public class ModuleInfo
    {
        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        /// <summary>Path of the module's assembly file, or null when the type is found by its assembly-qualified name.</summary>
        public string Ref { get; set; }
        public InitializationMode InitializationMode { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void Initialize();
        void AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();
        private bool _isLoaded;

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _modules; }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
        }

        /// <summary>
        /// Unlike Prism's ModuleCatalog, which validates the catalog on each Initialize and throws
        /// DuplicateModuleException for repeated module names, this stub only loads once and checks
        /// nothing, so repeated names added through AddModule go on to the bootstrapper.
        /// </summary>
        public virtual void Initialize()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
                InnerLoad();
            }
        }

        protected virtual void InnerLoad()
        {
        }
    }

    public class ConfigurationModuleCatalog : ModuleCatalog
    {
        protected override void InnerLoad()
        {
            // A configuration file without a <modules> section gives an empty catalog.
            var section = ConfigurationManager.GetSection("modules") as ModulesConfigurationSection;
            if (section == null)
                return;
            foreach (ModuleConfigurationElement element in section.Modules)
            {
                // Ref is set to a plain absolute path under the application base directory,
                // whereas Prism's ConfigurationModuleCatalog stores it as an absolute file URI.
                AddModule(new ModuleInfo
                {
                    ModuleName = element.ModuleName,
                    ModuleType = element.ModuleType,
                    Ref = string.IsNullOrEmpty(element.AssemblyFile) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, element.AssemblyFile),
                    InitializationMode = element.StartupLoaded ? InitializationMode.WhenAvailable : InitializationMode.OnDemand
                });
            }
        }
    }

    public class ModulesConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ModuleConfigurationElementCollection Modules
        {
            get { return (ModuleConfigurationElementCollection)base[""]; }
        }
    }

    [ConfigurationCollection(typeof(ModuleConfigurationElement), AddItemName = "module", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ModuleConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "module"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ModuleConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ModuleConfigurationElement)element).ModuleName;
        }
    }

    public class ModuleConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("assemblyFile", IsRequired = false)]
        public string AssemblyFile
        {
            get { return (string)base["assemblyFile"]; }
        }

        [ConfigurationProperty("moduleType", IsRequired = true)]
        public string ModuleType
        {
            get { return (string)base["moduleType"]; }
        }

        [ConfigurationProperty("moduleName", IsRequired = true, IsKey = true)]
        public string ModuleName
        {
            get { return (string)base["moduleName"]; }
        }

        [ConfigurationProperty("startupLoaded", IsRequired = false, DefaultValue = true)]
        public bool StartupLoaded
        {
            get { return (bool)base["startupLoaded"]; }
        }
    }
}
