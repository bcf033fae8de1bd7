/*
 * Registers the beep service with the Unity container as one instance shared per container.
 */
using ItemTest.source.interfaces;

using Unity;
using Unity.Lifetime;

namespace ItemTest.source.Modules
{
    public class SoundModule : IModule
    {
        public void Register(IUnityContainer container)
        {
            container.RegisterType<IBeep, Beep>(new ContainerControlledLifetimeManager());
        }
    }
}
