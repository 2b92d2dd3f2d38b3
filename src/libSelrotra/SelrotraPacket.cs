/*
 * A packet in a 128-byte buffer, laid out as a type byte, a length byte, then the payload;
 * dupAsCookedPacketBytes gives the wire form with a trailing checksum.
 */
namespace libSelrotra
{
    public class SelrotraPacket : PacketBuffer
    {
        private const int MAX_PACKET = 128;

        public SelrotraPacket()
        {
            setCapacity(MAX_PACKET);
        }

        public SelrotraPacket(int packetType)
        {
            setCapacity(MAX_PACKET);
            writeByte(packetType);
            writeByte(0);
        }

        public SelrotraPacket(int packetType, int packetLength, byte[] payload)
        {
            setCapacity(MAX_PACKET);
            writeByte(packetType);
            writeByte(packetLength);
            for (int i = 0; i < payload.Length; i++)
            {
                writeByte(payload[i]);
            }
        }

        public static byte calcChecksum(byte[] data, int lo, int hi)
        {
            long sum = 0;
            for (int i = lo; i < hi && i < data.Length; ++i)
            {
                sum += data[i];
            }
            // Sum of the bytes from lo up to but not including hi, modulo 256: 0x80 plus 0x90
            // gives 0x10.
            return (byte)(sum & 0xFF);
        }

        public byte[] dupAsCookedPacketBytes()
        {
            int nBytes = size() + 1;
            byte[] data = new byte[nBytes];
            int i = 0, n = size();

            for (i = 0; i < n; i++)
                data[i] = peek(i);

            // Byte 1 gets the real content size before the checksum is taken, so the checksum
            // covers it; type 5 with payload 1,2 gives 5,4,1,2 and checksum 12.
            data[1] = (byte)n;
            data[nBytes - 1] = calcChecksum(data, 0, n);

            return data;
        }

    }


}
