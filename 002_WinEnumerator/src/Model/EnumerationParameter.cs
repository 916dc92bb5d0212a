/*
 * Carries the search settings used by both enumerators and the store query. Every flag starts
 * false and every list starts empty.
 */
using System;
using System.Collections.Generic;

namespace WinEnumerator.Model
{
    public class EnumerationParameter
    {
		public bool SearchDefindFileTypes { get; set; }

		public bool FilterFileOnIncudedExtensions { get; set; }

		public bool FilterFileOnExcudedExtensions { get; set; }

		public bool FilterFileOnSize { get; set; }

		public long FileMaxSize { get; set; }

		public long FileMinSize { get; set; }
		public bool FilterFileOnCreateDate { get; set; }

		public DateTime FileMaxDate { get; set; }

		public DateTime FileMinDate { get; set; }


		/// <summary>
		/// With both left false, DirectEnumerator runs neither pass and MFTEnumerator rejects every
		/// row.
		/// </summary>
		public bool SearchFiles { set; get; } = false;
        public bool SearchDirectories { set; get; } = false;

        public bool IsAdvanceSearch { get; set; } = false;

        public bool IsAdvanceDBScan { get; set; } = false;

        public bool IgnoreSystemFile { get; set; } = false;

        public bool IgnoreTempFile { get; set; } = false;

        public bool IgnoreHiddenFile { get; set; } = false;

        public bool IgnoreZeroBytesFile { get; set; } = false;

		public bool IgnoreRecycleBinFile { get; set; } = false;

		/// <summary>
		/// DirectEnumerator visits only these folders, so an empty list gives no results there. The
		/// lists are never null unless a caller assigns null.
		/// </summary>
		public List<string> IncludedDirectories { get; set; } = new List<string>();
        /// <summary>
        /// Matched by exact string in DirectEnumerator's directory pass.
        /// </summary>
        public List<string> ExcludedDirectories { get; set; } = new List<string>();

        public List<string> IncludedExtensions { get; set; } = new List<string>();
        public List<string> ExcludedExtensions { get; set; } = new List<string>();



        public string FileSearchPattern { get; set; }
        public string DirectorySearchPattern { get; set; }
    }
}
