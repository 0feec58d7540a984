using System;
using System.IO;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;

namespace Evritix.Library
{
    /// <summary>
    /// Stream extensions that read a known number of bytes, read a single byte, or write a whole
    /// buffer.
    /// </summary>
    internal static class StreamHelpers
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static byte[] Read(this Stream stream, int length)
        {
            Contract.Requires<ArgumentException>(stream.CanRead);
            Contract.Requires<ArgumentException>(length > 0);
            var buffer = new byte[length];

            // A single Read call may return fewer bytes than asked, so reading goes on until length
            // bytes have come or the stream ends.
            var read = 0; // The number of bytes that have been read, at most length
            int count;
            while (read < length && (count = stream.Read(buffer, read, length - read)) > 0)
            {
                read += count;
            }
            if (read == length)
            {
                return buffer;
            }
            // At the end of the stream, trim the buffer to the number of bytes read
            var reducedBuffer = new byte[read];
            Array.Copy(buffer, reducedBuffer, read);
            return reducedBuffer;
            
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static byte ReadByte(this Stream stream)
        {
            Contract.Requires<ArgumentException>(stream.CanRead);
            Contract.Ensures(Contract.Result<byte>() >= (byte)0);
            Contract.Ensures(Contract.Result<byte>() <= (byte)255);
            var read = stream.ReadByte();
            // Stream.ReadByte returns -1 at end of stream, which is turned into an exception
            // instead of a byte.
            if (read == -1)
            {
                throw new EndOfStreamException();
            }
            var val = (byte)read;
            return val;

        }

        internal static void Write(this Stream stream, byte[] buffer)
        {
            Contract.Requires<ArgumentException>(stream.CanWrite);
            Contract.Requires<ArgumentNullException>(buffer != null);
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
