/*
 * One search result raised to subscribers by either enumerator. Fields an enumerator could not
 * fill keep their defaults, such as DateTime.MinValue for both times.
 */
using System;

namespace WinEnumerator.Model
{
    public class FileItem
    {
        public string Name { get; set; } = null;
        public string FullPath { get; set; } = null;
        public bool IsFolder { get; set; } = false;
        public string Extension { get; set; } = null;
        public DateTime CreationTime { get; set; }
        public DateTime ModificationTime { get; set; }
        public long FileSize { get; set; } = 0;

        public string Drive { get; set; } = null;

        public bool IsHidden { get; set; } = false;

        public bool IsSystem { get; set; } = false;
    }
}
