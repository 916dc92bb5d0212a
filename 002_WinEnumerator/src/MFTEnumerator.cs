/*
 * Answers a search from the index store instead of the disk. Each returned row becomes a FileItem,
 * which gets its times, attributes and size from the live file, passes through ValidateItem and is
 * raised through OnEnumerationItemFounded. A failed query, or a result that is not a DataTable,
 * reports nothing and raises no event.
 */
using System;
using System.Data;
using System.IO;

using WinAppLib.Sqlite.Model;
using WinEnumerator.Events;
using WinEnumerator.Model;
using WinEnumerator.MFT;

namespace WinEnumerator
{
    public class MFTEnumerator : IDirectoryEnumerator
    {
		private bool _stopped;

        public event OnEnumerationItemFound OnEnumerationItemFounded;

        public event OnEnumerationProgress OnEnumerationProgressed;

        public event EventHandler OnScanStop;

        public void StopEnumeration()
        {
            _stopped = true;
        }

        public bool IsStopped()
        {
            return _stopped;
        }

        public void ReportProgress(FileEnumerationProgressEventArgs args)
        {
            OnEnumerationProgressed?.Invoke(args);
        }

        public void ItemFound(FileItem file)
        {          
            OnEnumerationItemFounded?.Invoke(new FileItemFoundEventArgs() { Entry = file });
        }
        public void Enumerate(EnumerationParameter param)
        {
            // Cleared first, so a stop from an earlier run does not end this one at its first row.
            _stopped = false;
            DbResult result = MFTStore.SearchFiles(param);
            if (result.Success)
            {
                var data = result.Data as DataTable;
                if (data != null)
                {
                    foreach (DataRow row in data.Rows)
                    {

                        FileItem item = new FileItem()
                        {
                            Drive = row["file_drive"].ToString(),
                            Name = row["file_name"].ToString(),
                            FullPath = row["file_path"].ToString(),
                            Extension = row["file_extension"].ToString(),
                            IsFolder = Convert.ToBoolean(row["is_directory"])
                        };
                        // If a read throws, for instance when the path no longer exists, fields
                        // set before the failure are kept and later ones keep their defaults, so
                        // FileSize stays 0.
                        try
                        {
                            FileInfo info = new FileInfo(item.FullPath);
                            item.CreationTime = info.CreationTime;
                            item.ModificationTime = info.LastWriteTime;
                            item.IsHidden = info.Attributes.HasFlag(FileAttributes.Hidden);
                            item.IsSystem = info.Attributes.HasFlag(FileAttributes.System);
                            if (!item.IsFolder)
                            {
                                item.FileSize = info.Length;
                            }
                        }
                        catch (Exception)
                        {

                        }
                        
                        if (ValidateItem(param,item))
                        {
                            ItemFound(item);
                        }

                        if (_stopped)
                        {
							// Raised inside the loop, only when a stop was requested, and the
							// remaining rows are skipped.
							OnScanStop?.Invoke(null, null);
							break;
						}

                    }
                }
            }
        }

        /// <summary>
        /// The checks run in order, and the first one that fails rejects the item; with SearchFiles
        /// and SearchDirectories both false, every row is rejected. The hidden, system and size
        /// checks use values from the disk read, so an unreadable file counts as not hidden, not
        /// system and zero bytes.
        /// </summary>
        private bool ValidateItem(EnumerationParameter param,FileItem fileItem)
        {
            if (!param.SearchDirectories && fileItem.IsFolder)
            {
                return false;
            }
			if (!param.SearchFiles && !fileItem.IsFolder)
			{
				return false;
			}
			if (param.IgnoreHiddenFile && fileItem.IsHidden)
            {
                return false;
            }
            if (param.IgnoreSystemFile && fileItem.IsSystem)
            {
                return false;
            }
            if (param.IgnoreZeroBytesFile && fileItem.FileSize == 0)
            {
                return false;
            }

            return true;
        }
    }
}
