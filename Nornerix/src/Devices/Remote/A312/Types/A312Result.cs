namespace Nornerix.Devices.Remote.A312.Types
{
    /// <summary>
    /// Result codes returned by the protocol layer. Zero means success, values from 0x80 are
    /// failures, and values from 0xF0 are internal packet-handling failures.
    /// </summary>
    public static class A312Result
    {
        public const uint RETURN_OK = 0;            // 성공
        public const uint STOP_ACTION = 0x00000001; // 중지 명령
        public const uint RETURN_FAIL = 0x00000080; // 실패
        public const uint NET_ERROR = 0x00000081;   // 연결 관련 에러
        public const uint PARAM_ERROR = 0x00000082; // 파라미터 에러
        public const uint ALREADY_CONNECT = 0x00000083; // 이미 연결되어 있음
        public const uint READ_TIMEOUT = 0x00000084;    // 읽기 타임 아웃
        public const uint WRITE_TIMEOUT = 0x00000085;   // 쓰기 타임 아웃
        public const uint RETRY_READ = 0x00000086;      // 읽기 동작 다시 시도
        public const uint RETRY_WRITE = 0x00000087;     // 쓰기 동작 다시 시도
        public const uint INVALID_HANDLE = 0x00000088; // Invalid handle
        /// <summary>
        /// Used where the caller needs to check whether the connection is still up.
        /// </summary>
        public const uint ALREADY_DISCONNECT = 0x00000089; // 연결 여부 확인이 필요할 시
        public const uint BUSY = 0x0000008A;
        public const uint INVALID_RESPONSE = 0x0000008B;
        public const uint INVALID_CONNECTION = 0x0000008C; // 관련 명령을 수행하기 위해서 통신 연결이 맺어져 있지 않은 경우

        public const uint SYSTEM_ERROR = 0x000000F0;    // 시스템 에러
        public const uint READ_FAIL = 0x000000F1;   // 내부 Packet을 읽기 실패 시
        public const uint WRITE_FAIL = 0x000000F2;  // 내부 Packet을 쓰기 실패 시
        public const uint BUILD_FAIL = 0x000000F3;  // 내부 Packet을 만들기 실패 시
        public const uint PARSE_FAIL = 0x000000F4;  // 내부 Packet을 분해

        /// <summary>
        /// Other names of the codes above, as the device driver uses them.
        /// </summary>
        public const uint ERR_SUCCESSFUL = RETURN_OK, ERR_NOT_CONNECTED = INVALID_CONNECTION, ERR_DEVICIE_BUSY = BUSY, ERR_INVALID_PARAM = PARAM_ERROR;
        public const uint ERR_PROTOCOL_BUILD_PACKET_DATA = BUILD_FAIL, ERR_PROTOCOL_INVLIAD_DATA = INVALID_RESPONSE;

        /// <summary>
        /// Returns the constant's name for a known code, and an empty string for any other value
        /// rather than a hex form, so log lines may show nothing for an unmapped code.
        /// </summary>
        public static string ToString(uint result)
        {
            switch (result)
            {
                case RETURN_OK:                      return "RETURN_OK";
                case STOP_ACTION:                    return "STOP_ACTION";
                case RETURN_FAIL:                    return "RETURN_FAIL";
                case NET_ERROR:                      return "NET_ERROR";
                case PARAM_ERROR:                    return "PARAM_ERROR";
                case ALREADY_CONNECT:                return "ALREADY_CONNECT";
                case READ_TIMEOUT:                   return "READ_TIMEOUT";
                case WRITE_TIMEOUT:                  return "WRITE_TIMEOUT";
                case RETRY_READ:                     return "RETRY_READ";
                case RETRY_WRITE:                    return "RETRY_WRITE";
                case INVALID_HANDLE:                 return "INVALID_HANDLE";
                case ALREADY_DISCONNECT:             return "ALREADY_DISCONNECT";
                case BUSY:                           return "BUSY";
                case INVALID_RESPONSE:               return "INVALID_RESPONSE";
                case INVALID_CONNECTION:             return "INVALID_CONNECTION";
                case SYSTEM_ERROR:                   return "SYSTEM_ERROR";
                case READ_FAIL:                      return "READ_FAIL";
                case WRITE_FAIL:                     return "WRITE_FAIL";
                case BUILD_FAIL:                     return "BUILD_FAIL";
                case PARSE_FAIL:                     return "PARSE_FAIL";
            }

            return string.Empty;
        }
    }
}
