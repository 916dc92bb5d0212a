/*
 * Tests MFTEnumerator searches against the index. The constructor builds a temporary tree of one
 * folder and five files, resets MFTStore and saves one row per entry. Each test then enumerates
 * with an EnumerationParameter and compares the names raised through OnEnumerationItemFounded. The
 * rows store file_size 0 and flag only notes.txt as hidden, while the files on disk hold three
 * bytes, one is empty and one has a leading dot. The expected lists therefore show which checks
 * use the stored row and which use the live file.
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
    /// MFTEnumerator over an index filled with rows that point at files made here.
    /// </summary>
    public class IndexSearchTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own fresh root, and the
        /// stored paths point inside it.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;

        public IndexSearchTests()
        {
            var rows = new List<Dictionary<string, object>>();
            // Creates the folder or file and queues a matching row. Content defaults to three
            // bytes, against a stored file_size of 0. indexedHidden sets only the row's is_hidden
            // flag, not the file's attributes.
            void Add(string relative, bool folder, string content = "abc", bool indexedHidden = false)
            {
                string path = Path.Combine(_root, relative);
                if (folder) Directory.CreateDirectory(path); else File.WriteAllText(path, content);
                rows.Add(new Dictionary<string, object>()
                {
                    { "file_drive", "T:" }, { "file_name", Path.GetFileName(path) }, { "file_path", path }, { "file_size", 0 },
                    { "file_extension", Path.GetExtension(path) }, { "is_directory", folder ? 1 : 0 }, { "is_hidden", indexedHidden ? 1 : 0 }, { "is_system", 0 }
                });
            }
            // The folder comes first so that the files below it can be written into it.
            Add("docs", true);
            Add("docs/report.txt", false);
            Add("docs/notes.txt", false, indexedHidden: true);
            Add("docs/.secret.txt", false);
            Add("docs/empty.txt", false, "");
            Add("report.log", false);

            // The index file is shared across tests, so it is emptied before saving to keep
            // earlier rows out of the results.
            MFTStore.Reset();
            Assert.True(MFTStore.Save(rows).Success);
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Names are sorted so that assertions do not depend on row order. An enumerator can be
        /// passed in when a test must attach its own handlers first.
        /// </summary>
        private static List<string> Search(EnumerationParameter param, MFTEnumerator enumerator = null)
        {
            enumerator ??= new MFTEnumerator();
            var names = new List<string>();
            enumerator.OnEnumerationItemFounded += args => names.Add(args.Entry.Name);
            enumerator.Enumerate(param);
            names.Sort();
            return names;
        }

        /// <summary>
        /// SearchDirectories stays false, so the docs folder row is expected to be left out.
        /// </summary>
        private static EnumerationParameter Files(string pattern) => new EnumerationParameter() { SearchFiles = true, FileSearchPattern = pattern };

        [Fact]
        public void Search_ByNamePrefixFindsTheRowsWithTheirLiveFileDetails()
        {
            var enumerator = new MFTEnumerator();
            var items = new List<FileItem>();
            enumerator.OnEnumerationItemFounded += args => items.Add(args.Entry);
            enumerator.Enumerate(Files("rep*"));

            Assert.Equal(new[] { "report.log", "report.txt" }, items.ConvertAll(i => i.Name).OrderBy(n => n));
            // Both files hold "abc", so a size of 3 and a recent modification time can only come
            // from the files on disk, not from the row, which stores size 0.
            Assert.All(items, i => Assert.Equal(3, i.FileSize));
            Assert.All(items, i => Assert.True(i.ModificationTime > DateTime.Now.AddMinutes(-5)));
        }

        [Fact]
        public void Search_FiltersOfTheQuery()
        {
            // Pattern * matches all five files, and the folder is dropped.
            Assert.Equal(new[] { ".secret.txt", "empty.txt", "notes.txt", "report.log", "report.txt" }, Search(Files("*")));

            var extensions = Files("*");
            // The extension filter needs SearchDefindFileTypes as well as the list, which leaves
            // only report.log.
            extensions.SearchDefindFileTypes = true;
            extensions.IncludedExtensions.Add(".log");
            Assert.Equal(new[] { "report.log" }, Search(extensions));

            var folders = Files("*");
            // Limiting the search to docs drops report.log, which sits at the root.
            folders.IncludedDirectories.Add(Path.Combine(_root, "docs"));
            Assert.Equal(new[] { ".secret.txt", "empty.txt", "notes.txt", "report.txt" }, Search(folders));

            var advance = Files("*");
            advance.IsAdvanceDBScan = true;
            Assert.Equal(new[] { ".secret.txt", "empty.txt", "notes.txt", "report.log", "report.txt" }, Search(advance));
            // Here notes.txt, hidden only in its row, and .secret.txt, hidden only by its leading
            // dot, are both removed, so in advance mode both the row and the file count.
            advance.IgnoreHiddenFile = true;
            advance.IgnoreSystemFile = true;
            Assert.Equal(new[] { "empty.txt", "report.log", "report.txt" }, Search(advance));
        }

        [Fact]
        public void Search_ValidationRejectsKindsAndFlaggedFiles()
        {
            var foldersOnly = new EnumerationParameter() { SearchDirectories = true, FileSearchPattern = "*" };
            Assert.Equal(new[] { "docs" }, Search(foldersOnly));

            var flagged = Files("*");
            // notes.txt stays although its row is flagged hidden, while .secret.txt and the empty
            // file go, so these checks are expected to read the files on disk.
            flagged.IgnoreHiddenFile = true;
            flagged.IgnoreZeroBytesFile = true;
            Assert.Equal(new[] { "notes.txt", "report.log", "report.txt" }, Search(flagged));

            // With neither SearchFiles nor SearchDirectories set, nothing is found.
            Assert.Empty(Search(new EnumerationParameter() { FileSearchPattern = "*" }));
        }

        [Fact]
        public void Search_StopEndsAfterTheCurrentRowAndRaisesScanStop()
        {
            var enumerator = new MFTEnumerator();
            int stops = 0;
            enumerator.OnScanStop += (sender, args) => stops++;
            // Stopping inside the first found event must yield exactly one name and one OnScanStop
            // event.
            enumerator.OnEnumerationItemFounded += args => enumerator.StopEnumeration();

            Assert.Single(Search(Files("*"), enumerator));
            Assert.Equal(1, stops);
            Assert.True(enumerator.IsStopped());
        }
    }
}
