/*
 * Tests the MAC dispatcher singleton against a live MySQL-protocol database. Each test's
 * constructor empties the dispatcher tables and seeds two locations, one power user and user 7. A
 * test calls Init and ValidateUserInfo before anything else, and Dispose calls DeInit because
 * every test shares the same instance. The Sql and Count helpers open a separate connection for
 * each statement so they can seed data and check results.
 */
using System;
using System.IO;
using iDetector;
using MySql.Data.MySqlClient;
using Xunit;

namespace iDetector.Tests
{
    /// <summary>
    /// The dispatcher's first connection, made once before the tests: it has the dispatcher's 3 s
    /// connect timeout (a miss reads as 5000), so it is waited for here as long as the tests' own
    /// connections wait (15 s); whichever test ran first depended on it. MySQL.ini is read from
    /// the current directory, which BindRecordsTests (same collection) changes and restores.
    /// </summary>
    public class MacDispatchConnection
    {
        /// <summary>
        /// Runs once per test class, before its first test, so the first dispatcher connection is
        /// not charged to any one test.
        /// </summary>
        public MacDispatchConnection()
        {
            // Init reads its connection settings from this file, so the file has to exist before
            // the Init below.
            File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), "MySQL.ini"),
                "[Mysql]\r\nServer=127.0.0.1\r\nPort=3306\r\nDBUserName=idetector\r\nDBUserPassword=idetector\r\n");
            CMACDispatchDatabaseSingleton.Instance.Init("", "");
            // The loop has no body because each call is the attempt. It makes at most five calls
            // and stops at the first result that is not the connection error.
            for (int i = 0; i < 5 && CMACDispatchDatabaseSingleton.Instance.ValidateUserInfo() == (int)ErrorCode.MacDispatchfDatabaseConnectionError; i++)
            {
            }
            // Closes this connection so that each test's own Init starts from a released instance.
            CMACDispatchDatabaseSingleton.Instance.DeInit();
        }
    }

    /// <summary>
    /// The MAC dispatcher against the macdispatch_schema database of the MariaDB on this machine
    /// (started by .ci/run, user idetector/idetector). Without the database these tests fail.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class MacDispatchTests : IDisposable, IClassFixture<MacDispatchConnection>
    {
        /// <summary>
        /// The helpers use this connection string, not the dispatcher's own connection.
        /// </summary>
        const string Db = "server=127.0.0.1;port=3306;user id=idetector;password=idetector;database=macdispatch_schema;sslMode=none";
        /// <summary>
        /// The top three bytes are 00 11 22, which the public-part test expects back as "001122"
        /// with its leading zeros.
        /// </summary>
        const long RangeA = 0x001122000000;

        CMACDispatchDatabaseSingleton dispatcher = CMACDispatchDatabaseSingleton.Instance;

        public MacDispatchTests()
        {
            // Clearing every table gives each test the same starting rows.
            Sql("DELETE FROM tb_operator_record; DELETE FROM tb_user_info; DELETE FROM tb_available_mac; DELETE FROM tb_server_info; DELETE FROM tb_power_user; DELETE FROM tb_location_map;");
            Sql("INSERT INTO tb_location_map VALUES (1, 'SZ'), (2, 'SH'); INSERT INTO tb_power_user VALUES (1, 1, 'operator');");
            // User 7 is at location 1 and starts offline (nisOnLine 0). The tests log on with its
            // sUserName and spwd.
            Sql("INSERT INTO tb_user_info (pk_nuser_id, fk_nLocation_key, fk_npower_id, nisOnLine, sname, spwd, sUserName) VALUES (7, 1, 1, 0, 'Alice', 'secret1', 'alice')");
        }

        public void Dispose()
        {
            dispatcher.DeInit();
        }

        /// <summary>
        /// Runs a statement and ignores the scalar it returns.
        /// </summary>
        static void Sql(string sql, params object[] values)
        {
            Count(sql, values);
        }

        static long Count(string sql, params object[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(Db))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        static void Server(int id, int location, long min, long max, long dispatching)
        {
            // The values are bound as dispatching, max, min, which is the column order of
            // tb_server_info and differs from this method's parameter order.
            Sql("INSERT INTO tb_server_info VALUES (@p0, @p1, @p2, @p3, @p4, 'srv')", id, location, dispatching, max, min);
        }

        [Fact]
        public void KnownUser_GetsLowestFreeMacOfLocation_RemovedAndRecorded()
        {
            // Location 1 owns the range 0x100 to 0x1FF. The pool also holds 0x001, which belongs
            // to server 2 at location 2, so 0x103 is the lowest address open to user 7.
            Server(1, 1, RangeA + 0x100, RangeA + 0x1FF, RangeA + 0x110);
            Server(2, 2, RangeA, RangeA + 0xFF, RangeA + 0x10);
            Sql("INSERT INTO tb_available_mac VALUES (@p0, 1), (@p1, 1), (@p2, 1), (@p3, 2)", RangeA + 0x105, RangeA + 0x103, RangeA + 0x107, RangeA + 0x001);

            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            long mac = -1;
            Assert.Equal(0, dispatcher.AquireMACExecute(ref mac));

            Assert.Equal(RangeA + 0x103, mac);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tb_available_mac WHERE pk_nmac_id = @p0", mac));
            // Four pooled addresses minus the one handed out leaves 3.
            Assert.Equal(3, Count("SELECT COUNT(*) FROM tb_available_mac"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tb_operator_record WHERE fk_nmac_id = @p0 AND fk_nuser_id = 7 AND nop_type = @p1", mac, (int)OperationType.OP_USEMAC));
            // A successful logon sets nisOnLine to 1.
            Assert.Equal(1, Count("SELECT nisOnLine FROM tb_user_info WHERE pk_nuser_id = 7"));
        }

        [Fact]
        public void Logon_StoresTheAddressOfANetworkCard_NotOfTheLoopback()
        {
            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            // The stored lCurPCMAC must be non-zero.
            Assert.NotEqual(0, Count("SELECT lCurPCMAC FROM tb_user_info WHERE pk_nuser_id = 7"));
        }

        [Fact]
        public void WrittenRecordThatFailedOnce_IsStoredOnce()
        {
            // Deleting the file first means it can only hold records failed during this test.
            File.Delete("MysqlAbnormalData.txt");
            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            WriteWhileTheRecordTableIsAway(RangeA + 1);   // fails: the record goes to the file
            dispatcher.SetWritedMAC2Table(RangeA + 2);    // succeeds, then replays the file
            File.Delete("MysqlAbnormalData.txt");
            // Exactly one row shows the replayed record was not inserted a second time.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tb_operator_record WHERE fk_nmac_id = @p0", RangeA + 1));
        }

        [Fact]
        public void FailedWrite_AfterTheFileWasEmptiedByAReplay_IsKeptInTheFile()
        {
            File.WriteAllText("MysqlAbnormalData.txt", "");   // as a replay leaves it
            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            dispatcher.SetWritedMAC2Table(RangeA + 1);
            WriteWhileTheRecordTableIsAway(RangeA + 2);
            string kept = File.ReadAllText("MysqlAbnormalData.txt");
            File.Delete("MysqlAbnormalData.txt");
            // The record is kept as text with the MAC in decimal after "FkNmaCID=".
            Assert.Contains("FkNmaCID=" + (RangeA + 2), kept);
        }

        void WriteWhileTheRecordTableIsAway(long mac)
        {
            // Renaming the table makes the insert fail. The finally block renames it back even if
            // the call throws, so later tests still find the table.
            Sql("RENAME TABLE tb_operator_record TO tb_operator_record_away");
            try
            {
                dispatcher.SetWritedMAC2Table(mac);
            }
            finally
            {
                Sql("RENAME TABLE tb_operator_record_away TO tb_operator_record");
            }
        }

        [Fact]
        public void LogonAgain_WhileTheTimestampCannotBeWritten_DoesNotThrow()
        {
            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            // The trigger makes every UPDATE on tb_user_info fail. The second logon must still
            // return 0.
            Sql("CREATE TRIGGER refuse_update BEFORE UPDATE ON tb_user_info FOR EACH ROW SIGNAL SQLSTATE '45000'");
            try
            {
                Assert.Equal(0, dispatcher.ValidateUserInfo());   // online on this PC: only the timestamp is written
            }
            finally
            {
                Sql("DROP TRIGGER refuse_update");
            }
        }

        [Fact]
        public void WrongPassword_IsRefused()
        {
            dispatcher.Init("alice", "wrong-one");
            // A wrong password returns 5003 and leaves the user offline.
            Assert.Equal(5003, dispatcher.ValidateUserInfo());
            Assert.Equal(0, Count("SELECT nisOnLine FROM tb_user_info WHERE pk_nuser_id = 7"));
        }

        [Fact]
        public void EmptyPool_IsRefilledFromTheServerRange()
        {
            // The pool is empty and dispatching equals min. The refill adds 0x200 to 0x263, which
            // is 100 addresses. One is handed out, leaving 99 and moving dispatching to 0x264.
            Server(1, 1, RangeA + 0x200, RangeA + 0x2FF, RangeA + 0x200);

            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            long mac = -1;
            Assert.Equal(0, dispatcher.AquireMACExecute(ref mac));

            Assert.Equal(RangeA + 0x200, mac);
            Assert.Equal(99, Count("SELECT COUNT(*) FROM tb_available_mac WHERE fk_sserver_id = 1"));
            Assert.Equal(RangeA + 0x264, Count("SELECT nmac_dispatching FROM tb_server_info WHERE pk_sserver_id = 1"));
        }

        [Fact]
        public void PublicPartOfTheLocationMacs_KeepsLeadingZeros()
        {
            Server(1, 1, RangeA + 0x100, RangeA + 0x1FF, RangeA + 0x110);

            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            System.Collections.Generic.List<string> parts;
            Assert.Equal(0, dispatcher.GetPublicPartMACAddress(out parts));
            Assert.Equal(new[] { "001122" }, parts);
        }

        [Fact]
        public void NoMacLeft_ReturnsTheErrorCode()
        {
            // Dispatching is past max and the pool is empty, so no address can be given. The call
            // returns 5009 and leaves mac at -1.
            Server(1, 1, RangeA + 0x300, RangeA + 0x3FF, RangeA + 0x400);

            dispatcher.Init("alice", "secret1");
            Assert.Equal(0, dispatcher.ValidateUserInfo());
            long mac = -1;
            Assert.Equal(5009, dispatcher.AquireMACExecute(ref mac));
            Assert.Equal(-1, mac);
        }
    }
}
