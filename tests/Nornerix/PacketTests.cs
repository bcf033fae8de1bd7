/*
 * Checks the ANetworkLib PacketBuilder and PacketParser. Plain writes store raw values in the
 * chosen byte order. Ex writes put a one-byte length before the value. A parser reading the same
 * sequence recovers every value and throws InsufficientMemoryException when input runs short or an
 * Ex length does not fit the type. MacAddress parsing, equality and formatting are also covered.
 */
using System;
using System.Net;
using ANetworkLib.Types;
using ANetworkLib.Utils;
using Xunit;

namespace Tests.Nornerix
{
    public class PacketTests
    {
        [Theory]
        [InlineData(false, new byte[] { 0x01, 0x02, 0x03, 0x04 })]
        [InlineData(true, new byte[] { 0x04, 0x03, 0x02, 0x01 })]
        public void BuilderAndParser_RoundTripInTheChosenByteOrder(bool littleEndian, byte[] intBytes)
        {
            byte[] packet;
            using (PacketBuilder builder = new PacketBuilder(littleEndian))
            {
                builder.Write(0x01020304);
                builder.Write((short)-2);
                builder.Write(true);
                builder.Write("AB");
                builder.WriteEx(0x11223344u);
                builder.WriteEx(IPAddress.Parse("192.168.0.1"));
                builder.WriteEx(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF });
                builder.WriteEx("xyz");
                // A field longer than its one-byte prefix can tell is refused, and nothing is written.
                Assert.Throws<ArgumentOutOfRangeException>(() => builder.WriteEx(new string('x', 256)));
                packet = builder.GetBytes();
            }

            // The first four bytes show the int in the chosen order, with the most significant
            // byte first when littleEndian is false.
            Assert.Equal(intBytes, new ArraySegment<byte>(packet, 0, 4));
            // Offsets traced: int 4 + short 2 + bool 1 + "AB" 2 = 9 bytes, so byte 9 is the Ex
            // length prefix of the uint, which is 4.
            Assert.Equal(4, packet[9]);
            using (PacketParser parser = new PacketParser(littleEndian, packet))
            {
                Assert.Equal(0x01020304, parser.ReadInt32());
                Assert.Equal(-2, parser.ReadInt16());
                Assert.True(parser.ReadBool());
                Assert.Equal("AB", parser.ReadString(2));
                Assert.Equal(0x11223344u, parser.ReadUInt32Ex());
                Assert.Equal(IPAddress.Parse("192.168.0.1"), parser.ReadIPAddressEx());
                Assert.Equal("AA:BB:CC:DD:EE:FF", parser.ReadMacAddressEx().ToString());
                Assert.Equal("xyz", parser.ReadStringEx());
                // Zero bytes left shows every field was read back and the refused 256-character
                // write added nothing.
                Assert.Equal(0, parser.Length);
            }
        }

        [Fact]
        public void Parser_ThrowsOnTruncatedInput_AndOnAWrongExLength()
        {
            // Three bytes cannot hold a 32-bit int.
            Assert.Throws<InsufficientMemoryException>(() => new PacketParser(new byte[] { 1, 2, 3 }).ReadInt32());
            // The prefix promises four bytes, but only two follow.
            Assert.Throws<InsufficientMemoryException>(() => new PacketParser(new byte[] { 4, 1, 2 }).ReadInt32Ex());
            // The prefix promises one byte, but none follows.
            Assert.Throws<InsufficientMemoryException>(() => new PacketParser(new byte[] { 1 }).ReadByteEx());
            Assert.Throws<InsufficientMemoryException>(() => new PacketParser(new byte[] { 1 }).ReadBoolEx());
            // Enough bytes are present, but a prefix of 4 does not match a 16-bit value, so the
            // read is refused.
            Assert.Throws<InsufficientMemoryException>(() => new PacketParser(new byte[] { 4, 0, 0, 0, 1 }).ReadInt16Ex());
        }

        [Fact]
        public void MacAddress_ParsesHexParts_ComparesByValue_AndPrintsWithColons()
        {
            // The non-hex part "zz" becomes 00, and the missing parts are padded with zeros to six
            // bytes.
            MacAddress mac = new MacAddress("00:1a:FF:zz");

            Assert.Equal("00:1A:FF:00:00:00", mac.ToString());
            // A three-byte array compares equal to the padded address, so comparison is by the
            // six-byte value.
            Assert.True(mac == new MacAddress(new byte[] { 0x00, 0x1A, 0xFF }));
            // The second argument sets the separator used to split the text, here '-' instead of
            // ':'.
            Assert.Equal(mac.GetHashCode(), new MacAddress("00-1A-FF-00-00-00", '-').GetHashCode());
            Assert.True(mac != new MacAddress("00:1A:FE"));
            Assert.False(mac.Equals(null));
            MacAddress none = null;
            // == and != accept null references on either side without throwing.
            Assert.True(none == null);
            Assert.True(none != mac);
        }
    }
}
