/*
 * Registers the login services with the Unity container. The login form is one shared instance,
 * while the SSH and remote-shell clients are built anew on each resolve.
 */
using ItemTest.source.datacapture;
using ItemTest.source.interfaces;

using Unity;
using Unity.Lifetime;

namespace ItemTest.source.Modules
{
    public class LoginModule : IModule
    {
        public void Register(IUnityContainer container)
        {
            container.RegisterType<ILoginForm, LoginForm>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISshClient, SshClientAdapter>();
            container.RegisterType<IRShellClient, RShellClient>();
        }
    }
}
