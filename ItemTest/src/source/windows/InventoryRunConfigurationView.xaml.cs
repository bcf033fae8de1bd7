using ItemTest.source.viewmodel;
using System.Windows;
using Unity;

namespace ItemTest.source.windows
{
    /// <summary>
    /// Interaction logic for InventoryRunConfigurationView.xaml
    /// </summary>
    public partial class InventoryRunConfigurationView : Window
    {
        public InventoryRunConfigurationView(IUnityContainer unityContainer)
        {
            InitializeComponent();
            // The container keeps one view model, the same one the inventory run reads, so each
            // edit here applies at once.
            DataContext = unityContainer.Resolve<InventoryRunConfigurationViewModel>();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
