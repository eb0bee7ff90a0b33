/*
 * Tests BindRecords, which keeps detector bindings in a Bind.txt read from and written to the
 * process's current directory. Each test first switches that directory to a new empty temporary
 * folder. The tests cover a save and load round trip, the skipping of malformed lines, and how a
 * relative work directory compares with its full path after a reload.
 */
using System;
using System.IO;
using Xunit;

namespace iDetector.Tests
{
    /// <summary>
    /// The current directory is shared by the whole process, so classes that change it are put in
    /// one xUnit collection, and xUnit does not run those in parallel.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class BindRecordsTests : IDisposable
    {
        private readonly string _oldDir = Directory.GetCurrentDirectory();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bind_" + Guid.NewGuid().ToString("N"));

        public BindRecordsTests()
        {
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
        }

        public void Dispose()
        {
            // The old directory is restored before the delete, because the temporary folder is
            // still the current directory until then.
            Directory.SetCurrentDirectory(_oldDir);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void BoundWorkDirsSurviveASaveAndALoad()
        {
            var records = new BindRecords();
            Assert.False(records.Load());   // no Bind.txt yet: an empty list
            records.BindList.Add(new DetectorBind { strSN = "SN1", strBindName = "Mars_SN1", strLocalIP = "", strProductType = "Mars", strWorkDir = @"D:\work\Mars_SN1" });
            records.BindList.Add(new DetectorBind { strSN = "SN2", strBindName = "Venus_SN2", strLocalIP = "", strProductType = "Venus", strWorkDir = @"D:\work\Venus_SN2" });
            Assert.True(records.Save());

            var loaded = new BindRecords();
            Assert.True(loaded.Load());
            // The two lists are compared element by element, in order.
            Assert.Equal(records.BindList, loaded.BindList);
        }

        [Fact]
        public void LinesWithoutFiveFieldsAreSkipped()
        {
            // Of these four lines, only the first and last have five comma-separated fields. The
            // two-field line and the empty line are expected to be dropped.
            File.WriteAllLines("Bind.txt", new[] { "SN1,Name,,Mars,D:\\w", "broken,line", "", "SN2,Other,,Venus,D:\\v" });
            var records = new BindRecords();
            Assert.True(records.Load());
            Assert.Equal(new[] { "SN1", "SN2" }, records.BindList.ConvertAll(b => b.strSN));
        }

        [Fact]
        public void RelativeWorkDirIsUnboundByItsFullPath()
        {
            // Bound with an empty list (relative path); after a restart the row holds the full path.
            var records = new BindRecords();
            // The result is ignored: with no Bind.txt the list starts empty, as the first test
            // asserts.
            records.Load();
            records.BindList.Add(new DetectorBind { strSN = "SN1", strBindName = "Mars_SN1", strLocalIP = "", strProductType = "Mars", strWorkDir = @".\Mars_SN1" });
            records.Save();
            var loaded = new BindRecords();
            loaded.Load();
            string shown = Path.GetFullPath(loaded.BindList[0].strWorkDir);
            // The stored relative path must match its own full form and must not match the full
            // path of a different folder.
            Assert.True(Utility.IsSameDirPath(loaded.BindList[0].strWorkDir, shown));
            Assert.False(Utility.IsSameDirPath(loaded.BindList[0].strWorkDir, Path.GetFullPath("Mars_SN2")));
        }
    }
}
