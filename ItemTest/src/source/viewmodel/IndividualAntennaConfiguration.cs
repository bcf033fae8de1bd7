using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ItemTest.source.viewmodel
{
  /// <summary>
  /// Configuration information that describes how an antenna 
  /// will transmit.
  /// </summary>
  public class IndividualAntennaConfiguration
  {
    #region Constructors
    /// <summary>
    /// Construct the configuration of a single antenna.
    /// </summary>
    /// <param name="antennaNum">Antenna port number to be configured.</param>
    /// <param name="isEnabled">Indicates if the antenna is enabled.</param>
    /// <param name="maxPower">Maximum power that may be stored.</param>
    /// <param name="selectedTxPower">The TX power which will be stored in the configuration.</param>
    public IndividualAntennaConfiguration(ushort antennaNum, bool isEnabled, double maxPower, double selectedTxPower)
    {
      // Power levels are filled before TxPower is set; TxPower is not checked against them, so a
      // value off the 0.25 grid is still stored.
      this.AntennaNumber = antennaNum;
      this.IsEnabled = isEnabled;

      this.SelectableTxPowerLevels = new ObservableCollection<double>();

      this.InitializeSelectableTxPowersList(maxPower);

      this.TxPower = selectedTxPower;

    }
    #endregion Constructors

    #region Methods
    /// <summary>
    /// Initialize the power list from the max power down to the min.
    /// </summary>
    /// <param name="maxPower">The most powerful output to be available.</param>
    private void InitializeSelectableTxPowersList(double maxPower)
    {
      // Listed from maxPower downward in 0.25 steps while at least 10.0; a maxPower of 11.0 gives
      // 11.0, 10.75, 10.5, 10.25, 10.0. Below 10.0 the list is empty.
      for (double power = maxPower; power >= ReaderUtilities.POWER_MINIMUM_DBM; power -= ReaderUtilities.POWER_STEP_DBM)
      {
        this.SelectableTxPowerLevels.Add(power);
      }
    }
    #endregion Methods

    #region Properties
    /// <summary>
    /// The antenna number.
    /// </summary>
    public UInt16 AntennaNumber { get; }

    /// <summary>
    /// Read/write wrapper for flag indicating if the antenna is enabled for transmission.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Read-only wrapper for power levels to be stored in configuration.
    /// </summary>
    public ObservableCollection<double> SelectableTxPowerLevels { get; }

    /// <summary>
    /// Read/write wrapper for the TX power stored for an antenna.
    /// </summary>
    public double TxPower { get; set; }
    #endregion Properties
  }
}
