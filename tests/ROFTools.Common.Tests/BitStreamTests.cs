/*
 * Tests that BitStream.Create yields only the bits of the requested byte window, most significant
 * bit first. They also test that Nibble, Read and Int32 put the earliest bit in the highest
 * position of the value.
 */
using ROFTools.Common.Helpers;
using System.Collections.Generic;
using Xunit;

namespace ROFTools.Common.Tests
{
    /// <summary>
    /// BitStream: bit order, the window Create reads, and the values Read assembles.
    /// </summary>
    public class BitStreamTests
    {
        [Fact]
        public void CreateYieldsTheWindowsBitsMostSignificantFirst()
        {
            // Offset 1 and count 2 select 0xA5 and 0x01. The 0xFF bytes on either side would show
            // up as runs of true, so a window that spills over fails.
            IEnumerator<bool> stream = BitStream.Create(new byte[] { 0xFF, 0xA5, 0x01, 0xFF }, 1, 2);
            List<bool> bits = new List<bool>();
            while (stream.MoveNext())
            {
                bits.Add(stream.Current);
            }

            Assert.Equal(new[] { true, false, true, false, false, true, false, true,
                false, false, false, false, false, false, false, true }, bits);
        }

        [Fact]
        public void ReadAndNibbleAssembleTheFirstBitHighest()
        {
            IEnumerator<bool> stream = BitStream.Create(new byte[] { 0xB0, 0x5C }, 0, 2);

            // 0xB0 starts with bits 1011, which read as 11, and then 0000, which read as 0. That
            // leaves all eight bits of 0x5C for Read(8).
            Assert.Equal(11, stream.Nibble());
            Assert.Equal(0, stream.Nibble());
            Assert.Equal(0x5C, stream.Read(8));
        }

        [Fact]
        public void Int32PutsTheFirstBitInTheSignBit()
        {
            Assert.Equal(1, BitStream.Create(new byte[] { 0, 0, 0, 1 }, 0, 4).Int32());
            // 0xFFFFFFFE is -2 in two's complement, which holds only if the first bit read becomes
            // the sign bit.
            Assert.Equal(-2, BitStream.Create(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, 0, 4).Int32());
        }
    }
}
