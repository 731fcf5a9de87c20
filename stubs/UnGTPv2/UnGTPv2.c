/* Stand-in for the game's archive library UnGTPv2.dll, written from FileProvider's calls. It
 * reads a plain layout of its own: an archive is a run of entries, each the name's length
 * (2 bytes, little-endian), the name (UTF-8; '/' or '\', maybe with a leading separator), the
 * data's length (4 bytes, little-endian), then the data, stored as is.
 * The handles are file descriptors, as .NET's DangerousGetHandle() gives them on Linux. */
#include <stdint.h>
#include <stdio.h>
#include <sys/stat.h>
#include <unistd.h>

static void write_all(int fd, const char *buffer, size_t length)
{
    while (length > 0)
    {
        ssize_t written = write(fd, buffer, length);
        if (written <= 0)
            return;
        buffer += written;
        length -= (size_t) written;
    }
}

/* Writes "name<TAB>dataOffset<TAB>dataLength\n" per entry, then an empty line; a truncated
 * entry ends the listing. Returns the number of entries listed. */
int list(intptr_t hDataFile, intptr_t hOutputStream)
{
    int in = (int) hDataFile;
    int count = 0;
    char line[65535 + 32];
    unsigned char head[4];
    struct stat st;
    off_t pos = 0;

    fstat(in, &st);
    while (pread(in, head, 2, pos) == 2)
    {
        size_t nameLength = head[0] | head[1] << 8;
        off_t dataOffset = pos + 2 + (off_t) nameLength + 4;
        if (pread(in, line, nameLength, pos + 2) != (ssize_t) nameLength
            || pread(in, head, 4, dataOffset - 4) != 4)
            break;
        uint32_t dataLength = head[0] | head[1] << 8 | head[2] << 16 | (uint32_t) head[3] << 24;
        if (dataOffset + dataLength > st.st_size)
            break;

        int tail = snprintf(line + nameLength, 32, "\t%lld\t%u\n", (long long) dataOffset, dataLength);
        write_all((int) hOutputStream, line, nameLength + (size_t) tail);
        count++;
        pos = dataOffset + dataLength;
    }

    write_all((int) hOutputStream, "\n", 1);
    return count;
}

/* Writes the outputLen bytes that start at dataOffset to the output. */
void extractFile(intptr_t hDataFile, uint32_t dataOffset, uint32_t outputLen, intptr_t hOutStream)
{
    char buffer[65536];

    while (outputLen > 0)
    {
        ssize_t got = pread((int) hDataFile, buffer, outputLen < sizeof buffer ? outputLen : sizeof buffer, dataOffset);
        if (got <= 0)
            return;
        write_all((int) hOutStream, buffer, (size_t) got);
        dataOffset += (uint32_t) got;
        outputLen -= (uint32_t) got;
    }
}
