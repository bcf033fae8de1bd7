/*
 * Registers the main screen's types with the Unity container. The four view models,
 * TagInventorySDK and MainWindow are held as single instances, so everything resolved from the
 * same container shares their state. InventoryRunConfigurationView and ReaderErrorWindow get a new
 * instance on each resolve.
 */
using ItemTest.source.interfaces;
using ItemTest.source.viewmodel;
using ItemTest.source.windows;

using Unity;
using Unity.Lifetime;

namespace ItemTest.source.Modules
{
    public class ShellModule : IModule
    {
        public void Register(IUnityContainer container)
        {
            container.RegisterType<InventoryRunConfigurationViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<TagInventorySDK>(new ContainerControlledLifetimeManager());
            container.RegisterType<AntennaSelectionViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<AdvancedTxPowerConfigurationViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<ReaderErrorViewModel>(new ContainerControlledLifetimeManager());

            container.RegisterType<InventoryRunConfigurationView>();
            container.RegisterType<ReaderErrorWindow>();
            container.RegisterType<MainWindow>(new ContainerControlledLifetimeManager());
        }
    }
}
