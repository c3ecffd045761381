/*
 * Tests the database upgrade that follows a download. ServeUpgrade sets local version 4 and builds
 * an old System.UI.dll with user data. It also builds a newer three-voter database, encrypts it as
 * the patch and lists it as version 5. Each test then runs Form1 with Driver.Run, clicks Download
 * and reads the messages. The tests check success, the carried-over data and the encrypted backup
 * in votersdb, failures that keep version 4, and the wait while a process named Sarkar V3.0 runs.
 * The EncryptDescrypt helpers are also tested on their own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace Updator.Tests
{
    public class UpgradeTests : FolderTests
    {
        const string Success = "Database update Completed Successfully";
        /// <summary>
        /// xUnit makes a new instance for each test, so the Guid gives every test its own temporary
        /// folder.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "updator-test-" + Guid.NewGuid());

        // Old System.UI.dll with the user's data; the served patch is a newer database with one more voter,
        // changed by patchChange (SQL) and encrypted with password when given.
        PatchServer ServeUpgrade(string patchChange = null, string password = null)
        {
            Directory.CreateDirectory(temp);
            // votersdb receives the backup of the old database; one failure case deletes it.
            Directory.CreateDirectory("votersdb");
            File.WriteAllText("CurentYadiStat", "4");
            const string worker = "INSERT INTO tbl_karykarta VALUES (@p0, @p1, @p2)";
            const string area = "INSERT INTO tbl_area VALUES (@p0, @p1, @p2)";
            const string voter = "INSERT INTO tbl_voters (_id, voterno, vcard, baselaid, basepartid, baseserial, mobile, newaddr, birthdate, aniversary, color, jid, rid, aid, kid, native, mobileID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16)";
            // In the old database, worker 1 and area 1 have empty names. Voter 1 has every user
            // field filled and points at worker 2 and area 2. Voter 2 has empty, null and invalid
            // values, such as the birthdate 1990-13-45.
            Data.MakeVoterDb("System.UI.dll",
                new object[] { worker, 1, "", "" },
                new object[] { worker, 2, "Ramesh", "999" },
                new object[] { area, 1, "", "" },
                new object[] { area, 2, "Shivaji Nagar", "SN" },
                new object[] { voter, 1, "V1", "C1", 10, 1, 1, "98765", "New addr", "1990-05-17", "2010-02-03", "Red", 3, 4, 2, 2, "Pune", "M1" },
                new object[] { voter, 2, "V2", "C2", 10, 1, 2, "", "", "1990-13-45", null, "Other", 0, 0, 0, 0, "", null });
            string newDb = Path.Combine(temp, "new.db");
            const string newVoter = "INSERT INTO tbl_voters (_id, voterno, vcard, baselaid, basepartid, baseserial) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
            // The new database reuses ids 1 and 2 with different names and adds voter 3, without
            // any user fields.
            Data.MakeVoterDb(newDb,
                new object[] { worker, 1, "", "" },
                new object[] { worker, 2, "Suresh", "111" },
                new object[] { area, 1, "", "" },
                new object[] { area, 2, "Kasba Peth", "KP" },
                new object[] { newVoter, 1, "V1", "C1", 10, 1, 1 },
                new object[] { newVoter, 2, "V2", "C2", 10, 1, 2 },
                new object[] { newVoter, 3, "V3", "C3", 10, 1, 3 });
            // Query is used only to run the changing statement; its empty result is dropped.
            if (patchChange != null) Data.Query(newDb, patchChange);
            string patch = Path.Combine(temp, "patch.exm");
            // The patch is encrypted with the configured password unless a test passes another
            // one.
            new EncryptDescrypt().EncryptFile(newDb, patch, password ?? Data.Setting("DatabaseFilePassword"));
            var server = new PatchServer("patch.exm", File.ReadAllBytes(patch));
            Data.SetServerRows(new object[] { "Desktop", 5, server.Url + "patch.exm" });
            return server;
        }

        [Fact]
        public void Upgrade_replaces_the_database_and_carries_the_user_data_over()
        {
            using (ServeUpgrade())
            {
                // Snapshot of the old database, compared later with the decrypted backup.
                byte[] oldDb = File.ReadAllBytes("System.UI.dll");

                // The first message offers the download, and the second is the upgrade's result.
                var messages = Driver.Run((f, m) => { Driver.DownloadWhenAvailable(f, m); return m.Count == 2; });

                Assert.Equal(Success, messages.Last());
                Assert.Equal("5", File.ReadAllText("CurentYadiStat"));
                // The new database's workers come first. The old named worker is appended as _id
                // 3, and the empty worker 1 is kept once.
                Assert.Equal(new object[] { "", "Suresh", "Ramesh" }, Data.Query("System.UI.dll", "SELECT kname FROM tbl_karykarta ORDER BY _id").Select(r => r[0]));
                Assert.Equal(new object[] { "", "Kasba Peth", "Shivaji Nagar" }, Data.Query("System.UI.dll", "SELECT aname FROM tbl_area ORDER BY aid").Select(r => r[0]));
                var voters = Data.Query("System.UI.dll", "SELECT voterno, mobile, newaddr, birthdate, aniversary, color, jid, rid, native, mobileID, kid, aid FROM tbl_voters ORDER BY _id");
                // Voter 1's user fields are carried over, and its kid and aid move from 2 to 3,
                // the ids that the old worker and area received.
                Assert.Equal(new object[] { "V1", "98765", "New addr", "1990-05-17", "2010-02-03", "Red", 3L, 4L, "Pune", "M1", 3L, 3L }, voters[0]);
                // Voter 2 keeps an empty mobile; every other checked field is NULL.
                Assert.Equal(new object[] { "V2", "", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value }, voters[1]);
                Assert.Equal(3, voters.Count);

                // Exactly one backup file is expected. Decrypted with the configured password, it
                // must equal the old database byte for byte.
                string backup = Directory.GetFiles("votersdb").Single();
                string decrypted = Path.Combine(temp, "backup.db");
                new EncryptDescrypt().DecryptFile(backup, decrypted, Data.Setting("DatabaseFilePassword"));
                Assert.Equal(oldDb, File.ReadAllBytes(decrypted));
            }
        }

        // A patch made with another password, a patch whose workers have no mobile column, no folder for the backup.
        [Theory]
        [InlineData("another password", null, true)]
        [InlineData(null, "ALTER TABLE tbl_karykarta DROP COLUMN kmob", true)]
        [InlineData(null, null, false)]
        public void Upgrade_that_fails_says_so_keeps_the_version_and_a_database(string password, string patchChange, bool backupFolder)
        {
            using (ServeUpgrade(patchChange, password))
            {
                if (!backupFolder) Directory.Delete("votersdb");

                // The stop condition is at least two messages, because a failed upgrade may show
                // more than one.
                var messages = Driver.Run((f, m) => { Driver.DownloadWhenAvailable(f, m); return m.Count >= 2; });

                Assert.NotEqual(Success, messages.Last());
                // Version 4 is kept, so the upgrade is offered again on the next check.
                Assert.Equal("4", File.ReadAllText("CurentYadiStat"));
                Assert.True(File.Exists("System.UI.dll"));
            }
        }

        [Fact]
        public void A_generated_key_encrypts_and_decrypts_a_file()
        {
            Directory.CreateDirectory(temp);
            string key = new EncryptDescrypt().GenerateKey();

            new EncryptDescrypt().EncryptFile("voters.sql", Path.Combine(temp, "voters.enc"), key);
            new EncryptDescrypt().DecryptFile(Path.Combine(temp, "voters.enc"), Path.Combine(temp, "voters.dec"), key);

            Assert.Equal(File.ReadAllBytes("voters.sql"), File.ReadAllBytes(Path.Combine(temp, "voters.dec")));
        }

        [Fact]
        public void Upgrade_waits_while_Sarkar_runs_and_Retry_completes_it()
        {
            using (ServeUpgrade())
            {
                // A copy of sleep carries the name Sarkar V3.0 and runs for 120 seconds, which
                // keeps that process alive during the upgrade.
                string sarkarExe = Path.Combine(temp, "Sarkar V3.0");
                File.Copy("/bin/sleep", sarkarExe);
                Process.Start("chmod", "+x \"" + sarkarExe + "\"").WaitForExit();
                Process sarkar = Process.Start(sarkarExe, "120");
                byte[] oldDb = File.ReadAllBytes("System.UI.dll");
                bool untouched = false;

                var messages = Driver.Run((f, m) =>
                {
                    Driver.DownloadWhenAvailable(f, m);
                    // The second message is the prompt to close Sarkar. While the process still
                    // runs, the database must be unchanged; it is then killed and awaited before
                    // Retry.
                    if (m.Count == 2 && !sarkar.HasExited)
                    {
                        untouched = oldDb.SequenceEqual(File.ReadAllBytes("System.UI.dll"));
                        sarkar.Kill();
                        sarkar.WaitForExit();
                        // Clicked after this tick: the upgrade's message box has to be answered by a later one.
                        f.BeginInvoke((Action)(() => Driver.Call(f, "btnRetry_Click")));
                    }
                    // The third message is the result of the upgrade run by Retry.
                    return m.Count == 3;
                });

                Assert.Equal("Please close the Sarkar Application to Proceed", messages[1]);
                Assert.True(untouched);
                Assert.Equal(Success, messages.Last());
                // Three voters show that the patch database is now in place.
                Assert.Equal(3, Data.Query("System.UI.dll", "SELECT _id FROM tbl_voters").Count);
            }
        }

        [Fact]
        public void ZeroMemory_zeroes_the_bytes_it_is_given()
        {
            IntPtr memory = Marshal.AllocHGlobal(8);
            Marshal.Copy(Enumerable.Repeat((byte)0xAB, 8).ToArray(), 0, memory, 8);

            // Only 6 of the 8 bytes set to 0xAB are zeroed, so the last two prove that no more
            // than the given count is written.
            EncryptDescrypt.ZeroMemory(memory, 6);

            var bytes = new byte[8];
            Marshal.Copy(memory, bytes, 0, 8);
            // The memory is freed before the assertion so that a failing assert cannot leak it.
            Marshal.FreeHGlobal(memory);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0xAB, 0xAB }, bytes);
        }
    }
}
