/*
 * Lets a module register its types with a Unity container.
 */
using Unity;

namespace ItemTest.source.interfaces
{
    public interface IModule
    {
        void Register(IUnityContainer container);
    }
}
