/*
 * Tests the version check that Form1 runs when it opens, which compares the local version in
 * CurentYadiStat with the highest matching status on the server. Driver.Run stops at the first
 * message, and the test then reads remoteVer, _url, the Download button and the rewritten version
 * file. The unreachable-server case changes Program.Mysqlserver by reflection and restores it in
 * finally.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Updator.Tests
{
    public class UpdateCheckTests : FolderTests
    {
        const string Available = "New version is available\n Click on Download to start the update";

        /// <summary>
        /// A local 2 is below 7 and offers a download, while 7 equals it. A local that is not a
        /// number counts as 0 and is written back as "0".
        /// </summary>
        [Theory]
        [InlineData("2", "2", Available, true)]
        [InlineData("7", "7", "You currently have the latest version", false)]
        [InlineData("not a number", "0", Available, true)]
        public void Highest_desktop_status_of_this_app_and_ward_is_compared_with_the_local_version(string local, string localAfter, string message, bool canDownload)
        {
            File.WriteAllText("CurentYadiStat", local);
            // The Mobile row and the other ward's row carry higher statuses than 7, so a remote
            // version of 7 shows that both are filtered out.
            Data.SetServerRows(
                new object[] { "Desktop", 3, "http://127.0.0.1/3.exm" },
                new object[] { "Desktop", 7, "http://127.0.0.1/7.exm" },
                new object[] { "Mobile", 9, "http://127.0.0.1/mobile.exm" },
                new object[] { "Desktop", 11, "http://127.0.0.1/ward.exm", "another ward" });
            Form1 form = null;

            var messages = Driver.Run((f, m) => { form = f; return m.Count == 1; });

            Assert.Equal(new[] { message }, messages);
            Assert.Equal(7, Driver.Get(form, "remoteVer"));
            Assert.Equal("http://127.0.0.1/7.exm", Driver.Get(form, "_url"));
            Assert.Equal(canDownload, ((Button)Driver.Get(form, "btnDownload")).Enabled);
            Assert.Equal(localAfter, File.ReadAllText("CurentYadiStat"));
        }

        [Fact]
        public void Update_check_that_cannot_reach_the_server_says_so_and_offers_no_download()
        {
            var setting = typeof(Form1).Assembly.GetType("Updator.Program").GetField("Mysqlserver");
            string server = (string)setting.GetValue(null);
            // Port 1 makes the connection fail, and the original value is put back so that later
            // tests reach the database.
            setting.SetValue(null, server.Replace("Port=3306", "Port=1"));
            Form1 form = null;
            try
            {
                var messages = Driver.Run((f, m) => { form = f; return m.Count == 1; });

                Assert.StartsWith("Unable to connect", messages.Single());
                Assert.False(((Button)Driver.Get(form, "btnDownload")).Enabled);
            }
            finally { setting.SetValue(null, server); }
        }
    }
}
