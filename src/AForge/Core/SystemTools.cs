/*
 * Copies and fills unmanaged memory by calling memcpy and memset, which are imported from
 * ntdll.dll with the C calling convention. Each IntPtr overload converts its address to a byte
 * pointer, calls the matching pointer overload, and returns the destination it was given.
 */
using System;
using System.Runtime.InteropServices;

namespace AForge.Core
{
    public static class SystemTools
    {
        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern byte* memcpy(byte* dst, byte* src, int count);

        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern byte* memset(byte* dst, int filler, int count);

        public static unsafe IntPtr CopyUnmanagedMemory(IntPtr dst, IntPtr src, int count)
        {
            CopyUnmanagedMemory((byte*)dst.ToPointer(), (byte*)src.ToPointer(), count);
            return dst;
        }

        public static unsafe byte* CopyUnmanagedMemory(byte* dst, byte* src, int count)
        {
            return memcpy(dst, src, count);
        }

        /// <summary>
        /// filler is passed straight to memset, which writes only its low byte into each of the
        /// count bytes. For example, filler 0x1FF fills every byte with 0xFF.
        /// </summary>
        public static unsafe IntPtr SetUnmanagedMemory(IntPtr dst, int filler, int count)
        {
            SetUnmanagedMemory((byte*)dst.ToPointer(), filler, count);
            
            return dst;
        }

        public static unsafe byte* SetUnmanagedMemory(byte* dst, int filler, int count)
        {
            return memset(dst, filler, count);
        }
    }
}
