using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace ROFTools.Common.Helpers
{
    /// <summary>
    /// An anonymous pipe: native code writes into WriteHandle, and ReadStream reads what was
    /// written.
    /// </summary>
    public class Win32Pipe : IDisposable
    {
        private readonly AnonymousPipeServerStream _server = new AnonymousPipeServerStream(PipeDirection.In);

        public SafeHandle WriteHandle
        {
            get { return _server.ClientSafePipeHandle; }
        }

        public Stream ReadStream
        {
            get { return _server; }
        }

        public void Dispose()
        {
            // The server stream does not close a client handle it has handed out.
            _server.DisposeLocalCopyOfClientHandle();
            _server.Dispose();
        }
    }
}
