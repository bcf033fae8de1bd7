using ItemTest.source.viewmodel;
using System.Windows;
using Unity;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for XSpanAntennaSelectionWindow.xaml
    /// </summary>
    public partial class XSpanAntennaSelectionWindow : Window
    {
        public XSpanAntennaSelectionWindow(IUnityContainer unityContainer)
        {
            InitializeComponent();
            // The container keeps one view model, which the caller has already seeded and put
            // into edit mode; Apply and Cancel are its commands.
            DataContext = unityContainer.Resolve<AntennaSelectionViewModel>();
        }
    }
}
