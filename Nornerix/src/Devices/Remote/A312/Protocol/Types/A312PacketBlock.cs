/*
 * An A312 packet, decoded or waiting to be sent: command, sequence number, payload length and
 * payload. Length is stored apart from Data and is what BuildPacket uses to copy the payload, so
 * the two must agree.
 */
using Nornerix.Util.Diagnostics;

namespace Nornerix.Devices.Remote.A312.Protocol.Types
{
    internal class A312PacketBlock
    {
        public A312Command Cmd { get; }
        public int Seq { get; }
        public int Length { get; }
        public byte[] Data { get; }
        public A312PacketBlock(A312Command cmd, int seq, int length, byte[] data)
        {
            Cmd = cmd;
            Seq = seq;
            Length = length;
            Data = data;
        }
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, [{3}]", Cmd, Seq, Length, ATrace.Dump(Data, " "));
        }
    }
}
