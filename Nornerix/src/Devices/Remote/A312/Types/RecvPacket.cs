/*
 * Pairs a received command with its payload; the constructor sets both values, and other code can
 * only read them.
 */
using Nornerix.Devices.Remote.A312.Protocol.Types;

namespace Nornerix.Devices.Remote.A312.Types
{
    internal class RecvPacket
    {
        public A312Command Command { get; private set; }
        public byte[] Data { get; private set; }

        public RecvPacket(A312Command cmd, byte[] data)
        {
            Command = cmd;
            Data = data;
        }
    }
}
