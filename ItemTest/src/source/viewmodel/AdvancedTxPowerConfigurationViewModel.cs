using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ItemTest.source.commands;

namespace ItemTest.source.viewmodel
{
  /// <summary>
  /// ViewModel for the Item Test Advanced Tx Power Configuration window.
  /// The ViewModel holds properties used to control the user interface behavior,
  /// plus any models or classes that will interact with 
  /// other application features (e.g., the rest of the Item Test application).
  /// </summary>
  internal class AdvancedTxPowerConfigurationViewModel : ViewModel, ICloneable, System.ComponentModel.IEditableObject
  {
    #region Constructors
    /// <summary>
    /// Construct the ViewModel.
    /// </summary>
    public AdvancedTxPowerConfigurationViewModel()
      : base()
    {
      AntennaConfigurations.Clear();

      ApplyConfigurationCommand = new DelegateCommand(window => ApplyConfiguration(window));
      CancelConfigurationCommand = new DelegateCommand(window => CancelConfiguration(window));
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Cloning method for when the ViewModel needs to be deep copied.
    /// </summary>
    public object Clone()
    {
      AdvancedTxPowerConfigurationViewModel atpcvm = new AdvancedTxPowerConfigurationViewModel();
      // The copy gets new entries with the current antennas and powers, so edits made to the
      // existing entries after cloning do not reach it.
      atpcvm.LoadAntennaConfigurations(_commaSeparatedAntennaList, _maxAntennas, AntennaConfigurations, _maxPower, ReaderName);
      return atpcvm;
    }

    /// <summary>
    /// Read/Write wrapper for the collection representing the TX power 
    /// configuration on all antennas.
    /// </summary>
    public List<IndividualAntennaConfiguration> AntennaConfigurations { get; } = new List<IndividualAntennaConfiguration>();

    /// <summary>
    /// Read-only wrapper for the collection of antenna that the control indicates are enabled.
    /// This is based on the AntennaConfigurations list.
    /// </summary>
    public List<ushort> EnabledAntennas
    {
      get
      {
        // Order follows AntennaConfigurations, which is ascending antenna number when built from a
        // count but follows the loaded list when filled by LoadAntennaConfigurations.
        return AntennaConfigurations.Where(ac => ac.IsEnabled).Select(ac => ac.AntennaNumber).ToList();
      }
    }

    /// <summary>
    /// Read-only access to the flag indicating a particular antenna has been configured 
    /// independent from the others.
    /// </summary>
    public bool IsIndividualAntennaConfiguration { get; private set; }

    /// <summary>
    /// Command to deal with the dashboard's "apply" button.
    /// </summary>
    public ICommand ApplyConfigurationCommand { get; set; }

    /// <summary>
    /// Read/write wrapper for the name of the reader.
    /// </summary>
    public string ReaderName { get; set; }

    /// <summary>
    /// Command to deal with the dashboard's "cancel" button.
    /// </summary>
    public ICommand CancelConfigurationCommand { get; set; }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Respond to the user hitting "apply" on the Advanced configuration.
    /// </summary>
    /// <param name="windowAsObject">The window as an object.</param>
    private void ApplyConfiguration( object windowAsObject )
    {
      EndEdit();
      ((Window)windowAsObject).Close();
    }

    /// <summary>
    /// Respond to the user hitting "cancel" on the Advanced configuration.
    /// </summary>
    /// <param name="windowAsObject">The window as an object.</param>
    private void CancelConfiguration( object windowAsObject )
    {
      CancelEdit();
      ((Window)windowAsObject).Close();
    }

    /// <summary>
    /// Obtain a copy of the state in the ViewModel.
    /// </summary>
    public void BeginEdit()
    {
      _backupViewModel = (AdvancedTxPowerConfigurationViewModel)Clone();
    }

    /// <summary>
    /// Commit changes to the ViewModel.
    /// </summary>
    public void EndEdit()
    {
      _backupViewModel = null;

      // Any apply marks the configuration as individually set, even if every antenna still holds
      // the same power.
      IsIndividualAntennaConfiguration = true;
    }

    /// <summary>
    /// Restore backed-up values to the ViewModel.
    /// </summary>
    public void CancelEdit()
    {
      if (_backupViewModel != null)
      {
        // Rebuilding from the backup's entries restores the antennas and powers held at
        // BeginEdit. ReaderName is kept from the current object.
        LoadAntennaConfigurations(
          _backupViewModel._commaSeparatedAntennaList,
          _backupViewModel._maxAntennas,
          _backupViewModel.AntennaConfigurations,
          _backupViewModel._maxPower,
          ReaderName);

        _backupViewModel = null;
      }
    }

    /// <summary>
    /// Initialize the state of the configuration object.
    /// </summary>
    /// <param name="commaSeparatedAntennaList">A csv list of the antennas to be enabled.</param>
    /// <param name="maxAntennas">The maximum number of antennas on the reader.</param>
    /// <param name="selectedValue">The power level that is repeated across all the antennas.</param>
    /// <param name="maxPower">The maximum power that the reader supports.</param>
    /// <param name="readerName">The name of the reader.</param>
    internal void InitializeAntennaConfigurations(
      string commaSeparatedAntennaList,
      uint maxAntennas,
      double selectedValue,
      double maxPower,
      string readerName)
    {
      // Save for later in case the user cancels.
      _commaSeparatedAntennaList = commaSeparatedAntennaList;
      _maxAntennas = maxAntennas;
      _maxPower = maxPower;
      ReaderName = readerName;

      // Cleared before the rebuild and reassigned at the end, so the list always matches the newly
      // built antennas.
      _selectedValues.Clear();
      IsIndividualAntennaConfiguration = false;
      AntennaConfigurations.Clear();

      // Spaces and empty items are dropped, so "1, 2,,3" gives 1, 2, 3; any other non-numeric text
      // makes ushort.Parse throw before anything is rebuilt.
      List<ushort> commaSeparatedAntennaCollection = commaSeparatedAntennaList.Replace(" ", string.Empty).Split(',')
                                                                              .Where(s => !string.IsNullOrWhiteSpace(s))
                                                                              .Select(antennaString => ushort.Parse(antennaString))
                                                                              .ToList();
      // Antennas are numbered from 1 to maxAntennas; listed numbers outside that range are
      // ignored. A maxAntennas of 0 leaves the list empty.
      for (ushort i = 1; i <= maxAntennas; ++i)
      {
        bool isEnabled = commaSeparatedAntennaCollection.Contains(i);
        IndividualAntennaConfiguration antennaConfig = new IndividualAntennaConfiguration(i, isEnabled, maxPower, selectedValue);
        AntennaConfigurations.Add(antennaConfig);
      }

      // Each entry repeats the single selectedValue, so with 4 antennas at 30.0 this is four
      // entries of 30.0.
      _selectedValues = AntennaConfigurations.Select(ac => ac.TxPower).ToList();
    }

    /// <summary>
    /// Initialize the TX Power On All Antennas configuration with a list
    /// of double-precision values representing the power configured for each 
    /// antenna.
    /// </summary>
    /// <param name="commaSeparatedAntennaList">A csv list of the antennas to be enabled.</param>
    /// <param name="maxAntennas">The maximum number of antennas on the reader.</param>
    /// <param name="selectedValues">The selected TX power level for each antenna.</param>
    /// <param name="maxPower">The maximum power that the reader supports.</param>
    /// <param name="readerName">The name of the reader.</param>
    internal void InitializeAntennaConfigurations(
      string commaSeparatedAntennaList,
      uint maxAntennas,
      List<double> selectedValues,
      double maxPower,
      string readerName )
    {
      // Save for later in case the user cancels.
      _commaSeparatedAntennaList = commaSeparatedAntennaList;
      _maxAntennas = maxAntennas;
      // The caller's list is kept by reference.
      _selectedValues = selectedValues;
      _maxPower = maxPower;
      ReaderName = readerName;

      IsIndividualAntennaConfiguration = false;
      AntennaConfigurations.Clear();

      List<ushort> commaSeparatedAntennaCollection = commaSeparatedAntennaList.Replace(" ", string.Empty).Split(',')
                                                                              .Where(s => !string.IsNullOrWhiteSpace(s))
                                                                              .Select(antennaString => ushort.Parse(antennaString))
                                                                              .ToList();
      for (ushort i = 1; i <= maxAntennas; ++i)
      {
        bool isEnabled = commaSeparatedAntennaCollection.Contains(i);
        // selectedValues must hold at least maxAntennas entries, indexed by antenna number minus
        // one, or this throws.
        IndividualAntennaConfiguration antennaConfig = new IndividualAntennaConfiguration(i, isEnabled, maxPower, selectedValues[i - 1]);
        AntennaConfigurations.Add(antennaConfig);
      }
    }

    /// <summary>
    /// Load the state from the wam configuration into the control.
    /// </summary>
    /// <param name="commaSeparatedAntennaList">A csv list of the antennas to be enabled.</param>
    /// <param name="maxAntennas">The maximum number of antennas on the reader.</param>
    /// <param name="wamConfigIndividualTxPowers">The selected TX power level for each antenna.</param>
    /// <param name="maxPower">The maximum power that the reader supports.</param>
    /// <param name="readerName">The name of the reader.</param>
    internal void LoadAntennaConfigurations(
      string commaSeparatedAntennaList,
      uint maxAntennas,
      List<IndividualAntennaConfiguration> wamConfigIndividualTxPowers,
      double maxPower,
      string readerName)
    {
      // Save for later in case the user cancels.
      _commaSeparatedAntennaList = commaSeparatedAntennaList;
      _maxAntennas = maxAntennas;
      _maxPower = maxPower;
      ReaderName = readerName;

      IsIndividualAntennaConfiguration = false;
      AntennaConfigurations.Clear();

      List<ushort> commaSeparatedAntennas = commaSeparatedAntennaList.Replace(" ", string.Empty).Split(',')
                               .Where(s => !string.IsNullOrWhiteSpace(s))
                               .Select(antennaString => ushort.Parse(antennaString))
                               .ToList();

      // Antennas and their order come from the loaded list rather than from maxAntennas, so the
      // count may differ from the stored maximum.
      foreach (var item in wamConfigIndividualTxPowers)
      {
        bool isEnabled = commaSeparatedAntennas.Contains(item.AntennaNumber);
        IndividualAntennaConfiguration antennaConfig = new IndividualAntennaConfiguration(item.AntennaNumber, isEnabled, maxPower, item.TxPower);
        AntennaConfigurations.Add(antennaConfig);
      }

      _selectedValues = AntennaConfigurations.Select(ac => ac.TxPower).ToList();
    }

    /// <summary>
    /// Update the enable/disable state of the antenna configurations.
    /// </summary>
    /// <param name="commaSeparatedAntennaList">A csv list of the antennas to be enabled.</param>
    public void UpdateEnabledAntennas(string commaSeparatedAntennaList)
    {
      _commaSeparatedAntennaList = commaSeparatedAntennaList;

      List<ushort> commaSeparatedAntennaCollection = commaSeparatedAntennaList.Replace(" ", string.Empty).Split(',')
                                                    .Where(s => !string.IsNullOrWhiteSpace(s))
                                                    .Select(antennaString => ushort.Parse(antennaString))
                                                    .ToList();

      // Only enable flags change; power levels and the antenna set stay as they are.
      AntennaConfigurations.ForEach(ac => ac.IsEnabled = commaSeparatedAntennaCollection.Contains(ac.AntennaNumber));
    }
    #endregion Methods

    #region Fields
    private AdvancedTxPowerConfigurationViewModel _backupViewModel = null;

    private string _commaSeparatedAntennaList;
    private uint _maxAntennas;

    private List<double> _selectedValues = new List<double>();
    private double _maxPower = 0.0;
    #endregion Fields
  }
}
