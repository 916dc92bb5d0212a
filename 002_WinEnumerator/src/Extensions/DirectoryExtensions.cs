/*
 * Walks a folder tree for DirectEnumerator through the Win32 find calls, in two separate recursive
 * passes. ReadFolder lists one folder and closes its find handle before any entry is reported, so
 * no handle stays open across the recursion. GetDirectories reports matching folders depth first.
 * GetFiles reports files that pass PassesFileRules, keeps one running count through its ref
 * argument, and raises progress after each folder's own files. Both check IsStopped before every
 * entry, so a stop set from an event handler ends the walk at the next entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Linq;

using WinEnumerator.Events;
using WinEnumerator.Model;
using WinEnumerator.WinAPI;

namespace WinEnumerator.Extensions
{
    /// <summary>
    /// The folder walk of DirectEnumerator, read through FindFirstFile and FindNextFile. Both walks
    /// go down every subfolder but those in ExcludedDirectories and return once the enumerator is
    /// stopped.
    /// </summary>
    public static class DirectoryExtensions
    {
        /// <summary>
        /// Reports each folder below dir whose name fits DirectorySearchPattern.
        /// </summary>
        public static void GetDirectories(this string dir, IDirectoryEnumerator enumerator, EnumerationParameter param)
        {
            // The pattern only decides what is reported: every folder that is not excluded is
            // descended into, so subfolders of a non-matching folder are still reported.
            foreach (var data in ReadFolder(dir))
            {
                if (enumerator.IsStopped())
                {
                    return;
                }
                string path = Path.Combine(dir, data.cFileName);
                // Exclusion compares the full joined path, and the starting dir itself is never
                // checked here.
                if (!data.dwFileAttributes.HasFlag(FileAttributes.Directory) || param.ExcludedDirectories.Contains(path))
                {
                    continue;
                }
                if (FileSystemName.MatchesSimpleExpression(param.DirectorySearchPattern, data.cFileName))
                {
                    enumerator.ItemFound(ToFileItem(path, data));
                }
                path.GetDirectories(enumerator, param);
            }
        }

        /// <summary>
        /// Reports each file whose name fits FileSearchPattern and that passes the parameter's file
        /// rules, counts it in baseCount, and reports progress once per folder.
        /// </summary>
        public static void GetFiles(this string dir, EnumerationParameter param, IDirectoryEnumerator enumerator, ref int baseCount)
        {
            // Subfolders wait until this folder's files and progress are done, so a folder's files
            // always come before any file below it.
            var subDirectories = new List<string>();
            foreach (var data in ReadFolder(dir))
            {
                if (enumerator.IsStopped())
                {
                    return;
                }
                string path = Path.Combine(dir, data.cFileName);
                if (data.dwFileAttributes.HasFlag(FileAttributes.Directory))
                {
                    if (!param.ExcludedDirectories.Contains(path))
                    {
                        subDirectories.Add(path);
                    }
                }
                else if (FileSystemName.MatchesSimpleExpression(param.FileSearchPattern, data.cFileName))
                {
                    FileItem item = ToFileItem(path, data);
                    if (PassesFileRules(param, item, data.dwFileAttributes))
                    {
                        enumerator.ItemFound(item);
                        // A file is counted only after the rules pass, so FileCount counts
                        // reported files only.
                        baseCount++;
                    }
                }
            }
            // baseCount is the total for the whole pass, not for this folder: 2 matching files in
            // the root and 1 in a subfolder give progress 2, then 3. A stop inside the loop
            // returns before this report.
            enumerator.ReportProgress(new FileEnumerationProgressEventArgs() { FileCount = baseCount, Directory = dir });

            foreach (string subDirectory in subDirectories)
            {
                subDirectory.GetFiles(param, enumerator, ref baseCount);
            }
        }

        private static bool PassesFileRules(EnumerationParameter param, FileItem item, FileAttributes attributes)
        {
            // Either flag turns on the include list. Extensions keep their dot and are compared
            // ignoring case, so ".LOG" admits big.log.
            if ((param.SearchDefindFileTypes || param.FilterFileOnIncudedExtensions)
                && !param.IncludedExtensions.Contains(item.Extension, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            if (param.FilterFileOnExcudedExtensions && param.ExcludedExtensions.Contains(item.Extension, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            // The bounds are inclusive: with 4 and 10, a 5-byte file passes while 3-byte and
            // 100-byte files fail. The date bounds work the same way.
            if (param.FilterFileOnSize && (item.FileSize < param.FileMinSize || item.FileSize > param.FileMaxSize))
            {
                return false;
            }
            if (param.FilterFileOnCreateDate && (item.CreationTime < param.FileMinDate || item.CreationTime > param.FileMaxDate))
            {
                return false;
            }
            // && binds tighter than ||, so each flag gates only its own test. Temporary is read
            // from the raw attributes, and the recycle bin test is a case-insensitive substring
            // match on the full path.
            return !(param.IgnoreHiddenFile && item.IsHidden
                || param.IgnoreSystemFile && item.IsSystem
                || param.IgnoreTempFile && attributes.HasFlag(FileAttributes.Temporary)
                || param.IgnoreZeroBytesFile && item.FileSize == 0
                || param.IgnoreRecycleBinFile && item.FullPath.Contains("$Recycle.Bin", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// DateTime.FromFileTime gives local times, and Drive is the path root, such as "C:\".
        /// </summary>
        private static FileItem ToFileItem(string path, NativeWin32.WIN32_FIND_DATA data)
        {
            return new FileItem()
            {
                Name = data.cFileName,
                FullPath = path,
                IsFolder = data.dwFileAttributes.HasFlag(FileAttributes.Directory),
                Extension = Path.GetExtension(data.cFileName),
                CreationTime = DateTime.FromFileTime(data.DateC),
                ModificationTime = DateTime.FromFileTime(data.DateW),
                FileSize = data.Size,
                Drive = Path.GetPathRoot(path),
                IsHidden = data.dwFileAttributes.HasFlag(FileAttributes.Hidden),
                IsSystem = data.dwFileAttributes.HasFlag(FileAttributes.System)
            };
        }

        /// <summary>
        /// The entries of one folder, without "." and "..". A folder that can't be read gives none.
        /// </summary>
        private static List<NativeWin32.WIN32_FIND_DATA> ReadFolder(string dir)
        {
            var entries = new List<NativeWin32.WIN32_FIND_DATA>();
            var data = new NativeWin32.WIN32_FIND_DATA();
            // The first entry comes from FindFirstFile itself, and the loop ends once FindNextFile
            // returns false.
            using (var handle = NativeWin32.FindFirstFile(Path.Combine(dir, "*"), ref data))
            {
                bool found = !handle.IsInvalid;
                while (found)
                {
                    if (data.cFileName != "." && data.cFileName != "..")
                    {
                        entries.Add(data);
                    }
                    found = NativeWin32.FindNextFile(handle, ref data);
                }
            }
            return entries;
        }
    }
}
