/*
 * Declares kernel32 functions for listing a folder with FindFirstFile and FindNextFile, and for
 * opening file or device handles and sending control codes with CreateFile and DeviceIoControl.
 * WIN32_FIND_DATA mirrors the native record field by field and adds getters that join its split
 * 32-bit halves into 64-bit values. Search handles come back as SafeSearchHandle, which closes
 * them with FindClose. Handles from CreateFile are raw and must be closed with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace WinEnumerator.WinAPI
{
    // Pls refer - http://blogs.msdn.com/bclteam/archive/2004/05/10/129241.aspx
    public class NativeWin32
    {
        public const int MAX_PATH = 260;

        /// <summary>
        /// Fields must stay in native order for sequential layout. With CharSet.Auto the strings
        /// marshal as Unicode on current Windows, each as a fixed inline buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// Fixed at MAX_PATH characters to match the native array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string cFileName;
            /// <summary>
            /// Holds the short 8.3 name: 14 characters, including the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;

            /// <summary>
            /// Joins the two halves as high * 2^32 + low; for example, high 1 and low 5 give
            /// 4294967301. The multiplication is done in long, so a large high half does not wrap
            /// at 32 bits.
            /// </summary>
            public long Size
            {
                get
                {
                    long size = 0;
                    size = nFileSizeLow;
                    if (nFileSizeLow < 0)
                    {
                        size += 0x100000000;
                    }
                    if (nFileSizeHigh != 0)
                    {
                        size += nFileSizeHigh * 0x100000000;
                    }

                    return size;
                }
            }
            /// <summary>
            /// Returns the raw FILETIME count of 100-nanosecond intervals since 1601 UTC, joined
            /// the same way as Size and not converted to DateTime. DateA and DateW do the same for
            /// last access and last write.
            /// </summary>
            public long DateC
            {
                get
                {
                    long result = 0;
                    result = ftCreationTime.dwLowDateTime;
                    if (ftCreationTime.dwLowDateTime<0)
                    {
                        result += 4294967296;
                    }
                    if (ftCreationTime.dwHighDateTime!=0)
                    {
                        result += ftCreationTime.dwHighDateTime * 4294967296;
                    }
                    return result;
                }
            }
            public long DateA
            {
                get
                {
                    long result = 0;
                    result = ftLastAccessTime.dwLowDateTime;
                    if (ftLastAccessTime.dwLowDateTime < 0)
                    {
                        result += 4294967296;
                    }
                    if (ftLastAccessTime.dwHighDateTime != 0)
                    {
                        result += ftLastAccessTime.dwHighDateTime * 4294967296;
                    }
                    return result;
                }
            }
            public long DateW
            {
                get
                {
                    long result = 0;
                    result = ftLastWriteTime.dwLowDateTime;
                    if (ftLastWriteTime.dwLowDateTime < 0)
                    {
                        result += 4294967296;
                    }
                    if (ftLastWriteTime.dwHighDateTime != 0)
                    {
                        result += ftLastWriteTime.dwHighDateTime * 4294967296;
                    }
                    return result;
                }
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;

        }

        /// <summary>
        /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error. On
        /// failure the returned handle is -1, which SafeSearchHandle.IsInvalid reports.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeSearchHandle FindFirstFile(string lpFileName,
           ref WIN32_FIND_DATA lpFindData);

        /// <summary>
        /// Returns false when no entries remain or on error, and the last error code tells which.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool FindNextFile(
           SafeSearchHandle hFindFile,
           ref WIN32_FIND_DATA lpFindData);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        public const uint GENERIC_READ = 0x80000000;
        public const uint FILE_SHARE_READ = 0x1;
        public const uint FILE_SHARE_WRITE = 0x2;
        public const uint OPEN_EXISTING = 3;
        public const uint FSCTL_ENUM_USN_DATA = 0x000900b3;
        public const uint FSCTL_QUERY_USN_JOURNAL = 0x000900f4;
        public const int ERROR_HANDLE_EOF = 38;
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Returns a raw handle, so compare it with INVALID_HANDLE_VALUE and release it with
        /// CloseHandle.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
           IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize,
           IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        public class SafeSearchHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Passing true marks the handle as owned, so ReleaseHandle runs on Dispose or
            /// finalization.
            /// </summary>
            public SafeSearchHandle(): base(true)
            {

            }
            protected override bool ReleaseHandle()
            {
                return FindClose(handle);
            }
        }
    }
}
