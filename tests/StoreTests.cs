/*
 * Covers the parts around the search: EnumeratorFactory's mapping from EnumeratorType to an
 * enumerator, DriveHelper's drive lists checked against DriveInfo.GetDrives, and MFTStore's save,
 * prefix query, reset and revert. Names turns a DbResult holding a DataTable into sorted file_name
 * values, and VolumeTests uses it too. The assembly attribute turns off parallel runs so that
 * tests that reset or save the one index file do not race.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using WinEnumerator;
using WinEnumerator.Helper;
using WinEnumerator.MFT;
using WinEnumerator.Model;
using Xunit;

// The index tests share one index file beside WinEnumerator.dll.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StoreTests
    {
        internal static List<string> Names(WinAppLib.Sqlite.Model.DbResult result)
        {
            // Success is checked first, so a failed query fails here rather than with a cast error
            // on Data.
            Assert.True(result.Success);
            return ((DataTable)result.Data).Rows.Cast<DataRow>().Select(r => r["file_name"].ToString()).OrderBy(n => n).ToList();
        }

        /// <summary>
        /// Drive is the first two characters of the path, so C:\docs\report.txt gives C:.
        /// </summary>
        private static FileItem Item(string name, string path) =>
            new FileItem() { Name = name, FullPath = path, Drive = path.Substring(0, 2), Extension = Path.GetExtension(name), FileSize = 3 };

        [Fact]
        public void Factory_GivesTheEnumeratorOfEachType()
        {
            Assert.IsType<MFTEnumerator>(EnumeratorFactory.GetEnumerator(EnumeratorType.MFT));
            Assert.IsType<DirectEnumerator>(EnumeratorFactory.GetEnumerator(EnumeratorType.Direct));
            // WinAPI is expected to map to DirectEnumerator as well, and an undefined value such
            // as 99 to null.
            Assert.IsType<DirectEnumerator>(EnumeratorFactory.GetEnumerator(EnumeratorType.WinAPI));
            Assert.Null(EnumeratorFactory.GetEnumerator((EnumeratorType)99));
        }

        [Fact]
        public void Drives_AreTheMachinesDrivesOfTheTypesAsked()
        {
            // The expected names come straight from DriveInfo, so the test holds on whatever
            // drives the machine has.
            string[] Of(params DriveType[] types) => DriveInfo.GetDrives().Where(d => types.Contains(d.DriveType)).Select(d => d.Name).ToArray();

            Assert.Contains("/", DriveHelper.GetAllFixedDrives().Select(d => d.Name));
            Assert.Equal(Of(DriveType.Fixed), DriveHelper.GetAllFixedDrives().Select(d => d.Name));
            Assert.Equal(Of(DriveType.Network), DriveHelper.GetAllNetworkDrives().Select(d => d.Name));
            Assert.Equal(Of(DriveType.Removable), DriveHelper.GetAllUSBDrives().Select(d => d.Name));
            Assert.Equal(Of(DriveType.Fixed, DriveType.Ram), DriveHelper.GetDrives(DriveType.Fixed, DriveType.Ram).Select(d => d.Name));
            // With no types given, no drive matches.
            Assert.Empty(DriveHelper.GetDrives());
        }

        [Fact]
        public void Store_SavedItemsAreFoundByNameAndPathPrefix_AndRevertBringsTheOldIndexBack()
        {
            MFTStore.Reset();
            var saved = MFTStore.Save(new List<FileItem>()
            {
                Item("report.txt", @"C:\docs\report.txt"), Item("notes.txt", @"C:\docs\notes.txt"), Item("report.doc", @"D:\report.doc")
            });
            Assert.True(saved.Success);
            // Get takes a name prefix and a path prefix. With C:\ only report.txt matches rep,
            // while an empty path prefix also brings in D:\report.doc.
            Assert.Equal(new[] { "report.txt" }, Names(MFTStore.Get("rep", @"C:\")));
            Assert.Equal(new[] { "report.doc", "report.txt" }, Names(MFTStore.Get("rep", "")));

            MFTStore.Reset();
            Assert.Empty(Names(MFTStore.Get("", "")));
            // After Reset leaves the index empty, Revert must bring back all three saved rows.
            MFTStore.Revert();
            Assert.Equal(3, Names(MFTStore.Get("", "")).Count);
        }
    }
}
