/*
 * Turns a byte range into a lazy sequence of bits, highest bit of each byte first, and reads
 * fixed-width integers from that sequence. Create supplies the enumerator that Read, Nibble and
 * Int32 then consume, and each read advances it.
 */
using System.Collections.Generic;

namespace ROFTools.Common.Helpers
{
    public static class BitStream
    {
        public static IEnumerator<bool> Create(byte[] data, uint offset, ushort length)
        {
            for (; length > 0; length--)
            {
                byte bitMask = 0x80;
                for (int bitsLeft = 8; bitsLeft > 0; bitsLeft--)
                {
                    yield return (data[offset] & bitMask) != 0;
                    bitMask = (byte) (bitMask >> 1);
                }

                offset++;
            }
        }

        public static int Int32(this IEnumerator<bool> stream)
        {
            return stream.Read(32);
        }

        public static int Nibble(this IEnumerator<bool> stream)
        {
            return stream.Read(4);
        }

        public static int Read(this IEnumerator<bool> stream, int nBits)
        {
            int ret = 0;

            // Bits fill the result from its top bit down, so bits 1,0,1,0 read as a nibble give
            // 10. The mask is shifted as uint so that a 32-bit mask starting at the sign bit
            // shifts without copying that bit back in.
            int mask = 1 << (nBits - 1);
            for (int n = nBits; n > 0; n--)
            {
                stream.MoveNext();

                if (stream.Current)
                    ret |= mask;

                mask = (int) ((uint) mask >> 1);
            }

            return ret;
        }
    }
}
