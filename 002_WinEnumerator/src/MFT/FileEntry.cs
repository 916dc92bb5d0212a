/*
 * Holds one file or folder record from a drive scan, which MFTScanner flattens into a column
 * dictionary for the store.
 */
namespace WinEnumerator.MFT
{
    public class FileEntry
    {
        public string Drive;
        public string FilePath;
        public string FileName;
        public string Extension = string.Empty;
        public bool IsFolder;
        public bool IsHidden;
        public bool IsSystem;
        /// <summary>
        /// The constructor does not set this, so it stays 0 unless assigned directly.
        /// </summary>
        public long FileSize;

        public FileEntry(string drive, string path, string name, string extension, bool isFolder,bool isHidden,bool isSystem)
        {
            Drive = drive;
            FilePath = path;
            FileName = name;
            // Overwrites the empty-string default, so a null extension passed in stays null.
            Extension = extension;
            IsFolder = isFolder;
            IsHidden = isHidden;
            IsSystem = isSystem;
        }
    }
}
