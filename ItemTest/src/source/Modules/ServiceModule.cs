/*
 * Registers the dialog service with the Unity container as one instance shared by every resolve
 * from that container.
 */
using ItemTest.source.interfaces;
using ItemTest.source.windows;

using Unity;
using Unity.Lifetime;

namespace ItemTest.source.Modules
{
    public class ServiceModule : IModule
    {
        public void Register(IUnityContainer container)
        {
            container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
        }
    }
}
