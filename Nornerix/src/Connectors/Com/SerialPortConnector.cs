/*
 * Opens and drives one serial port through the Connector contract. The settings (port name, baud
 * rate, parity, data bits and stop bits) live in a DCB value and are copied into the base Address
 * and Port, with Port holding the baud rate. Connect checks State, marks Connecting and opens the
 * port on a pool task, so the caller learns the outcome only from the later state change. State
 * combines the stored m_State with whether the SerialPort exists and is open. Write and Read use
 * m_ComPort directly and return false or null when it is absent or the call throws, and
 * CloseSerialPort always leaves m_ComPort null.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using Nornerix.Connectors.Type;
using Nornerix.Util.Diagnostics;

namespace Nornerix.Connectors.Com
{
    public class SerialPortConnector : Connector
    {
        private const bool E = true;
        private const bool I = true;

        private const bool SEND = true;
        private const bool RECV = true;

        /// <summary>
        /// Null until the connect task creates the port, and null again after CloseSerialPort;
        /// Write and Read check it before use.
        /// </summary>
        private SerialPort m_ComPort;
        /// <summary>
        /// Holds the last requested settings. The constructors and the Connect overloads replace it
        /// as a whole, and the connect task reads it when it builds the SerialPort.
        /// </summary>
        private DCB m_Dcb;

        /// <summary>
        /// Defaults to 115200 baud, no parity, 8 data bits and one stop bit, and leaves PortName
        /// empty, so a port name has to come from a Connect overload that takes one.
        /// </summary>
        public SerialPortConnector() : base(typeof(SerialPortConnector).Name, ConnectType.SerialPort)
        {
            m_ComPort = null;
            m_Dcb = new DCB()
            {
                PortName = String.Empty,
                BaudRate = 115200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One
            };

            // Base Address holds the port name and Port holds the baud rate, not a network port.
            Address = m_Dcb.PortName;
            Port = m_Dcb.BaudRate;
        }

        /// <summary>
        /// The shorter constructors fill in None parity, 8 data bits and one stop bit, then
        /// delegate to the full constructor.
        /// </summary>
        public SerialPortConnector(string portName, int baudRate) :
            this(portName, baudRate, Parity.None, 8, StopBits.One)
        {
        }

        public SerialPortConnector(string portName, int baudRate, Parity parity) :
            this(portName, baudRate, parity, 8, StopBits.One)
        {
        }

        public SerialPortConnector(string portName, int baudRate, Parity parity, int dataBits) :
            this(portName, baudRate, parity, dataBits, StopBits.One)
        {
        }

        public SerialPortConnector(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) : base(typeof(SerialPortConnector).Name, ConnectType.SerialPort)
        {
            m_ComPort = null;
            m_Dcb = new DCB()
            {
                PortName = portName,
                BaudRate = baudRate,
                Parity = parity,
                DataBits = dataBits,
                StopBits = stopBits
            };

            Address = m_Dcb.PortName;
            Port = m_Dcb.BaudRate;
        }

        /// <summary>
        /// Bundles the settings. ToString gives, for example, "[COM3], 115200, None, 8, One", which
        /// appears in the messages and in the connector's ToString.
        /// </summary>
        private struct DCB
        {
            public string PortName;
            public int BaudRate;
            public Parity Parity;
            public int DataBits;
            public StopBits StopBits;

            public override string ToString()
            {
                return String.Format("[{0}], {1}, {2}, {3}, {4}", PortName, BaudRate, Parity, DataBits, StopBits);
            }
        }

        /// <summary>
        /// Connecting is checked first because the port object does not exist until the task opens
        /// it. Otherwise Connected needs both the stored state and an open port, so a port closed
        /// underneath reads Disconnect.
        /// </summary>
        public override ConnectState State
        {
            get
            {
                if (m_State == ConnectState.Connecting)
                    return m_State;

                if (m_ComPort == null)
                    return ConnectState.Disconnect;

                if (m_ComPort.IsOpen && m_State == ConnectState.Connected)
                    return m_State;

                return ConnectState.Disconnect;
            }
        }

        /// <summary>
        /// These overloads default to None parity, 8 data bits and one stop bit, as the
        /// constructors do.
        /// </summary>
        public bool Connect(string portName, int baudRate)
        {
            return Connect(portName, baudRate, Parity.None, 8, StopBits.One);
        }

        public bool Connect(string portName, int baudRate, Parity parity)
        {
            return Connect(portName, baudRate, parity, 8, StopBits.One);
        }

        public bool Connect(string portName, int baudRate, Parity parity, int dataBits)
        {
            return Connect(portName, baudRate, parity, dataBits, StopBits.One);
        }

        public bool Connect(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // Checked before m_Dcb is replaced, so a busy connector keeps the settings of the port
            // it has open or is opening.
            if (State != ConnectState.Disconnect)
            {
                ATrace.e(TAG, E, "ERROR. Connect([{0}], {1}, {2}, {3}, {4}) - Failed to already opened serial port", portName, baudRate, parity, dataBits, stopBits);
                return false;
            }

            m_Dcb = new DCB()
            {
                PortName = portName,
                BaudRate = baudRate,
                Parity = parity,
                DataBits = dataBits,
                StopBits = stopBits
            };

            Address = m_Dcb.PortName;
            Port = m_Dcb.BaudRate;

            // Connect() repeats the state check and then starts the open.
            return Connect();
        }

        /// <summary>
        /// Returning true only means the open has started; State reads Connecting from here on. A
        /// failure ends in SetState(Disconnect, -1999), and a Disconnect while the port opens
        /// closes it again.
        /// </summary>
        public override bool Connect()
        {
            if (State != ConnectState.Disconnect)
            {
                ATrace.e(TAG, E, "ERROR. Connect() - Failed to already opened serial port [{0}]", m_Dcb);
                return false;
            }

            // Set before the task is queued, so a second Connect, or a read of State, sees
            // Connecting at once.
            SetState(ConnectState.Connecting);
            Task.Run(() =>
            {
                try
                {
                    // Runs on a pool thread. SerialPort.Open can block, or throw when the port is
                    // missing or in use, and the catch turns any such failure into a Disconnect.
                    m_ComPort = new SerialPort(m_Dcb.PortName, m_Dcb.BaudRate, m_Dcb.Parity, m_Dcb.DataBits, m_Dcb.StopBits);
                    m_ComPort.Open();
                }
                catch (Exception error)
                {
                    ATrace.e(TAG, E, error, "ERROR. Connect() - Failed to open serial port [{0}] [{1}]", m_Dcb, error.Message);

                    // CloseSerialPort catches any exception from Close and nulls the field in both
                    // cases, so this path works even when the SerialPort constructor itself threw.
                    CloseSerialPort();
                    SetState(ConnectState.Disconnect, ConnResult.FailConnect);
                    return;
                }

                if (m_State != ConnectState.Connecting)
                {
                    CloseSerialPort();
                    return;
                }

                SetState(ConnectState.Connected);
            });


            // Reached right after the task is queued, so this message does not mean the port is
            // open.
            ATrace.i(TAG, I, "INFO. Connect() - [{0}]", m_Dcb);

            return true;
        }

        /// <summary>
        /// With isAsync true, the port is closed and Disconnect reported on the calling thread.
        /// Otherwise both happen on a pool task and this method returns first.
        /// </summary>
        public override void Disconnect(bool isAsync, int result)
        {
            if (isAsync)
            {
                CloseSerialPort();
                SetState(ConnectState.Disconnect, result);
            }
            else
            {
                Task.Run(() =>
                {
                    CloseSerialPort();
                    SetState(ConnectState.Disconnect, result);
                });
            }

            ATrace.i(TAG, I, "INFO. Disconnect({0}, {1})", isAsync, result);
        }

        /// <summary>
        /// SerialPort.Write sends the whole range or throws, for example on WriteTimeout, so no
        /// partial-write loop is needed; any exception becomes false.
        /// </summary>
        public override bool Write(byte[] data, int offset, int size)
        {
            if (m_ComPort == null)
            {
                ATrace.e(TAG, E, "ERROR. Write([{0}], {1}, {2}) - Failed to invalid serial port", ATrace.Dump(data, offset, size), offset, size);
                return false;
            }

            try
            {
                m_ComPort.Write(data, offset, size);
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. Write([{0}], {1}, {2}) - Failed to write data [{3}]", ATrace.Dump(data, offset, size), offset, size, error.Message);
                return false;
            }

            ATrace.i(TAG, SEND, "SEND. [{0}]", ATrace.Dump(data, offset, size));

            return true;
        }

        public override byte[] Read()
        {
            if (m_ComPort == null)
            {
                ATrace.e(TAG, E, "ERROR. Read() - Failed to invalid serial port");
                return null;
            }

            byte[] buffer;

            try
            {
                // A fresh array of MAX_RECEIVE_BUFFER_SIZE is made on each call. SerialPort.Read
                // blocks until at least one byte arrives or ReadTimeout elapses, and a timeout
                // lands in the catch and returns null.
                buffer = new byte[MAX_RECEIVE_BUFFER_SIZE];

                int readLen;
                if ((readLen = m_ComPort.Read(buffer, 0, buffer.Length)) <= 0)
                {
                    ATrace.e(TAG, E, "ERROR. Read() - Failed to read data");
                    return null;
                }

                // Trimmed to the bytes actually read: if 12 bytes arrive, the caller gets a
                // 12-element array, so its Length is the data length.
                Array.Resize(ref buffer, readLen);
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. Read() - Failed to read data [{0}]", error.Message);
                return null;
            }

            ATrace.i(TAG, RECV, "RECV. [{0}]", ATrace.Dump(buffer));

            return buffer;
        }

        /// <summary>
        /// Reports the settings, not whether the port is open.
        /// </summary>
        public override string ToString()
        {
            return m_Dcb.ToString();
        }

        /// <summary>
        /// Does not touch m_State. Each caller follows it with SetState, except the
        /// cancelled-connect path, which keeps the state the Disconnect already set.
        /// </summary>
        private void CloseSerialPort()
        {
            try
            {
                m_ComPort.Close();
            }
            catch (Exception error)
            {
                ATrace.e(TAG, E, error, "ERROR. CloseSerialPort() - Failed to close serial port [{0}]", error.Message);
                m_ComPort = null;
                return;
            }

            m_ComPort = null;

            ATrace.i(TAG, I, "INFO. CloseSerialPort()");
        }
    }
}
