/*
 * Walks the included folders straight on disk, in up to two passes: directories first, then files.
 * Each pass hands this object to string extension methods, so results and progress reach
 * subscribers through ItemFound and ReportProgress. StopEnumeration sets a flag that each pass
 * checks after every folder. Enumerate raises OnScanStop once at the end if the flag was set.
 */
using System;
using System.Collections.Generic;

using WinEnumerator.Extensions;
using WinEnumerator.Events;
using WinEnumerator.Model;
namespace WinEnumerator
{
    public class DirectEnumerator:IDirectoryEnumerator
    {
		/// <summary>
		/// StopEnumeration sets this, and each Enumerate clears it when it starts.
		/// </summary>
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

        public void ItemFound(FileItem item)
        {
            OnEnumerationItemFounded?.Invoke(new FileItemFoundEventArgs() { Entry = item });
        }
		public void Enumerate(EnumerationParameter param)
		{
			_stopped = false;
			if (param.SearchDirectories)
			{
				EnumerateDirectoriesOnly(param);
			}
			if (param.SearchFiles)
			{
				EnumerateFilesOnly(param);
			}

			if (_stopped)
			{
				// Fires with a null sender and null args, once per Enumerate call, even if both
				// passes were cut short.
				OnScanStop?.Invoke(null, null);
			}
		}
		private void EnumerateDirectoriesOnly(EnumerationParameter param)
		{
			foreach (string dir in param.IncludedDirectories)
			{
				// List.Contains compares exact strings, so "C:\Temp" does not exclude "c:\temp" or
				// "C:\Temp\".
				if (!param.ExcludedDirectories.Contains(dir))
				{
					dir.GetDirectories(this, param);
				}

				if (_stopped)
				{
					break;
				}
			}
		}
		private void EnumerateFilesOnly(EnumerationParameter param)
		{
			Queue<string> dirs = new Queue<string>();
			foreach (string dir in param.IncludedDirectories)
			{
				if (!dirs.Contains(dir))
				{
					dirs.Enqueue(dir);
				}
				if (_stopped)
				{
					break;
				}
			}
			// One counter is passed by reference to every GetFiles call, so its value carries over
			// from one directory to the next instead of restarting.
			int baseCount = 0;
			while (dirs.Count > 0)
			{
				string dir = dirs.Dequeue();
				dir.GetFiles(param,this,ref baseCount);

                if (_stopped)
                {
					break;
                }
			}
		}
	}
}
