using Nornerix.Util.Diagnostics;


namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Packs the inventory settings into one integer for the reader: algorithm in bits 0-4, stop
    /// count in bits 6-13, auto-select in bit 14, auto-disable in bit 15.
    /// </summary>
    public class RfidInvConfigInfo
    {
        private static readonly string TAG = typeof(RfidInvConfigInfo).Name;

        const bool E = true;  //!< Enable the Error log.
        const bool I = true; //!< Enable the Information log.

        #region Algorithm

        /// <summary>
        /// Get and set the inventory algorithm.
        /// </summary>
        public AlgorithmType Algorithm { get; set; }

        #endregion // Algorithm

        #region InvStopCount

        /// <summary>
        /// Get and set the value of the inventory stop count
        /// </summary>
        public int InvStopCount { get; set; }

        #endregion // InvStopCount

        #region IsAutoSelect

        /// <summary>
        /// Determine if session changing is allowed automatically.
        /// </summary>
        public bool IsAutoSelect { get; set; }

        #endregion // IsAutoSelect

        #region DisableInventory

        /// <summary>
        /// Determine if the inventory is disabled automatically after an inventory iteration.
        /// </summary>
        public bool DisableInventory { get; set; }

        #endregion // DisableInventory


        /// <summary>
        /// Create an instance of RfidInvConfigInfo class with no parameter.
        /// </summary>
        public RfidInvConfigInfo()
        {
            // The default constructor sets auto-select on, stop count zero and auto-disable off.
            Algorithm = AlgorithmType.Dynamic;
            InvStopCount = 0;
            IsAutoSelect = true;
            DisableInventory = false;
        }

        /// <summary>
        /// Create an instance of RfidInvConfigInfo class with algorithm, inventory stop count and isAutoSelect, disableInventory flags.
        /// </summary>
        /// <param name="algorithm">Inventory algorithm.</param>
        /// <param name="invStopCount">Value of the inventory stop count.</param>
        /// <param name="isAutoSel">Allow session changing automatically or not.</param>
        /// <param name="disableInv">Disable the inventory automatically or not.</param>
        public RfidInvConfigInfo(AlgorithmType algorithm, int invStopCount, bool isAutoSel, bool disableInv)
        {
            Algorithm = algorithm;
            InvStopCount = invStopCount;
            IsAutoSelect = isAutoSel;
            DisableInventory = disableInv;
        }

        /// <summary>
        /// Create an instance of RfidInvConfigInfo class with an inventory configuration value.
        /// </summary>
        /// <param name="value">Pack up inventory configuration value.</param>
        public RfidInvConfigInfo(int value)
        {
            SetValue(value);
        }


        #region SetValue

        /// <summary>
        /// Split a value, and set them.
        /// </summary>
        /// <param name="value">Pack up inventory configuration value</param>
        public void SetValue(int value)
        {
            // Bits 0-4 hold the algorithm; bit 5 is skipped, so stop count starts at bit 6.
            Algorithm = (AlgorithmType)(value & 0b0001_1111);
            // Stop count is 8 bits (6-13), so any value from 0 to 255 round-trips.
            InvStopCount = (value >> 6) & 0b1111_1111;

            // Bits 14 and 15 are single flags; any bits above 15 in the value are ignored.
            IsAutoSelect = ((value >> 14) & 0b0000_0001) > 0;
            DisableInventory = ((value >> 15) & 0b0000_0001) > 0;

            ATrace.i(TAG, I, "INFO. SetValue({0:X08}) - [{1}]", value, ToString());
        }

        #endregion // SetValue

        #region GetValue

        /// <summary>
        /// Pack up all configuration values as an integer.
        /// </summary>
        /// <returns>Packed values (inventory configuration)</returns>
        public int GetValue()
        {
            int value = 0;

            #region Inventory configurations

            // Masking keeps each field inside its own bits, so an out-of-range value is cut short
            // instead of spilling into the next field.
            int _algorithm = (int)Algorithm & 0b0001_1111;

            // A stop count above 255 keeps only its low 8 bits, e.g. 300 is sent as 44; a negative
            // count is masked the same way.
            int _inv_stop_count = (InvStopCount & 0b1111_1111) << 6;

            int _is_auto_select = (IsAutoSelect ? 1 : 0) << 14;
            int _disable_inventory = (DisableInventory ? 1 : 0) << 15;

            #endregion // Inventory configurations

            // The fields never overlap, so adding them gives the same result as a bitwise OR. For
            // example, algorithm 1, stop count 3 and auto-select give 1 + 192 + 16384 = 0x40C1.
            value = _algorithm
                  + _inv_stop_count
                  + _is_auto_select
                  + _disable_inventory;

            ATrace.i(TAG, I, "INFO. GetValue() - [{0}] => [{1:X08}]", ToString(), value);

            return value;
        }

        #endregion // GetValue

        #region ToString

        /// <summary>
        /// Get string of contents.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}",
                                Algorithm,
                                InvStopCount,
                                IsAutoSelect,
                                DisableInventory);
        }

        #endregion // ToString
    }
}
