/*
 * Lets each module add its own registrations to the shared container; RegisterModule returns the
 * same bootstrapper so calls can be chained.
 */
using ItemTest.source.interfaces;
using Unity;

namespace ItemTest.source
{
    public class Bootstrapper
    {
        private readonly IUnityContainer _container;
        public Bootstrapper(IUnityContainer container)
        {
            _container = container;
        }

        public Bootstrapper RegisterModule<T>() where T : IModule
        {
            _container.Resolve<T>().Register(_container);
            return this;
        }
    }
}
