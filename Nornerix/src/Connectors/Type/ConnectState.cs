using System;

namespace Nornerix.Connectors.Type
{
    /// <summary>
    /// Defines a set of values that are used to specify a connector state.
    /// </summary>
    public enum ConnectState
    {
        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnect,
        /// <summary>
        /// Connected
        /// </summary>
        Connected,
        /// <summary>
        /// Connecting
        /// </summary>
        Connecting
    }
}
