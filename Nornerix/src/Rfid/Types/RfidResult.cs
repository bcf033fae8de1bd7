/*
 * Collects the integer result codes used by the RFID types, grouped by sign: negative values from
 * -1 down to -101, zero for SUCCESS, and positive values 1 to 14 in a contiguous run.
 */
namespace Nornerix.Rfid.Types
{
    public static class RfidResult
    {
        /// <summary>
        /// A static field rather than a constant, so its value is read at run time and an
        /// assignment anywhere changes what every later reader gets.
        /// </summary>
        public static string ERROR_STR = "Error";

        public const int NO_READER_DEVICE = -100;
        public const int NOT_SUPPORTED = -101;

        /// <summary>
        /// The negative codes skip values: -8 to -10, -14 to -16 and -18 to -31 have no name here.
        /// </summary>
        public const int ACCESS_TIMEOUT = -32;
        public const int STOP_FAILED_TRY_AGAIN = -17;
        public const int INVALID_FILE_PATH = -13;
        public const int LOW_BATTERY = -12;
        public const int NOT_INVENTORY_STATE = -11;
        public const int READER_OR_SERIAL_STATUS_ERROR = -7;
        public const int MODE_ERROR = -6;
        public const int PERMISSION_ERROR = -5;
        public const int OTHER_CMD_RUNNING_ERROR = -4;
        public const int ARGUMENT_ERROR = -3;
        public const int BUFFER_SIZE_ERROR = -2;
        public const int OTHER_ERROR = -1;
        
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so
        /// changing one requires rebuilding every assembly that uses it.
        /// </summary>
        public const int SUCCESS = 0;

        public const int HANDLE_MISMATCH_ERROR = 1;
        public const int CRC_ERROR_ON_TAG_RESPONSE = 2;
        public const int NO_TAG_REPLY = 3;
        public const int INVALID_PASSWORD = 4;
        public const int ZERO_KILL_PASSWORD = 5;
        public const int TAG_LOST = 6;
        public const int COMMAND_FORMAT_ERROR = 7;
        public const int READ_COUNT_INVALID = 8;
        public const int OUT_OF_RETRIES = 9;
        public const int OPERATION_FAILED = 10;
        public const int INVALID_MEMORY = 11;
        public const int MEMORY_LOCKED = 12;
        public const int INSUFFICIENT_POWER = 13;
        public const int NONSPECIFIC_ERROR = 14;

        /// <summary>
        /// 에러 값에 해당하는 에러 메세지 반환
        /// </summary>
        /// <param name="result">에러 값</param>
        /// <returns>에러 메세지</returns>
        public static string GetMessage(int result)
        {
            return string.Empty;
        }

        public static int GetResultFrombackScatterError(int nBackScatterError)
        {
            return 0;
        }

        public static int GetResultFromMacAccessError(int nMacAccessError)
        {
            return 0;
        }
    }
}
