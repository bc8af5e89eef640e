/*
 * Exposes each view model as a property that resolves from a private container built by
 * ContainerConfiguration, so every read returns a new instance wired to that container's event
 * aggregator.
 */
using PelbeTro.Video.AddIn.Export.YouTube.ViewModels;
using Microsoft.Practices.Unity;

namespace PelbeTro.Video.AddIn.Export.YouTube
{
    public class ServiceLocator
    {
        private IUnityContainer _container;

        public ShellViewModel ShellViewModel
        {
            get { return _container.Resolve<ShellViewModel>(); }
        }

        public LoginViewModel LoginViewModel
        {
            get { return _container.Resolve<LoginViewModel>(); }
        }

        public TwitterViewModel TwitterViewModel
        {
            get { return _container.Resolve<TwitterViewModel>(); }
        }


        /// <summary>
        /// Each ServiceLocator gets its own container, and so its own event aggregator, separate
        /// from any other locator's.
        /// </summary>
        public ServiceLocator()
        {
            // create our container using our container configuration
            _container = new ContainerConfiguration().Container;
        }
    }
}
