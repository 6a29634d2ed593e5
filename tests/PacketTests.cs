/*
 * Checks the AS3016Packet framing helpers against fixed byte frames: read, single-write and
 * multi-write frames must end in a CRC with its high byte first. DataCheck must accept a reply
 * only when its CRC matches and its function code is a normal one. The second test builds its CRCs
 * with ToModbus itself, so it checks that ToModbus and DataCheck agree rather than checking fixed
 * CRC bytes.
 */
using PelteTor.Modules;
using Xunit;

namespace AS3016.Tests
{
    public class PacketTests
    {
        private readonly AS3016Packet packet = new AS3016Packet();

        [Fact]
        public void FramesCarryTheCrcHighByteFirst()
        {
            // CRC-16/MODBUS of 01 03 00 00 00 0A is 0xCDC5, of 01 06 00 01 00 03 is 0x0B98.
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 10, 0xCD, 0xC5 }, packet.mergeRead(1, 0, 10));
            Assert.Equal(new byte[] { 1, 6, 0, 1, 0, 3, 0x0B, 0x98 }, packet.mergeWrite(1, 1, new byte[] { 0, 3 }));
            // Writing several registers: function 0x10, two-byte register count, one-byte byte count.
            Assert.Equal(new byte[] { 1, 0x10, 0, 1, 0, 2, 4, 0, 10, 1, 2, 0x30, 0x92 },
                packet.mergeWriteMultiple(1, 1, 2, 4, new byte[] { 0, 10, 1, 2 }));
        }

        [Fact]
        public void DataCheckAcceptsOnlyAnIntactNormalReply()
        {
            // A reply with function 3, byte count 2 and one register holding 10; its last two
            // bytes get the CRC of the first five.
            var reply = new byte[] { 1, 3, 2, 0, 10, 0, 0 };
            var crc = packet.ToModbus(reply[..5]);
            reply[5] = crc[0];
            reply[6] = crc[1];
            Assert.True(packet.DataCheck(reply));
            Assert.Equal((short)10, packet.Value(packet.Values(reply)));

            var bad = (byte[])reply.Clone();
            // Changing a data byte after the CRC was computed must make the check fail.
            bad[4] = 11;
            Assert.False(packet.DataCheck(bad));

            // Function 0x83 is 3 with its high bit set, and even with a matching CRC the reply is
            // rejected.
            var exception = new byte[] { 1, 0x83, 2, 0, 0 };
            crc = packet.ToModbus(exception[..3]);
            exception[3] = crc[0];
            exception[4] = crc[1];
            Assert.False(packet.DataCheck(exception));
            // An empty array returns false rather than throwing.
            Assert.False(packet.DataCheck(new byte[0]));
        }
    }
}
