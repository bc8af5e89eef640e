// Stand-in for the outside Microsoft.Practices.Unity names that Prism-era code uses: maps them onto the served
// Unity 5.11.10 (namespace Unity). The container is Unity's own; only the old names and calls are added here.
namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : global::Unity.IUnityContainer { }

    public class UnityContainer : global::Unity.UnityContainer, IUnityContainer { }

    public class ContainerControlledLifetimeManager : global::Unity.Lifetime.ContainerControlledLifetimeManager { }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, global::Unity.Lifetime.ITypeLifetimeManager lifetimeManager) where TTo : TFrom
        {
            global::Unity.UnityContainerExtensions.RegisterType<TFrom, TTo>(container, lifetimeManager);
            return container;
        }

        public static IUnityContainer RegisterType<T>(this IUnityContainer container)
        {
            global::Unity.UnityContainerExtensions.RegisterType<T>(container);
            return container;
        }

        public static T Resolve<T>(this IUnityContainer container)
        {
            return global::Unity.UnityContainerExtensions.Resolve<T>(container);
        }
    }
}
