using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ItemTest.source.commands;
using Impinj.OctaneSdk;

namespace ItemTest.source.viewmodel
{
  /// <summary>
  /// ViewModel for the Item Test antenna selection panel.
  /// The ViewModel holds properties used to control the user interface behavior,
  /// plus any models or classes that will interact with 
  /// other application features (e.g., the rest of the Item Test application).
  /// </summary>
  internal class AntennaSelectionViewModel : ViewModel, ICloneable, System.ComponentModel.IEditableObject
  {
    #region Constructors
    /// <summary>
    /// Constructor. Initializes all state to defaults.
    /// </summary>
    public AntennaSelectionViewModel( ReaderModel readerType )
      : base()
    {
      _readerType = readerType;
      _sectors = new ObservableCollection<configs.Sector>();
      // One sector per sector ID that the SDK reports for this reader model.
      foreach ( ushort sectorID in Impinj.OctaneSdk.AntennaUtilities.GetAvailableSectors( readerType ) )
      {
        _sectors.Add( new configs.Sector( sectorID, readerType ) );
      }

      SelectSectorCommand = new DelegateCommand( sector => SelectSector(sector) );
      SelectAllSectorsCommand = new DelegateCommand(sector => SelectAllSectors(sector));
      ApplyConfigurationCommand = new DelegateCommand( window => ApplyConfiguration( window ) );
      CancelConfigurationCommand = new DelegateCommand(window => CancelConfiguration(window));

      NotifyPropertyChanged( "Sectors" );
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Cloning method for when the ViewModel needs to be deep copied.
    /// </summary>
    public object Clone()
    {
      AntennaSelectionViewModel asvm = new AntennaSelectionViewModel( _readerType );
      for ( int i = 0; i < Sectors.Count; ++i )
      {
        // Sector objects are replaced, not changed in place, so the backup stays apart from later
        // toggles on the live sectors.
        asvm.Sectors[i] = (configs.Sector)Sectors[i].Clone();
      }
      return asvm;
    }

    /// <summary>
    /// Read-only wrapper for the collection of antenna that the control indicates are enabled.
    /// This is determined by pulling the list of enabled antennas in each of the sectors.
    /// </summary>
    public List<ushort> EnabledAntennas
    {
      get
      {
        List<ushort> enabledSectorAntennas = Sectors.SelectMany(sector => sector.EnabledAntennas).ToList();
        // Sorted so the result is in ascending antenna order whatever the sector order is.
        enabledSectorAntennas.Sort();
        return enabledSectorAntennas;
      }
    }

    /// <summary>
    /// Read/write wrapper for the collection of sectors that support the antennas on the reader.
    /// </summary>
    public ObservableCollection<configs.Sector> Sectors
    {
      get { return _sectors; }
      set
      {
        _sectors = value;
        NotifyPropertyChanged( "Sectors" );
      }
    }

    /// <summary>
    /// Command to flip the states of all antennas in a sector.
    /// </summary>
    public ICommand SelectSectorCommand { get; set; }

    /// <summary>
    /// Command to flip the states of all antennas in all sectors.
    /// </summary>
    public ICommand SelectAllSectorsCommand { get; set; }

    /// <summary>
    /// Command to deal with the dashboard's "apply" button
    /// </summary>
    public ICommand ApplyConfigurationCommand { get; set; }

    /// <summary>
    /// Command to deal with the dashboard's "cancel" button
    /// </summary>
    public ICommand CancelConfigurationCommand { get; set; }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Select a sector by switching the state of its antennas.
    /// </summary>
    /// <param name="sectorAsObject">Sector as object.</param>
    private void SelectSector( object sectorAsObject )
    {
      configs.Sector sector = sectorAsObject as configs.Sector;

      // Toggle rule: if any antenna in the sector is on, all are turned off; only a fully off
      // sector is turned fully on.
      bool anyEnabledAntennasInSector = sector.EnabledAntennas.Any();
      sector.SetAllAntennas( !anyEnabledAntennasInSector );

      NotifyPropertyChanged( "Sectors" );

    }

    /// <summary>
    /// Select all sectors by switching the state of their antennas.
    /// </summary>
    /// <param name="sectorsAsObject">Sectors as object.</param>
    private void SelectAllSectors( object sectorsAsObject )
    {
      var sectors = sectorsAsObject as ObservableCollection<configs.Sector>;

      // The same rule across every sector: a single enabled antenna anywhere makes the command
      // clear them all.
      var anyEnabledAntennasInAllSectors = sectors.SelectMany(sector => sector.EnabledAntennas).ToList().Any();
      sectors.ToList().ForEach(sector => sector.SetAllAntennas(!anyEnabledAntennasInAllSectors));

      NotifyPropertyChanged("Sectors");
    }


    /// <summary>
    /// Respond to the user hitting "apply" on the Antenna Selection dialog.
    /// </summary>
    /// <param name="windowAsObject">The window as an object.</param>
    private void ApplyConfiguration( object windowAsObject )
    {
      EndEdit();
      ((Window)windowAsObject).Close();
    }

    /// <summary>
    /// Respond to the user hitting "cancel" on the Antenna Selection dialog.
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
      _backupViewModel = (AntennaSelectionViewModel)Clone();
    }

    /// <summary>
    /// Commit changes to the ViewModel.
    /// </summary>
    public void EndEdit()
    {
      _backupViewModel = null;
    }

    /// <summary>
    /// Restore backed-up values to the ViewModel.
    /// </summary>
    public void CancelEdit()
    {
      if ( _backupViewModel != null )
      {
        for ( int i = 0; i < _backupViewModel.Sectors.Count; ++i )
        {
          // The backup's sector instances are taken over directly, and the backup is dropped right
          // after, so no other object keeps them.
          Sectors[i] = _backupViewModel.Sectors[i];
        }
        _backupViewModel = null;
      }
    }

    /// <summary>
    /// Update configuration by enabling the given antennas.
    /// </summary>
    /// <param name="commaSeparatedAntennaList">A csv list of the antennas to be enabled.</param>
    public void EnableAntennas( string commaSeparatedAntennaList )
    {
      List<ushort> commaSeparatedAntennaCollection = commaSeparatedAntennaList.Replace(" ", string.Empty).Split(',')
                                                    .Where(s => !string.IsNullOrWhiteSpace(s))
                                                    .Select(antennaString => ushort.Parse(antennaString))
                                                    .ToList();

      foreach (configs.Sector sector in Sectors)
      {
        foreach (configs.SectorAntennaEntry entry in sector.Antennas)
        {
          // Antennas not in the list are turned off, so this replaces the selection instead of
          // adding to it.
          entry.Enabled = commaSeparatedAntennaCollection.Contains(entry.ID);
        }
      }
    }
    #endregion Methods

    #region Fields
    private AntennaSelectionViewModel _backupViewModel = null;

    // Model type
    private ReaderModel _readerType;

    // Properties
    private ObservableCollection<configs.Sector> _sectors;
    #endregion Fields
  }
}
