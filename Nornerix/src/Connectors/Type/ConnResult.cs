/*
 * Integer result codes for connection attempts, with 0 for success and negative values for
 * failures, plus a lookup that turns a code into a readable message.
 */
namespace Nornerix.Connectors.Type
{
    public static class ConnResult
    {
        public const int Success = 0;
        /// <summary>
        /// Codes from -1001 to -1019 describe specific setup steps: address, port, baud rate,
        /// services, and antenna and device queries. Gaps in the numbering, such as -1006 to -1008,
        /// have no constant.
        /// </summary>
        public const int Timeout = -1001;
        public const int InvalidAddress = -1002;
        public const int OutOfRangePortNum = -1003;
        public const int InvalidPortName = -1004;
        public const int InvalidBaudrate = -1005;
        public const int InvalidConnectionParameter = -1009;
        public const int FailStartCommService = -1010;
        public const int FailStopCommService = -1011;
        public const int FailInit = -1012;
        public const int InvalidAntenna = -1013;
        public const int FailGetVersion = -1014;
        public const int FailGetEchoDetectAntenna = -1015;
        public const int FailGetAntParamEx = -1016;
        public const int FailSetAntParam = -1017;
        public const int FailStartService = -1018;
        public const int FailGetDevName = -1019;
        /// <summary>
        /// The generic disconnect and connect failures sit apart, at the end of the range.
        /// </summary>
        public const int FailDisconnect = -1998;
        public const int FailConnect = -1999;

        /// <summary>
        /// Maps a code to its message with a switch on the constants above; for example, -1003
        /// gives "Out of range port number".
        /// </summary>
        public static string ToString(int result)
        {
            switch (result)
            {
                case Success:
                    return "Success";
                case Timeout:
                    return "Timeout";
                case InvalidAddress:
                    return "Invalid address";
                case OutOfRangePortNum:
                    return "Out of range port number";
                case InvalidPortName:
                    return "Invalid port name";
                case InvalidBaudrate:
                    return "Invalid baudrate";
                case InvalidConnectionParameter:
                    return "Invalid connection parameter";
                case FailStartCommService:
                    return "Failed to start communication service";
                case FailStopCommService:
                    return "Failed to stop communication service";
                case FailInit:
                    return "Failed to initialize communication";
                case InvalidAntenna:
                    return "Invalid all antenna";
                case FailGetVersion:
                    return "Failed to get firmware version";
                case FailGetEchoDetectAntenna:
                    return "Failed to get echo detection antenna";
                case FailGetAntParamEx:
                    return "Failed to get antenna extension parameter";
                case FailSetAntParam:
                    return "Failed to set antenna parameter";
                case FailStartService:
                    return "Failed to start service";
                case FailGetDevName:
                    return "Failed to get device name";
                case FailDisconnect:
                    return "Failed to disconnect";
                case FailConnect:
                    return "Failed to connect";
            }

            // Any value without a case, including the gaps in the numbering, falls through to this
            // fallback text instead of throwing.
            return "Unknown Error";
        }
    }
}
