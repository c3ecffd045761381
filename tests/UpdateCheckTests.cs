using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Updator.Tests
{
    public class UpdateCheckTests : FolderTests
    {
        const string Available = "New version is available\n Click on Download to start the update";

        [Theory]
        [InlineData("2", "2", Available, true)]
        [InlineData("7", "7", "You currently have the latest version", false)]
        [InlineData("not a number", "0", Available, true)]
        public void Highest_desktop_status_of_this_app_and_ward_is_compared_with_the_local_version(string local, string localAfter, string message, bool canDownload)
        {
            File.WriteAllText("CurentYadiStat", local);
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
    }
}
