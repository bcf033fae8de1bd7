/*
 * Exception that carries a raw A312 result code and uses the code's name from A312Result as its
 * message. ToString shows the code as eight hex digits, for example "0x00000085, [WRITE_TIMEOUT]".
 * A code without a name gives an empty message.
 */
using System;

using Nornerix.Devices.Remote.A312.Types;

namespace Nornerix.Devices.Remote.A312.Exceptions
{
    public class A312ResultException: Exception
    {
        public uint Result { get; }
        internal A312ResultException(uint result): base(A312Result.ToString(result))
        {
            Result = result;
        }
        internal A312ResultException(uint result, Exception innerException) : base(A312Result.ToString(result), innerException)
        {
            Result = result;
        }
        public override string ToString()
        {
            return string.Format("0x{0:X08}, [{1}]", Result, Message);
        }
    }
}
