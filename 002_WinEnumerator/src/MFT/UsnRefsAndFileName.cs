/*
 * Pairs a name with its NTFS file reference number and its parent directory's reference number,
 * along with folder and attribute flags.
 */
namespace WinEnumerator.MFT
{
    public class UsnRefsAndFileName
    {
        public string FileName = string.Empty;
        public ulong FileReferenceNumber;
        public ulong ParentFileReferenceNumber;
        public string Extension;
        public bool IsFolder;

        internal bool IsHidden;
        internal bool IsSystem;
    }
}
