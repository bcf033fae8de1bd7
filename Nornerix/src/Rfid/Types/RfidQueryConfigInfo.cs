using Nornerix.Util.Diagnostics;


namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Packs the query settings into one integer: target in bit 4, session in bits 5-6, selection
    /// in bits 7-8. Bits 0-3 and everything above bit 8 are left at zero.
    /// </summary>
    public class RfidQueryConfigInfo
    {
        private static readonly string TAG = typeof(RfidQueryConfigInfo).Name;

        const bool E = true;  //!< Enable the Error log.
        const bool I = true; //!< Enable the Information log.

        #region Target

        /// <summary>
        /// Get and set the value of the query target.
        /// </summary>
        public TargetType Target { get; set; }

        #endregion // Target

        #region Session

        /// <summary>
        /// Get and set the value of the session of a query.
        /// </summary>
        public SessionType Session { get; set; }

        #endregion // Session

        #region Selection

        /// <summary>
        /// Get and set the value of the selection for query.
        /// </summary>
        public SelectionType Selection { get; set; }

        #endregion // Selection


        /// <summary>
        /// Create an instance of RfidQueryConfigInfo class with no parameter.
        /// </summary>
        public RfidQueryConfigInfo()
        {
            // With A, S0 and All as the defaults, GetValue returns whatever those members pack to.
            Target = TargetType.A;
            Session = SessionType.S0;
            Selection = SelectionType.All;
        }

        /// <summary>
        /// Create an instance of RfidQueryConfigInfo class with target, session and selection.
        /// </summary>
        /// <param name="target">Target tag for QUERY command.</param>
        /// <param name="session">Session for QUERY command.</param>
        /// <param name="selection">Selection for QUERY command.</param>
        public RfidQueryConfigInfo(TargetType target, SessionType session, SelectionType selection)
        {
            Target = target;
            Session = session;
            Selection = selection;
        }

        /// <summary>
        /// Create an instance of RfidQueryConfigInfo class with a query configuration value.
        /// </summary>
        /// <param name="value">Pack up query configuration value.</param>
        public RfidQueryConfigInfo(int value)
        {
            SetValue(value);
        }


        #region SetValue

        /// <summary>
        /// Split a value, and set them.
        /// </summary>
        /// <param name="value">Pack up query configuration value</param>
        public void SetValue(int value)
        {
            // Each field is masked to its width, so bits outside 4-8 of the value never affect the
            // result.
            Target = (TargetType)((value >> 4) & 0b0000_0001);
            Session = (SessionType)((value >> 5) & 0b0000_0011);
            Selection = (SelectionType)((value >> 7) & 0b0000_0011);

            ATrace.i(TAG, I, "INFO. SetValue({0:X08}) - [{1}]", value, ToString());
        }

        #endregion // SetValue

        #region GetValue

        /// <summary>
        /// Pack up all configuration values as an integer.
        /// </summary>
        /// <returns>Packed values (query configuration)</returns>
        public int GetValue()
        {
            int value = 0;

            #region Query configurations

            // Only the low bit of Target, the low two of Session and the low two of Selection are
            // kept, so a member numbered outside those ranges does not round-trip.
            int _target = ((int)Target & 0b0000_0001) << 4;
            int _session = ((int)Session & 0b0000_0011) << 5;
            int _selection = ((int)Selection & 0b0000_0011) << 7;

            #endregion // Query configurations

            // The fields never overlap, so adding them gives the same result as a bitwise OR. For
            // example, target 1, session 2 and selection 3 give 16 + 64 + 384 = 0x1D0.
            value = _target
                  + _session
                  + _selection;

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
            return string.Format("{0}, {1}, {2}",
                                Target,
                                Session,
                                Selection);
        }

        #endregion // ToString
    }
}
