/*
 * Resolves data-file names to loose files under the data directory or to entries packed inside
 * .gtp archives, which native UnGTPv2 routines list and extract into a pipe. The first public call
 * triggers a one-time scan that fills two shared static maps: a name-to-entry index and a
 * package-id-to-archive-path map. Load checks the index and prefers a loose file on disk when one
 * exists for a packaged name. Otherwise it extracts the entry into memory, with the native call
 * running on a thread-pool worker.
 */
using ROFTools.Common.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ROFTools.Common.Integration
{
    public static class FileProvider
    {
        [DllImport("UnGTPv2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int list(IntPtr hDataFile, IntPtr hOutputStream);

        [DllImport("UnGTPv2.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void extractFile(IntPtr hDataFile, uint dataOffset, uint outputLen, IntPtr hOutStream);

        /// <summary>
        /// Index entry for one packaged file: the id of its archive, its start offset inside the
        /// archive and its unpacked length. It also holds a lazily filled flag for whether a loose
        /// copy on disk takes its place.
        /// </summary>
        public class GTPFile
        {
            public string FileName;
            public int PackageId;
            public uint InputOffset;
            public uint ResultLength;
            /// <summary>
            /// Null until Load first checks the disk, then cached so later loads of the same name
            /// skip the File.Exists call.
            /// </summary>
            public bool? IsHidden;

            public GTPFile(string fileName, int package, uint inputOffset, uint resultLength)
            {
                this.FileName = fileName;
                this.PackageId = package;
                this.InputOffset = inputOffset;
                this.ResultLength = resultLength;
            }

            public override string ToString()
            {
                return this.FileName;
            }
        }

        /// <summary>
        /// Maps ids handed out by GetPackageId, starting at 1, to archive paths; Extract uses it to
        /// reopen the right archive.
        /// </summary>
        private static Dictionary<int, string> _packages;
        private static Dictionary<string, GTPFile> _contents;
        private static volatile bool _scanned;
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Double-checked lock so the archives are scanned only once; other threads pass the outer
        /// check only once _scanned is set, after Scan has filled _contents.
        /// </summary>
        private static void Init()
        {
            if (! _scanned)
            {
                lock (_syncRoot)
                {
                    // Null only before the first scan, so a thread that waited on the lock while
                    // another thread scanned does not scan again.
                    if (_packages == null)
                    {
                        _contents = new Dictionary<string, GTPFile>(StringComparer.InvariantCultureIgnoreCase);
                        _packages = new Dictionary<int, string>();

                        Scan();
                        _scanned = true;
                    }
                }
            }
        }

        public static IEnumerable<string> EnumeratePackagedFiles()
        {
            Init();
            // Dictionary.Keys is a live view of the index rather than a copy.
            return _contents.Keys;
        }

        public static bool IsPackaged(string fileName)
        {
            Init();
            return _contents.ContainsKey(fileName);
        }

        public static Stream Load(string fileName)
        {
            Init();

            GTPFile file = null;
            // Rooted paths bypass the index and are opened straight from disk.
            if (! Path.IsPathRooted(fileName))
            {
                // Keys are stored with backslashes, so forward slashes are converted before lookup;
                // the disk path takes the platform's separator.
                fileName = fileName.Replace('/', '\\');
                string newFn = Path.Combine(SystemSetup.DataPath, fileName.Replace('\\', Path.DirectorySeparatorChar));
                if (_contents.TryGetValue(fileName, out file))
                {
                    if (! file.IsHidden.HasValue)
                    {
                        file.IsHidden = File.Exists(newFn);
                    }
                }

                fileName = newFn;
            }

            // Opens from disk when the name is not packaged or when a loose copy shadows the
            // packaged entry. An unpackaged name that is also absent on disk makes the FileStream
            // constructor throw.
            if (file == null || file.IsHidden.Value)
            {
                return new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }

            return Extract(file);
        }

        private static void Scan()
        {
            // gather up gtp files in the data directory
            foreach (string gtpPath in Directory.EnumerateFiles(SystemSetup.DataPath, "*.gtp", SearchOption.TopDirectoryOnly))
            {
                using (FileStream fs = File.OpenRead(gtpPath))
                {
                    using (var pipe = new Win32Pipe())
                    {
                        // The native list call writes one tab-separated line per entry into the
                        // pipe: path, offset and length.
                        WaitCallback start = delegate { list(fs.SafeFileHandle.DangerousGetHandle(), pipe.WriteHandle.DangerousGetHandle()); };

                        using (var sr = new StreamReader(pipe.ReadStream))
                        {
                            // Queued only after the reader exists; the listing runs on a pool
                            // thread while this thread consumes the lines.
                            ThreadPool.QueueUserWorkItem(start);

                            while (true)
                            {
                                string line = sr.ReadLine();

                                // A blank line, or null at end of stream, ends the listing for
                                // this archive.
                                if (String.IsNullOrWhiteSpace(line))
                                    break;

                                string[] parts = line.Split('\t');
                                // Example: "/Textures/A.dds\t100\t2048" becomes key
                                // "Textures\A.dds" with offset 100 and length 2048.
                                string filePath = parts[0].Replace('/', '\\').TrimStart('\\');

                                // The indexer overwrites, so a path listed in several archives
                                // keeps the entry from the archive enumerated last.
                                _contents[filePath] = new GTPFile(filePath, GetPackageId(gtpPath),
                                    uint.Parse(parts[1]), uint.Parse(parts[2]));
                            }
                        }
                    }
                }
            }
        }

        private static MemoryStream Extract(GTPFile file)
        {
            string gtpPath = _packages[file.PackageId];

            using (FileStream fs = File.OpenRead(gtpPath))
            {
                using (var pipe = new Win32Pipe())
                {
                    WaitCallback start = delegate
                                         {
                                             extractFile(fs.SafeFileHandle.DangerousGetHandle(), file.InputOffset,
                                                 file.ResultLength, pipe.WriteHandle.DangerousGetHandle());
                                             // Closing the write end lets Read return 0 if fewer bytes came.
                                             pipe.WriteHandle.Dispose();
                                         };

                    ThreadPool.QueueUserWorkItem(start);

                    int chunkLength = (int) file.ResultLength;

                    byte[] buffer = new byte[chunkLength];
                    int pos = 0;
                    // Read may return fewer bytes than asked, so the loop keeps reading until the
                    // full length has arrived, or throws if the extractor wrote less.
                    while (pos < chunkLength)
                    {
                        int read = pipe.ReadStream.Read(buffer, pos, chunkLength - pos);
                        if (read == 0)
                        {
                            throw new InvalidOperationException(string.Format("End of stream encountered. Only {0} of {1} bytes available.", pos, chunkLength));
                        }

                        pos += read;
                    }

                    return new MemoryStream(buffer);
                }
            }
        }

        /// <summary>
        /// Returns the existing id for an archive path matched case-insensitively, or registers the
        /// path under the next id. The first archive gets 1 and the second gets 2, since Count is
        /// read after Add.
        /// </summary>
        private static int GetPackageId(string packagePath)
        {
            foreach (var kvp in _packages)
            {
                if (kvp.Value.Equals(packagePath, StringComparison.InvariantCultureIgnoreCase))
                {
                    return kvp.Key;
                }
            }

            _packages.Add(_packages.Count + 1, packagePath);
            return _packages.Count;
        }
    }
}
