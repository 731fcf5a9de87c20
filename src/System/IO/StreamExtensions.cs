/*
 * Reads and writes 32-bit integers on any stream in BitConverter's machine byte order, so writer
 * and reader must share endianness.
 */
namespace System.IO
{
    public static class StreamExtensions
    {
        public static int ReadInt32(this Stream stream)
        {
            byte[] buffer = new byte[4];
            int read;

            // Only one Read call is made, and getting fewer than 4 bytes from it throws.
            if ((read = stream.Read(buffer, 0, 4)) < 4)
            {
                throw new InvalidOperationException(string.Format("End of stream encountered. Only {0} of 4 bytes available.", read));
            }

            return BitConverter.ToInt32(buffer, 0);
        }

        public static void Write(this Stream stream, int value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 4);
        }
    }
}
