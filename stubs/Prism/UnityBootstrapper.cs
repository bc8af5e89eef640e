// Stand-in for the outside Prism (Composite Application Library) UnityBootstrapper: Run() calls the template methods
// in Prism's order (CreateContainer, ConfigureContainer with GetModuleCatalog, CreateShell, InitializeModules) and
// initializes the catalog's startup modules, built through the Unity container.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        private IModuleCatalog _moduleCatalog;

        public IUnityContainer Container { get; private set; }

        public void Run()
        {
            Run(true);
        }

        /// <summary>
        /// The argument is ignored in this stub: the same few registrations happen either way,
        /// whereas Prism's UnityBootstrapper registers its default services only when
        /// runWithDefaultConfiguration is true.
        /// </summary>
        public void Run(bool runWithDefaultConfiguration)
        {
            Container = CreateContainer();
            ConfigureContainer();
            CreateShell();
            InitializeModules();
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        protected virtual void ConfigureContainer()
        {
            global::Unity.UnityContainerExtensions.RegisterInstance<IUnityContainer>(Container, Container, new global::Unity.Lifetime.ExternallyControlledLifetimeManager());
            _moduleCatalog = GetModuleCatalog();
            if (_moduleCatalog == null)
                throw new InvalidOperationException("GetModuleCatalog returned no module catalog.");
            global::Unity.UnityContainerExtensions.RegisterInstance(Container, _moduleCatalog);
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        }

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeModules()
        {
            _moduleCatalog.Initialize();
            foreach (ModuleInfo info in _moduleCatalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
            {
                Type type = info.Ref != null
                    ? Assembly.LoadFrom(info.Ref).GetType(info.ModuleType.Split(',')[0].Trim(), true)
                    : Type.GetType(info.ModuleType, true);
                ((IModule)global::Unity.UnityContainerExtensions.Resolve(Container, type)).Initialize();
            }
        }
    }
}
