/*
 * A console tool that reads the enumerator kind, a folder and a file pattern from the command
 * line. It builds an EnumerationParameter that asks for both folders and files, then prints each
 * item and each progress report the chosen enumerator raises.
 */
using System;
using WinEnumerator;
using WinEnumerator.MFT;
using WinEnumerator.Model;

namespace FileLister
{
    /// <summary>
    /// Lists the folders and the files that fit a pattern below a folder:
    /// FileLister Direct|WinAPI|MFT folder pattern. MFT first builds the index of all drives.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Parsing ignores case, so "mft" selects MFT, and an unknown name throws.
            var type = Enum.Parse<EnumeratorType>(args[0], true);
            if (type == EnumeratorType.MFT)
            {
                var scanner = new MFTScanner();
                scanner.OnMFTScanStart += (sender, e) => Console.WriteLine("Index build started");
                scanner.OnMFTSScanStop += (sender, e) => Console.WriteLine("Index build finished");
                // The scan events are attached before InitScan so that both messages are printed.
                scanner.InitScan();
            }

            // The folder pattern "*" reports every folder, and only files are filtered by the
            // third argument.
            var param = new EnumerationParameter()
            {
                SearchDirectories = true,
                SearchFiles = true,
                DirectorySearchPattern = "*",
                FileSearchPattern = args[2]
            };
            param.IncludedDirectories.Add(args[1]);

            IDirectoryEnumerator enumerator = EnumeratorFactory.GetEnumerator(type);
            // The handlers are attached before Enumerate so they receive every item and progress
            // event it raises.
            enumerator.OnEnumerationItemFounded += e =>
                Console.WriteLine($"{(e.Entry.IsFolder ? "Folder" : "File")}: {e.Entry.FullPath} ({e.Entry.FileSize} bytes)");
            enumerator.OnEnumerationProgressed += e => Console.WriteLine($"Progress: {e.FileCount} files, read {e.Directory}");
            enumerator.Enumerate(param);
        }
    }
}
