using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace WinEnumerator.MFT
{
    public class Enumerator: IEnumerable<FileEntry>, IDisposable
    {
        private string _volume;
        private string _systemDrive;
        private bool _onlyFiles;

        Dictionary<UInt64, UsnRefsAndFileName> _files = null;
        Dictionary<UInt64, UsnRefsAndFileName> _folders = null;

        Volume _ntfs = null;

        public Enumerator(string volume, bool onlyFiles = true) {
            _volume = volume;
            _onlyFiles = onlyFiles;
            _systemDrive = Path.GetPathRoot(Environment.SystemDirectory) ?? string.Empty;
        }

        /// <summary>
        /// Cached results are reused. After Dispose clears them, the next enumeration reads the
        /// volume again.
        /// </summary>
        private void Init() {
            if (_onlyFiles) {
                if (_files != null) return;
            }
            else {
                if (_files != null && _folders != null) return;
            }
            _ntfs = new Volume();
            _ntfs.EnumerateVolume(_volume, null, out _files, out _folders);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<FileEntry> GetEnumerator()
        {
            Init();

            Stack<string> stack = new Stack<string>();

            // Union only drops a pair when both its key and its value are equal.
            List<UsnRefsAndFileName> merged = _files.Union(_folders).Select(x => x.Value).ToList();

            for (int i = 0; i < merged.Count; i++)
            {
                var item = merged[i];
                stack.Clear();
                stack.Push(item.FileName);
                UInt64 parentRef = item.ParentFileReferenceNumber;
                // Walk up through known folders until the parent reference is not a folder entry.
                // This collects the path segments from the leaf upwards.
                while (_folders.ContainsKey(parentRef))
                {
                    UsnRefsAndFileName parentUsn = _folders[parentRef];
                    stack.Push(parentUsn.FileName);
                    parentRef = parentUsn.ParentFileReferenceNumber;
                }
                // The volume is pushed last so it comes out first. Stack.ToArray returns items
                // top-first, so the join gives root-to-leaf order, e.g. "C:\dir\file.txt".
                stack.Push(_volume);
                string path = String.Join("\\", stack.ToArray());
                // Paths over 259 characters are skipped, which keeps each path plus its terminator
                // within 260.
                if (path.Length > 259 || CheckIfRestricted(path, _volume, item.IsFolder)) continue;
                // Pop returns the volume, because it was the last item pushed.
                yield return new FileEntry(
                    stack.Pop(),
                    path,
                    item.FileName,
                    item.Extension,
                    item.IsFolder,
                    item.IsHidden,
                    item.IsSystem
                );

            }
            merged.Clear();

        }

        private bool CheckIfRestricted(string entry, string currentDrive, bool isFolder) {
            // The system root loses its backslash ("C:\" becomes "C:") so it can match a volume
            // given as "C:". The prefix checks ignore case.
            if (
                _systemDrive.Replace("\\", "") == currentDrive && 
                (
                    entry.ToLower().StartsWith(Environment.SystemDirectory.ToLower()) ||
                    entry.ToLower().StartsWith((_systemDrive + "Windows.old").ToLower())
                )) {
                return true;
            }
            else return false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_files != null)
            {
                _files.Clear();
                _files = null;
            }

            if (_folders != null)
            {
                _folders.Clear();
                _folders = null;
            }

            if (_ntfs != null)
            {
                _ntfs = null;
            }

        }

        #endregion
    }
}
