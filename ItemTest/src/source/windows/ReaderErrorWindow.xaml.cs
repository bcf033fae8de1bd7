/*
 * Builds the reader error window, whose bindings read from a view model resolved from the given
 * Unity container.
 */
using ItemTest.source.viewmodel;
using Unity;

namespace ItemTest.source.windows
{
  /// <summary>
  /// Interaction logic for ReaderErrorWindow.xaml
  /// </summary>
  public partial class ReaderErrorWindow : System.Windows.Window
  {
    public ReaderErrorWindow( IUnityContainer unityContainer )
    {
      InitializeComponent();
      DataContext = unityContainer.Resolve<ReaderErrorViewModel>();
    }
  }
}
