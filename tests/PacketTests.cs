using Xunit;

namespace TELVATIX.Tests
{
    public unsafe class PacketTests
    {
        /// <summary>A packet in the board's format, encoded the way the sender does.</summary>
        internal static byte[] Encode(byte type, ushort id, params byte[] payload)
        {
            byte[] packet = new byte[8 + payload.Length];
            packet[0] = 35;
            packet[1] = 45;
            packet[2] = 62;
            packet[3] = type;
            packet[4] = (byte)(id >> 8);
            packet[5] = (byte)id;
            payload.CopyTo(packet, 6);
            ushort sum = 0;
            for (int i = 0; i < packet.Length - 2; i++)
            {
                sum += packet[i];
            }
            packet[packet.Length - 2] = (byte)(sum >> 8);
            packet[packet.Length - 1] = (byte)sum;
            Module1.SetKey(id);
            for (int i = 0; i < packet.Length; i++)
            {
                if (i != 4 && i != 5)
                {
                    packet[i] += Module1.GetCode();
                }
            }
            return packet;
        }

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
            byte[] packet = Encode(7, 300, 1, 2, 250);
            Assert.NotEqual(35, packet[0]);
            Assert.True(Decode(packet));
            Assert.Equal(new byte[] { 35, 45, 62, 7, 1, 44, 1, 2, 250 }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(packet, 9)));
            Assert.Equal(300, Module1.PacketID);
        }

        [Fact]
        public void CodeKiRefusesABadHeaderAndATamperedByte()
        {
            byte[] header = Encode(7, 9, 1, 2, 3);
            header[1] ^= 1;
            Assert.False(Decode(header));
            byte[] tampered = Encode(7, 9, 1, 2, 3);
            tampered[7] ^= 4;
            Assert.False(Decode(tampered));
        }
    }
}
