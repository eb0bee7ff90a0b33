/*
 * Checks the two sources of Wi-Fi channel lists: the country channel database singleton, which
 * returns channels as comma-separated text, and the built-in WifiChannelTable, which returns
 * integer arrays. The database tests depend on the working directory, because the singleton loads
 * CountryChannels.db from there when it is first made. The second test changes that directory and
 * then puts it back.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace iDetector.Tests
{
    public class WifiTests
    {
        [Fact]
        public void ChannelsFromTheShippedDatabase()
        {
            // The program opens CountryChannels.db in its current directory.
            CountryChannelsDatabaseSingleton db = CountryChannelsDatabaseSingleton.Instance;
            Assert.True(db.Loaded());
            Assert.Equal("1,2,3,4,5,6,7,8,9,10,11,12,13", db.GetChannel("CN", Enm_Wifi_Frequency._2_4G, Enm_Wifi_BandWidth.standard));
            Assert.Equal("36,40,44,48", db.GetChannel("China", Enm_Wifi_Frequency._5_8G, Enm_Wifi_BandWidth.standard));
            // An unsupported combination, 80 MHz on 2.4 GHz, yields an empty string rather than
            // null.
            Assert.Equal("", db.GetChannel("CN", Enm_Wifi_Frequency._2_4G, Enm_Wifi_BandWidth._80M));

            // A database without the expected tables is refused; the shipped one stays in use.
            string bad = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            using (SQLiteConnection cn = new SQLiteConnection("data source=" + bad))
            {
                cn.Open();
                new SQLiteCommand("create table Other (Id integer)", cn).ExecuteNonQuery();
            }
            // Clearing the pools closes pooled handles to the temporary file, so File.Delete can
            // remove it at the end.
            SQLiteConnection.ClearAllPools();
            Assert.ThrowsAny<Exception>(() => db.ChangeLoadPath(bad));
            Assert.True(db.Loaded());
            Assert.Equal("36,40,44,48", db.GetChannel("CN", Enm_Wifi_Frequency._5_8G, Enm_Wifi_BandWidth.standard));
            File.Delete(bad);
        }

        [Fact]
        public void AnInvalidDefaultDatabaseStillLetsAnotherFileLoad()
        {
            // The singleton opens CountryChannels.db of the current directory when first made.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "CountryChannels.db"), "not a database");
            string oldDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                // Passing true lets Activator use a non-public constructor, which gives a fresh
                // instance that loads from the temporary directory instead of reusing the shared
                // Instance.
                var db = (CountryChannelsDatabaseSingleton)Activator.CreateInstance(typeof(CountryChannelsDatabaseSingleton), true);
                Assert.False(db.Loaded());
                Assert.True(db.ChangeLoadPath(Path.Combine(oldDir, "CountryChannels.db")));
            }
            finally
            {
                // The current directory is shared by the whole process, so it is restored even
                // when an assertion fails.
                Directory.SetCurrentDirectory(oldDir);
            }
        }

        [Fact]
        public void ChannelsFromTheBuiltInTable()
        {
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 },
                WifiChannelTable.GetValidChannelList(Enm_Wifi_CountryCode.China, Enm_Wifi_Frequency._2_4G, Enm_Wifi_BandWidth.standard));
            Assert.Equal(new[] { 36, 44 },
                WifiChannelTable.GetValidChannelList(Enm_Wifi_CountryCode.China, Enm_Wifi_Frequency._5_8G, Enm_Wifi_BandWidth._80M));
            // Unlike the database, the built-in table gives null for this unsupported combination.
            Assert.Null(WifiChannelTable.GetValidChannelList(Enm_Wifi_CountryCode.China, Enm_Wifi_Frequency._2_4G, Enm_Wifi_BandWidth._80M));
        }
    }
}
