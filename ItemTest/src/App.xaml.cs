/*
 * Starts the WPF app by letting the shell, login, service and sound modules register with one
 * shared Unity container, then resolving the main window from that container and showing it.
 */
using System.Windows;
using ItemTest.source;
using ItemTest.source.Modules;
using Unity;

namespace ItemTest
{
    /// <summary>
    /// App.xaml interaction logic
    /// </summary>
    public partial class App : Application
    {
        private readonly UnityContainer _unityContainer;

        public App(UnityContainer unityContainer = null)
        {
            // An omitted or null container is replaced by a new one.
            _unityContainer = unityContainer ?? new UnityContainer();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _unityContainer.Resolve<Bootstrapper>()
                .RegisterModule<ShellModule>()
                .RegisterModule<LoginModule>()
                .RegisterModule<ServiceModule>()
                .RegisterModule<SoundModule>();

            // The window is resolved after all modules have registered, so their registrations
            // apply when it is built.
            var ownerWindow = _unityContainer.Resolve<MainWindow>();
            ownerWindow.Show();
        }
    }
}
