using System;
using System.IO;
using Xunit;

namespace ROFTools.Common.Tests
{
    /// <summary>
    /// StreamExtensions: an Int32 written comes back, and a short stream says how short it is.
    /// </summary>
    public class StreamExtensionsTests
    {
        [Fact]
        public void WriteThenReadInt32GivesTheValueBack()
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(-123456789);
            stream.Position = 0;

            Assert.Equal(-123456789, stream.ReadInt32());
        }

        [Fact]
        public void ReadInt32OnAShortStreamThrows()
        {
            MemoryStream stream = new MemoryStream(new byte[] { 1, 2 });

            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => stream.ReadInt32());
            Assert.Contains("Only 2 of 4", e.Message);
        }
    }
}
