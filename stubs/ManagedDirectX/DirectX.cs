// Stand-in for Managed DirectX 1.1 (namespace Microsoft.DirectX): only the members the game calls.
using System;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }
    }

    /// <summary>
    /// A locked vertex buffer: Write copies the given vertices into the buffer's storage.
    /// </summary>
    public class GraphicsStream : IDisposable
    {
        private Array target;

        internal GraphicsStream(Array target)
        {
            this.target = target;
        }

        public void Write(Array data)
        {
            Array.Copy(data, target, Math.Min(data.Length, target.Length));
        }

        public void Dispose() { }
    }
}
