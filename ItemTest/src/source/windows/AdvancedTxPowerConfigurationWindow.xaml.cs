/*
 * Window for advanced transmit power settings, whose view model comes from the Unity container.
 */
using ItemTest.source.viewmodel;
using Unity;
using System.Windows;
using System.Windows.Controls;

namespace ItemTest.source.windows
{
    /// <summary>
    /// Interaction logic for AdvancedTxPowerConfigurationWindow.xaml
    /// </summary>
    public partial class AdvancedTxPowerConfigurationWindow : Window
    {
        public AdvancedTxPowerConfigurationWindow(IUnityContainer unityContainer)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the elements loaded from XAML inherit this view
            // model.
            this.DataContext = unityContainer.Resolve<AdvancedTxPowerConfigurationViewModel>();
        }
    }
}
