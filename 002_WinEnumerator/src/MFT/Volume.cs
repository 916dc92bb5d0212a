using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

using WinEnumerator.WinAPI;

namespace WinEnumerator.MFT
{
    /// <summary>
    /// Reads every file and folder entry of an NTFS volume through its USN journal.
    /// </summary>
    public class Volume
    {
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Enumerates the volume (such as "C:") with FSCTL_ENUM_USN_DATA up to the journal's NextUsn.
        /// Files whose extension is not in fileExtensions are left out; null keeps all. The volume's
        /// own root folder is not put in folders. Throws when the volume can't be opened or read.
        /// </summary>
        public void EnumerateVolume(string volume, HashSet<string> fileExtensions,
            out Dictionary<ulong, UsnRefsAndFileName> files, out Dictionary<ulong, UsnRefsAndFileName> folders)
        {
            files = new Dictionary<ulong, UsnRefsAndFileName>();
            folders = new Dictionary<ulong, UsnRefsAndFileName>();

            IntPtr handle = NativeWin32.CreateFile(@"\\.\" + volume, NativeWin32.GENERIC_READ,
                NativeWin32.FILE_SHARE_READ | NativeWin32.FILE_SHARE_WRITE, IntPtr.Zero, NativeWin32.OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle == NativeWin32.INVALID_HANDLE_VALUE)
            {
                throw new IOException("Cannot open volume " + volume, new Win32Exception());
            }
            // MFT_ENUM_DATA: StartFileReferenceNumber, LowUsn, HighUsn.
            IntPtr enumData = Marshal.AllocHGlobal(24);
            IntPtr buffer = Marshal.AllocHGlobal(BufferSize);
            try
            {
                // USN_JOURNAL_DATA holds NextUsn at offset 16.
                if (!NativeWin32.DeviceIoControl(handle, NativeWin32.FSCTL_QUERY_USN_JOURNAL, IntPtr.Zero, 0, buffer, 56, out int size, IntPtr.Zero))
                {
                    throw new Win32Exception();
                }
                Marshal.WriteInt64(enumData, 0, 0);
                Marshal.WriteInt64(enumData, 8, 0);
                Marshal.WriteInt64(enumData, 16, Marshal.ReadInt64(buffer, 16));

                // Each answer is the next start reference, then USN_RECORD_V2 records.
                while (NativeWin32.DeviceIoControl(handle, NativeWin32.FSCTL_ENUM_USN_DATA, enumData, 24, buffer, BufferSize, out size, IntPtr.Zero))
                {
                    for (int offset = 8; offset < size; offset += Marshal.ReadInt32(buffer, offset))
                    {
                        AddRecord(buffer + offset, fileExtensions, files, folders);
                    }
                    Marshal.WriteInt64(enumData, 0, Marshal.ReadInt64(buffer, 0));
                }
                if (Marshal.GetLastWin32Error() != NativeWin32.ERROR_HANDLE_EOF)
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                Marshal.FreeHGlobal(enumData);
                NativeWin32.CloseHandle(handle);
            }
        }

        private static void AddRecord(IntPtr record, HashSet<string> fileExtensions,
            Dictionary<ulong, UsnRefsAndFileName> files, Dictionary<ulong, UsnRefsAndFileName> folders)
        {
            var attributes = (FileAttributes)Marshal.ReadInt32(record, 52);
            string name = Marshal.PtrToStringUni(record + Marshal.ReadInt16(record, 58), Marshal.ReadInt16(record, 56) / 2);
            var entry = new UsnRefsAndFileName()
            {
                FileName = name,
                FileReferenceNumber = (ulong)Marshal.ReadInt64(record, 8),
                ParentFileReferenceNumber = (ulong)Marshal.ReadInt64(record, 16),
                Extension = Path.GetExtension(name),
                IsFolder = attributes.HasFlag(FileAttributes.Directory),
                IsHidden = attributes.HasFlag(FileAttributes.Hidden),
                IsSystem = attributes.HasFlag(FileAttributes.System)
            };
            // The root folder is its own parent.
            if (entry.FileReferenceNumber == entry.ParentFileReferenceNumber)
            {
                return;
            }
            if (entry.IsFolder)
            {
                folders[entry.FileReferenceNumber] = entry;
            }
            else if (fileExtensions == null || fileExtensions.Contains(entry.Extension))
            {
                files[entry.FileReferenceNumber] = entry;
            }
        }
    }
}
