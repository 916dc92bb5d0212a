using System;

using WinEnumerator.Model;

namespace WinEnumerator.Events
{
    public delegate void OnEnumerationItemFound(FileItemFoundEventArgs args);

    public delegate void OnEnumerationProgress(FileEnumerationProgressEventArgs args);

    public class FileItemFoundEventArgs : EventArgs
    {
        public FileItem Entry { get; set; }
    }

    public class FileEnumerationProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Files reported so far in this pass.
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// The folder that was just read.
        /// </summary>
        public string Directory { get; set; }
    }
}
