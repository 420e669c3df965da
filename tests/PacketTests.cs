/*
 * Builds packets with Module1.ETHPacket and decodes them in place with Module1.CodeKi, through
 * Decode, which pins the array.
 */
using Xunit;

namespace TELVATIX.Tests
{
    public unsafe class PacketTests
    {
        private static bool Decode(byte[] packet)
        {
            fixed (byte* data = packet)
            {
                return Module1.CodeKi(data, packet.Length);
            }
        }

        [Fact]
        public void CodeKiDecodesAnEncodedPacket()
        {
            byte[] packet = Module1.ETHPacket(7, 300, new byte[] { 1, 2, 250 });
            // Before decoding, the first byte is not 35. After decoding, the packet reads 35, 45,
            // 62, then command 7, then id 300 as 44 and 1, then the payload.
            Assert.NotEqual(35, packet[0]);
            Assert.True(Decode(packet));
            Assert.Equal(new byte[] { 35, 45, 62, 7, 1, 44, 1, 2, 250 }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(packet, 9)));
            Assert.Equal(300, Module1.PacketID);
        }

        [Fact]
        public void CodeKiRefusesABadHeaderAndATamperedByte()
        {
            byte[] header = Module1.ETHPacket(7, 9, new byte[] { 1, 2, 3 });
            // Flipping one header bit must make CodeKi return false, and so must flipping a bit of
            // byte 7.
            header[1] ^= 1;
            Assert.False(Decode(header));
            byte[] tampered = Module1.ETHPacket(7, 9, new byte[] { 1, 2, 3 });
            tampered[7] ^= 4;
            Assert.False(Decode(tampered));
        }
    }
}
