/*
 * Builds a Unity container that holds one shared event aggregator and registers the three view
 * models without a lifetime manager, so each resolve creates a new one.
 */
using PelbeTro.Video.AddIn.Export.YouTube.ViewModels;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;

namespace PelbeTro.Video.AddIn.Export.YouTube
{
    public class ContainerConfiguration
    {
        private UnityContainer _container;

        public IUnityContainer Container
        {
            get { return _container; }
        }

        public ContainerConfiguration()
        {
            // create our container
            _container = new UnityContainer();

            // registration goes here
            // register the event aggregator
            _container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());

        	// With the default transient lifetime, each Resolve builds a fresh view model and
        	// passes the single IEventAggregator into its constructor.
        	_container.RegisterType<ShellViewModel>();
			_container.RegisterType<LoginViewModel>();
			_container.RegisterType<TwitterViewModel>();

        }
    }
}
