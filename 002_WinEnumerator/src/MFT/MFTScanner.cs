/*
 * Rebuilds the file index store from every ready fixed and removable drive. InitScan resets the
 * store and then scans the drives in parallel. ScanDrive reads each drive's entries through
 * Enumerator and flattens them with GetProcessedDictionary, and each non-empty list is saved on
 * its own. Successful saves are counted across threads, and if any drive was not saved the store
 * is reverted before the stop event fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WinAppLib.Sqlite.Model;
using WinEnumerator.Helper;
using WinEnumerator.Model;

namespace WinEnumerator.MFT
{
    public class MFTScanner
    {
		public event EventHandler OnMFTScanStart;
        public event EventHandler OnMFTSScanStop;

		/// <summary>
		/// Rebuilds the store from every ready fixed and removable drive. OnMFTSScanStop always fires,
		/// even when the scan failed.
		/// </summary>
		public void InitScan(bool debug = false)
		{
            OnMFTScanStart?.Invoke(null, null);

			Stopwatch stopWatch = null;
			if (debug)
			{
				stopWatch = Stopwatch.StartNew();
			}
            int count = 0;
            int driveCount = 0;

            try
            {
                // Runs before any drive is read. If it throws, driveCount is still 0, so the
                // finally block does not revert.
                MFTStore.Reset();

				// A drive that is not ready, such as an empty card reader, has nothing to scan.
				var drives = DriveHelper.GetDrives(DriveType.Fixed, DriveType.Removable).Where(d => d.IsReady).ToArray();
                driveCount = drives.Count();

                if (debug&&stopWatch!=null)
                {
                    Debug.WriteLine("MFT Enumeration started at {0} seconds", stopWatch.Elapsed.TotalSeconds);
                }

                // Drives run concurrently, so count is updated with Interlocked.Increment, and
                // debug messages from different drives may interleave.
                Parallel.ForEach(drives, drive => {
                
                    if (debug && stopWatch != null)
                    {
                        Debug.WriteLine("MFT Enumeration index building of {1} started {0} seconds", stopWatch.Elapsed.TotalSeconds,drive);
                    }
         
                    List<Dictionary<string, object>> entryList = ScanDrive(drive, debug, stopWatch);

                    if (debug && stopWatch != null)
                    {
                        Debug.WriteLine("MFT index building of {1} finished {0} seconds", stopWatch.Elapsed.TotalSeconds, drive);
                    }

                    if (debug&&stopWatch!=null)
                    {
                        Console.WriteLine("MFT DB insert of {1} started at {0} seconds", stopWatch.Elapsed.TotalSeconds,drive);
                    }
                    // An empty list is never saved and so never counted, which forces a revert; it
                    // comes from a drive with no entries or a scan that threw.
                    if (entryList.Count() > 0)
                    {
                        DbResult result = MFTStore.Save(entryList);
                        // Dropped right after saving, so each drive's list can be collected while
                        // other drives are still scanning.
                        entryList.Clear();
                        entryList = null;
                        // Counts only drives that Save stored.
                        if (result.Success)
                            Interlocked.Increment(ref count);
                    }
                    if (debug && stopWatch != null)
                    {
                        Debug.WriteLine("MFT DB insert of {1} ended at {0} seconds", stopWatch.Elapsed.TotalSeconds,drive);
                    }
                });
                drives = null;

			}
            catch (Exception) {
                
            }
            finally
            {
                // Example: three ready drives with two saves give count 2 and driveCount 3, so
                // Revert runs. With no ready drives, driveCount is 0 and nothing is reverted.
                if (driveCount!=0 && count != driveCount)
                {
                    MFTStore.Revert();
                }
				stopWatch = null;
				System.GC.Collect();

                OnMFTSScanStop?.Invoke(null, null);
            }
        }


        /// <summary>
        /// Converts the entries one by one and drops any entry whose conversion throws, then
        /// empties the caller's list.
        /// </summary>
        private List<Dictionary<string,object>> ProcessList(List<FileEntry> entries,string driveName,bool debug, Stopwatch stopWatch)
        { 
        
            List<Dictionary<string, object>> fileList = new List<Dictionary<string, object>>();
            for (int i = 0; i < entries.Count; i++)
            {
                try
                {
                    fileList.Add(GetProcessedDictionary(entries[i]));
                }
                catch (Exception)
                {

                }
            }
            entries.Clear();
            entries = null;
            return fileList;

        }

        /// <summary>
        /// The keys are the column names MFTEnumerator reads back. Flags are stored as 1 or 0,
        /// which Convert.ToBoolean there turns back into true or false.
        /// </summary>
        private Dictionary<string,object> GetProcessedDictionary(FileEntry entry)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("file_drive", entry.Drive);
            dict.Add("file_name", entry.FileName);
            dict.Add("file_path", entry.FilePath);
            dict.Add("file_size", entry.FileSize);
            dict.Add("file_extension", entry.Extension);
            dict.Add("is_directory", entry.IsFolder ? 1 : 0);
            dict.Add("is_hidden", entry.IsHidden ? 1 : 0);
            dict.Add("is_system", entry.IsSystem ? 1 : 0);
            return dict;
        }


        /// <summary>
        /// Builds a FileItem without touching the disk. Folders always get an empty extension,
        /// whatever the entry held.
        /// </summary>
        private FileItem GetCompleteFileInfo(FileEntry entry, string driveName)
        {
            FileItem item = new FileItem();
            item.Drive = driveName;
            item.Name = entry.FileName;
            item.FullPath = entry.FilePath;
            item.Extension =  entry.Extension;
            item.IsFolder = entry.IsFolder;


            if (item.IsFolder)
            {
                item.Extension = string.Empty;
            }
            return item;
        }
        /// <summary>
        /// Scan drive's MFT for files
        /// </summary>
        /// <param name="drive"></param>
        private List<Dictionary<string,object>> ScanDrive(DriveInfo drive,bool debug, Stopwatch stopWatch)
        {
            // Starts with room for 10000 entries and still grows past that.
            List<Dictionary<string, object>> fileList = new List<Dictionary<string, object>>(10000);
            try
            {
                if (debug && stopWatch != null)
                {
                    Debug.WriteLine("MFT Scan of {1} started at {0} seconds", stopWatch.Elapsed.TotalSeconds,drive.Name);
                }
                // DriveInfo.Name ends with a backslash, so "C:\" is passed as "C:".
                Enumerator mftEnumerator = new Enumerator(drive.Name.Replace("\\", ""), false);
                // Reads the whole drive before any conversion. An exception here leaves fileList
                // empty, and one in the loop leaves it partly filled; either way the list is
                // returned without an error.
                var entries = mftEnumerator.ToList();

                if (debug && stopWatch != null)
                {
                    Debug.WriteLine("MFT Scan of {1} ends at {0} seconds", stopWatch.Elapsed.TotalSeconds, drive.Name);
                }
                for (int i = 0; i < entries.Count; i++)
                {
                        fileList.Add(GetProcessedDictionary(entries[i]));
                }
                entries.Clear();
                entries = null;
            }
            catch (Exception)
            {

            }
            finally
            {
                System.GC.Collect();
            }
            return fileList;
        }

    }
}
