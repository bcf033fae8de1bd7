/*
 * Checks A312PacketAssembly in both directions. BuildPacket turns a block into a frame, and
 * Enqueue followed by repeated ReadPacket calls recovers blocks from buffered bytes. The buffered
 * bytes may arrive in pieces, start with junk, hold several frames, or include a frame whose check
 * byte is wrong.
 */
using System.Linq;
using Nornerix.Devices.Remote.A312.Protocol.Packets;
using Nornerix.Devices.Remote.A312.Protocol.Types;
using Xunit;

namespace Tests.Nornerix
{
    public class A312PacketAssemblyTests
    {
        private static byte[] Frame(A312Command cmd, params byte[] data)
        {
            // Frames are built by the same class the read tests parse, so those tests exercise the
            // exact layout BuildPacket emits.
            return new A312PacketAssembly().BuildPacket(new A312PacketBlock(cmd, 7, data.Length, data));
        }

        [Fact]
        public void BuildPacket_FramesHeaderLittleEndianLengthAndXorOfTheData()
        {
            // Traced: two header bytes, the command byte, 7, the length 2 as 2,0 in little-endian
            // order, the data, then the check byte 0x0F ^ 0xF0 = 0xFF. With no data the length is
            // 0,0 and the check byte is 0.
            Assert.Equal(new byte[] { 0x43, 0x4D, 0x31, 7, 2, 0, 0x0F, 0xF0, 0xFF }, Frame(A312Command.CMD_PC_GET_VERSION, 0x0F, 0xF0));
            Assert.Equal(new byte[] { 0x43, 0x4D, 0x2A, 7, 0, 0, 0 }, Frame(A312Command.CMD_PC_START_INVENTORY));
        }

        [Fact]
        public void ReadPacket_JoinsASplitFrame_AndSkipsJunkBeforeTheHeader()
        {
            A312PacketAssembly assembly = new A312PacketAssembly();
            // The junk holds a lone 0x43 that matches the first header byte but not the second, so
            // the reader must resynchronise past it.
            byte[] frame = new byte[] { 0x00, 0x43, 0x99 }.Concat(Frame(A312Command.CMD_PC_GET_VERSION, 1, 2, 3)).ToArray();

            // Eight bytes are three of junk plus five of the frame, which is short of the full
            // length field, so no block can be returned yet.
            assembly.Enqueue(frame.Take(8).ToArray());
            Assert.Null(assembly.ReadPacket());
            assembly.Enqueue(frame.Skip(8).ToArray());
            A312PacketBlock block = assembly.ReadPacket();

            Assert.Equal(A312Command.CMD_PC_GET_VERSION, block.Cmd);
            Assert.Equal(new byte[] { 1, 2, 3 }, block.Data);
            // Size 0 shows the junk and the whole frame were consumed from the buffer.
            Assert.Equal(0, assembly.Size);
        }

        [Fact]
        public void ReadPacket_ReturnsTwoFramesOfOneRead_AndDropsAFrameWithABadBcc()
        {
            A312PacketAssembly assembly = new A312PacketAssembly();
            byte[] bad = Frame(A312Command.CMD_PC_READ_OEM, 5, 6);
            // Flipping the last byte corrupts only the check byte, leaving the header and length
            // intact.
            bad[bad.Length - 1] ^= 0xFF;
            assembly.Enqueue(Frame(A312Command.CMD_PC_GET_DI, 1).Concat(bad).Concat(Frame(A312Command.CMD_PC_GET_VERSION, 9)).ToArray());

            Assert.Equal(A312Command.CMD_PC_GET_DI, assembly.ReadPacket().Cmd);
            // The bad frame uses up one ReadPacket call that returns null, and the following call
            // still finds the next good frame.
            Assert.Null(assembly.ReadPacket());
            A312PacketBlock block = assembly.ReadPacket();
            Assert.Equal(A312Command.CMD_PC_GET_VERSION, block.Cmd);
            Assert.Equal(new byte[] { 9 }, block.Data);
            Assert.Null(assembly.ReadPacket());
        }
    }
}
