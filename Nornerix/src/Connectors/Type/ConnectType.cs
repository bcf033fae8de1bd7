using System;

namespace Nornerix.Connectors.Type
{
    /// <summary>
    /// Defines a set of values that are used to specify a connector type.
    /// </summary>
    public enum ConnectType
    {
        /// <summary>
        /// TCP Client
        /// </summary>
        TcpClient,

        /// <summary>
        /// TCP Server
        /// </summary>
        TcpServer,

        /// <summary>
        /// Serial port
        /// </summary>
        SerialPort,
    }
}
