/*
 * Drives Form1's patch download against a local PatchServer. Each test starts from a folder
 * cleared by FolderTests and fills tbl_yadistatus through Data.SetServerRows so that the update
 * check finds a URL. It then runs the form with Driver.Run, which clicks Download once the first
 * message offers it, and after the form closes it checks the files on disk and reads private
 * fields by reflection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Updator.Tests
{
    public class DownloadTests : FolderTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Download_saves_the_served_patch_with_the_progress_at_100(bool withoutLength)
        {
            // Seed 1 gives the same 5000 bytes on every run, so the saved file can be compared
            // byte for byte.
            var patch = new byte[5000];
            new Random(1).NextBytes(patch);
            // With Chunked set, the server sends no Content-Length, yet the progress bar must
            // still end at 100.
            using (var server = new PatchServer("patch.exm", patch) { Chunked = withoutLength })
            {
                Data.SetServerRows(new object[] { "Desktop", 1, server.Url + "patch.exm" });
                Form1 form = null;

                // With no local database the upgrade that follows the download fails: its message ends the run.
                Driver.Run((f, m) => { form = f; Driver.DownloadWhenAvailable(f, m); return m.Count == 2; });

                Assert.True((bool)Driver.Get(form, "downloadComplete"));
                Assert.Equal(patch, File.ReadAllBytes("Final Patch.exm"));
                Assert.Equal(100, ((ProgressBar)Driver.Get(form, "progressBar1")).Value);
            }
        }

        [Fact]
        public void Download_answered_404_fails_and_leaves_no_patch()
        {
            using (var server = new PatchServer())
            {
                Data.SetServerRows(new object[] { "Desktop", 1, server.Url + "missing.exm" });
                Form1 form = null;

                Driver.Run((f, m) =>
                {
                    form = f;
                    Driver.DownloadWhenAvailable(f, m);
                    return ((Label)Driver.Get(f, "lblStatus")).Text == "Error while Downloading File";
                });

                Assert.False((bool)Driver.Get(form, "downloadComplete"));
                Assert.False(File.Exists("Final Patch.exm"));
            }
        }

        [Fact]
        public void Start_deletes_a_stale_patch_and_the_marker()
        {
            File.WriteAllText("SarkarP.del", "1");
            File.WriteAllText("Final Patch.exm", "part of a patch");
            // An empty table lets the run end at the first message, so the leftovers have to be
            // removed when the form starts.
            Data.SetServerRows();

            Driver.Run((f, m) => m.Count == 1);

            Assert.False(File.Exists("SarkarP.del"));
            Assert.False(File.Exists("Final Patch.exm"));
        }
    }
}
