/*
 * Starts the composite application on Unity: the base Run calls CreateShell, which hands back the
 * lazily built ShellView, and the module list comes from a configuration-driven catalog.
 */
using System.Windows;
using PelbeTro.Video.AddIn.Export.YouTube.Views;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;

namespace PelbeTro.Video.AddIn.Export.YouTube
{
    public class Bootstrapper : UnityBootstrapper
    {

        private ShellView _shellView;
        public ShellView ShellView
        {
            get
            {
                // Built on first read, so CreateShell and every later caller of ShellView share
                // one instance.
                if (_shellView == null)
                {
                    _shellView = new ShellView();
                }


                return _shellView;
            }
        }

        protected override DependencyObject CreateShell()
        {
            return ShellView;
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }
    }
}
