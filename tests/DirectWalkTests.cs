/*
 * Checks DirectEnumerator, and WinAPI for the same order, against a small temporary tree. The root
 * holds .hidden.txt (3 bytes) and empty.txt (0), a holds one.txt (3), a/b holds two.txt (5) and
 * big.log (100), and c holds three.txt (3). xUnit builds a new instance for each test, so each
 * test gets a fresh tree that Dispose deletes afterwards. The tests cover report order and
 * details, progress, file rules, excluded folders and stopping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WinEnumerator;
using WinEnumerator.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DirectEnumerator over a folder tree made here, read through the kernel32 stand-in.
    /// </summary>
    public class DirectWalkTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so _root exists when the
        /// subfolders are created.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;

        public DirectWalkTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "a", "b"));
            Directory.CreateDirectory(Path.Combine(_root, "c"));
            File.WriteAllText(Path.Combine(_root, "a", "one.txt"), "abc");
            File.WriteAllText(Path.Combine(_root, "a", "b", "two.txt"), "hello");
            File.WriteAllText(Path.Combine(_root, "a", "b", "big.log"), new string('x', 100));
            File.WriteAllText(Path.Combine(_root, "c", "three.txt"), "abc");
            File.WriteAllText(Path.Combine(_root, ".hidden.txt"), "abc");
            File.WriteAllText(Path.Combine(_root, "empty.txt"), "");
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Only files are asked for; tests that also want folders set SearchDirectories themselves.
        /// </summary>
        private EnumerationParameter Parameter(string filePattern = "*")
        {
            var param = new EnumerationParameter() { SearchFiles = true, FileSearchPattern = filePattern, DirectorySearchPattern = "*" };
            param.IncludedDirectories.Add(_root);
            return param;
        }

        private List<FileItem> Walk(EnumerationParameter param, EnumeratorType type = EnumeratorType.Direct)
        {
            var items = new List<FileItem>();
            var enumerator = EnumeratorFactory.GetEnumerator(type);
            enumerator.OnEnumerationItemFounded += args => items.Add(args.Entry);
            enumerator.Enumerate(param);
            return items;
        }

        /// <summary>
        /// Names are sorted so the assertions don't depend on the order in which the walk reads
        /// entries.
        /// </summary>
        private List<string> Names(EnumerationParameter param) => Walk(param).Select(i => i.Name).OrderBy(n => n).ToList();

        [Fact]
        public void Walk_ReportsFoldersThenMatchingFilesWithTheirDetailsAndProgress()
        {
            var param = Parameter("*.txt");
            param.SearchDirectories = true;
            var enumerator = new DirectEnumerator();
            var items = new List<FileItem>();
            var progress = new List<(int, string)>();
            enumerator.OnEnumerationItemFounded += args => items.Add(args.Entry);
            enumerator.OnEnumerationProgressed += args => progress.Add((args.FileCount, args.Directory));
            enumerator.Enumerate(param);

            string Relative(FileItem i) => Path.GetRelativePath(_root, i.FullPath);
            // Folders come first: every item before the first file is a folder. The *.txt pattern
            // leaves out big.log, giving five files.
            Assert.Equal(new[] { "a", "a/b", "c" }, items.TakeWhile(i => i.IsFolder).Select(Relative).OrderBy(p => p));
            Assert.Equal(new[] { ".hidden.txt", "a/b/two.txt", "a/one.txt", "c/three.txt", "empty.txt" },
                items.SkipWhile(i => i.IsFolder).Select(Relative).OrderBy(p => p, StringComparer.Ordinal));

            var one = items.Single(i => i.Name == "one.txt");
            Assert.Equal((3L, ".txt", false), (one.FileSize, one.Extension, one.IsHidden));
            Assert.InRange(one.CreationTime, DateTime.Now.AddMinutes(-5), DateTime.Now);
            Assert.True(items.Single(i => i.Name == ".hidden.txt").IsHidden);

            // There is one progress report per folder read, the root included. The largest
            // FileCount is 5 because the count runs across the whole pass.
            Assert.Equal(new[] { _root, Path.Combine(_root, "a"), Path.Combine(_root, "a", "b"), Path.Combine(_root, "c") },
                progress.Select(p => p.Item2).OrderBy(p => p));
            Assert.Equal(5, progress.Max(p => p.Item1));

            // WinAPI must give the same paths in the same order.
            Assert.Equal(items.Select(i => i.FullPath), Walk(param, EnumeratorType.WinAPI).Select(i => i.FullPath));
        }

        [Fact]
        public void Walk_FileRulesOfTheParameter()
        {
            var included = Parameter();
            included.SearchDefindFileTypes = true;
            included.IncludedExtensions.Add(".LOG");
            // The upper-case .LOG still admits big.log, since extensions are compared ignoring
            // case.
            Assert.Equal(new[] { "big.log" }, Names(included));

            var excluded = Parameter();
            excluded.FilterFileOnExcudedExtensions = true;
            excluded.ExcludedExtensions.Add(".txt");
            Assert.Equal(new[] { "big.log" }, Names(excluded));

            var size = Parameter();
            size.FilterFileOnSize = true;
            size.FileMinSize = 4;
            size.FileMaxSize = 10;
            // Only two.txt, at 5 bytes, lies within 4 to 10; the 0, 3 and 100-byte files fall
            // outside.
            Assert.Equal(new[] { "two.txt" }, Names(size));

            var date = Parameter();
            date.FilterFileOnCreateDate = true;
            date.FileMinDate = DateTime.Now.AddDays(-2);
            date.FileMaxDate = DateTime.Now.AddDays(-1);
            // The files were just created, so they fall outside a window that ends yesterday;
            // widening the window to tomorrow admits all six.
            Assert.Empty(Names(date));
            date.FileMaxDate = DateTime.Now.AddDays(1);
            Assert.Equal(6, Names(date).Count);

            var ignored = Parameter();
            ignored.IgnoreHiddenFile = true;
            ignored.IgnoreZeroBytesFile = true;
            // The hidden and zero-byte rules drop .hidden.txt and empty.txt, leaving four files.
            Assert.Equal(new[] { "big.log", "one.txt", "three.txt", "two.txt" }, Names(ignored));
        }

        [Fact]
        public void Walk_SkipsExcludedFoldersInBothPasses()
        {
            var param = Parameter();
            param.SearchDirectories = true;
            param.ExcludedDirectories.Add(Path.Combine(_root, "c"));
            var names = Names(param);
            Assert.DoesNotContain("c", names);
            Assert.DoesNotContain("three.txt", names);
            Assert.Contains("b", names);

            // A root is matched against the exclusions in the folders pass only.
            param.ExcludedDirectories.Add(_root);
            // With the root excluded, no folder is reported; this assertion says nothing about
            // files.
            Assert.DoesNotContain(Walk(param), i => i.IsFolder);
        }

        [Fact]
        public void Walk_StopEndsBothPassesAndRaisesScanStop()
        {
            var param = Parameter();
            param.SearchDirectories = true;
            var enumerator = new DirectEnumerator();
            int items = 0, stops = 0;
            // The handler stops at the first item, so exactly one item and one OnScanStop show
            // that neither pass reports anything after the stop.
            enumerator.OnEnumerationItemFounded += args => { items++; enumerator.StopEnumeration(); };
            enumerator.OnScanStop += (sender, args) => stops++;
            enumerator.Enumerate(param);

            Assert.Equal((1, 1), (items, stops));
        }
    }
}
