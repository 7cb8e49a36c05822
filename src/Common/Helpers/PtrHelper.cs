/*
 * Owns a block of unmanaged memory from AllocHGlobal whose size is fixed at creation, so native
 * calls can read or fill it. GetBuffer copies it back into a new managed array. Dispose frees it,
 * so callers should wrap instances in using.
 */
using System;
using System.Runtime.InteropServices;

namespace Gardenor.Common.Helpers
{
    public sealed class PtrHelper : IDisposable
    {
        /// <summary>
        /// The length is a byte, so a block holds at most 255 bytes.
        /// </summary>
        private PtrHelper(byte length)
        {
            BufferLength = length;
            Ptr = Marshal.AllocHGlobal(length);
        }

        public IntPtr Ptr { get; private set; }

        public byte BufferLength { get; private set; }

        public static PtrHelper Create(byte length)
        {
            return new PtrHelper(length);
        }

        public static PtrHelper Create(byte[] buffer)
        {
            // The array length is cast to byte before allocating, and that same length bounds the
            // copy.
            PtrHelper ph = new PtrHelper((byte)buffer.Length);
            Marshal.Copy(buffer, 0, ph.Ptr, ph.BufferLength);
            return ph;
        }

        public void GetBuffer(out byte[] buffer)
        {
            buffer = new byte[BufferLength];
            Marshal.Copy(Ptr, buffer, 0, BufferLength);
        }

        public void Dispose()
        {
            if (Ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Ptr);
                // Zeroing the pointer makes a second Dispose do nothing instead of freeing the
                // block twice.
                Ptr = IntPtr.Zero;
            }
        }
    }
}
