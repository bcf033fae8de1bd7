/*
 * Holds the reader errors that a view can bind to, kept in one observable list that the
 * constructor creates and that has no setter.
 */
using ItemTest.source.other;
using ItemTest.source.readermodes;
using Impinj.OctaneSdk;
using System.Collections.ObjectModel;
using System.Windows;

namespace ItemTest.source.viewmodel
{
  public class ReaderErrorViewModel : ViewModel
  {
    #region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    public ReaderErrorViewModel() : base()
    {
      this._readerErrorDetailsList = new ObservableCollection<readermodes.ReaderErrorEventArgs>();

    }
    #endregion Constructors

    #region Property
    /// <summary>
    /// Read wrapper for the Details list.
    /// </summary>
    public ObservableCollection<readermodes.ReaderErrorEventArgs> DetailsList
    {
      // The same collection is always returned and never replaced, so entries added or removed
      // through it reach bound views through the collection's own change notifications.
      get { return this._readerErrorDetailsList; }
    }
    #endregion Property

    #region Fields
    private ObservableCollection<readermodes.ReaderErrorEventArgs> _readerErrorDetailsList;
    #endregion Fields
  }
}
