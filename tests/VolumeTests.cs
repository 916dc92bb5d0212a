/*
 * Tests the volume reader and the index build. Enumerator takes a temporary folder as its volume
 * and yields FileEntry values whose paths continue from the root with backslashes, with Drive set
 * to that root. A missing volume throws IOException. MFTScanner.InitScan must raise start and then
 * stop, and must fill MFTStore so that a store query and an MFTEnumerator search both find a file
 * written beside the test binaries just before the scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WinEnumerator;
using WinEnumerator.MFT;
using WinEnumerator.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The volume read and the index build, through the kernel32 stand-in, which serves a folder of
    /// this machine as a volume.
    /// </summary>
    public class VolumeTests
    {
        [Fact]
        public void VolumeRead_GivesEveryEntryWithItsPathFromTheVolume()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            // The tree holds a nested folder, a non-ASCII name and an empty dot file, to check
            // path building, extension and the hidden flag.
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllText(Path.Combine(root, "a", "b", "two.txt"), "hello");
            File.WriteAllText(Path.Combine(root, "a", "résumé.doc"), "abc");
            File.WriteAllText(Path.Combine(root, ".hidden"), "");

            List<FileEntry> entries;
            using (var enumerator = new Enumerator(root, false))
            {
                // Everything is read before disposal and deletion, so nothing is read from a
                // removed folder.
                entries = enumerator.ToList();
            }
            Directory.Delete(root, true);

            // The ordinal sort keeps the order independent of culture, and the root itself is not
            // expected among the entries.
            Assert.Equal(new[] { root + @"\.hidden", root + @"\a", root + @"\a\b", root + @"\a\b\two.txt", root + @"\a\résumé.doc" },
                entries.Select(e => e.FilePath).OrderBy(p => p, StringComparer.Ordinal));
            Assert.All(entries, e => Assert.Equal(root, e.Drive));
            var doc = entries.Single(e => e.FileName == "résumé.doc");
            Assert.Equal((".doc", false, false), (doc.Extension, doc.IsFolder, doc.IsHidden));
            Assert.True(entries.Single(e => e.FileName == "b").IsFolder);
            // No attribute is set on .hidden, so its leading dot alone marks it hidden.
            Assert.True(entries.Single(e => e.FileName == ".hidden").IsHidden);
        }

        [Fact]
        public void VolumeRead_AMissingVolumeThrows()
        {
            // ToList forces the read, and both the constructor and the read run inside the lambda.
            Assert.Throws<IOException>(() => new Enumerator("/no/such/volume", false).ToList());
        }

        [Fact]
        public void IndexBuild_ScansTheDrivesSoThatANewFileIsFound()
        {
            // A random name makes the file unique, so exactly one row is expected.
            string name = "indexed-" + Guid.NewGuid().ToString("N") + ".txt";
            string path = Path.Combine(AppContext.BaseDirectory, name);
            File.WriteAllText(path, "abc");
            var scanner = new MFTScanner();
            var events = new List<string>();
            scanner.OnMFTScanStart += (sender, args) => events.Add("start");
            scanner.OnMFTSScanStop += (sender, args) => events.Add("stop");
            try
            {
                scanner.InitScan();
            }
            finally
            {
                // The file is removed even if InitScan throws, and the index keeps its row
                // afterwards.
                File.Delete(path);
            }

            Assert.Equal(new[] { "start", "stop" }, events);
            Assert.Equal(new[] { name }, StoreTests.Names(MFTStore.Get(name, "")));
            var found = new List<FileItem>();
            var search = new MFTEnumerator();
            search.OnEnumerationItemFounded += args => found.Add(args.Entry);
            search.Enumerate(new EnumerationParameter() { SearchFiles = true, FileSearchPattern = name });
            // The stored path drops the leading slash and uses backslashes, so /tmp/x/name is
            // expected to end FullPath as tmp\x\name.
            Assert.EndsWith(path.TrimStart('/').Replace('/', '\\'), Assert.Single(found).FullPath);
        }
    }
}
