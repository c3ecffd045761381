using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Updator.Tests
{
    // Opens Form1 as the program does, answers its message boxes and reaches its private handlers.
    static class Driver
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // One UI thread for all tests, as Windows Forms under Mono keeps to the thread that it started on.
        static readonly Control ui = StartUiThread();

        static Control StartUiThread()
        {
            Control control = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        // Opens Form1; on each tick closes any message box, recording its text, or else calls step,
        // and closes Form1 once step returns true (Mono does not tick again while step runs). Ends when Form1 is closed. Returns the messages shown.
        public static List<string> Run(Func<Form1, List<string>, bool> step)
        {
            var messages = new List<string>();
            Exception error = null;
            Form1 form = null;
            var closed = new ManualResetEventSlim();
            ui.BeginInvoke((Action)(() =>
            {
                form = new Form1();
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                form.FormClosed += (s, e) => { timer.Dispose(); closed.Set(); };
                timer.Tick += (s, e) =>
                {
                    var boxes = Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList();
                    foreach (Form box in boxes)
                    {
                        messages.Add((string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
                        box.Close();
                    }
                    if (boxes.Count > 0 || form.IsDisposed) return;
                    try { if (step(form, messages)) form.Close(); }
                    catch (Exception ex) { error = ex; form.Close(); }
                };
                timer.Start();
                form.Show();
            }));
            if (!closed.Wait(TimeSpan.FromMinutes(2)))
            {
                ui.BeginInvoke((Action)(() => form.Close()));
                throw new TimeoutException("Form1 still open after: " + string.Join(" | ", messages));
            }
            if (error != null) throw error;
            return messages;
        }

        public static object Get(Form1 form, string field) => typeof(Form1).GetField(field, Private).GetValue(form);

        public static void Call(Form1 form, string handler) => typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { form, EventArgs.Empty });

        // Clicks Download once the update check has said that a new version is available.
        public static void DownloadWhenAvailable(Form1 form, List<string> messages)
        {
            if (messages.Count == 1 && ((Button)Get(form, "btnDownload")).Enabled) Call(form, "btnDownload_Click");
        }
    }

    // Serves byte arrays over HTTP on 127.0.0.1, chunked (without Content-Length) when asked; any other path is answered 404.
    sealed class PatchServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        public readonly string Url;
        public bool Chunked;

        public PatchServer(string name = null, byte[] content = null)
        {
            if (name != null) files["/" + name] = content;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                try
                {
                    if (files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
                    {
                        if (Chunked) context.Response.SendChunked = true;
                        else context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose() => listener.Close();
    }

    static class Data
    {
        public static string Setting(string key) => ConfigurationManager.AppSettings[key];

        // Replaces the rows of tbl_yadistatus; each row is apptype, status, url, and optionally ward.
        public static void SetServerRows(params object[][] rows)
        {
            using (var con = new MySqlConnection(Setting("Mysqlserver")))
            {
                con.Open();
                new MySqlCommand("DELETE FROM tbl_yadistatus", con).ExecuteNonQuery();
                foreach (object[] row in rows)
                {
                    var cmd = new MySqlCommand("INSERT INTO tbl_yadistatus (appid, ward, apptype, status, url) VALUES (@appid, @ward, @apptype, @status, @url)", con);
                    cmd.Parameters.AddWithValue("@appid", Setting("appID"));
                    cmd.Parameters.AddWithValue("@ward", row.Length > 3 ? row[3] : Setting("acno"));
                    cmd.Parameters.AddWithValue("@apptype", row[0]);
                    cmd.Parameters.AddWithValue("@status", row[1]);
                    cmd.Parameters.AddWithValue("@url", row[2]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Makes a voter database from the program's schema, then runs each statement with its values as @p0, @p1, ...
        public static void MakeVoterDb(string path, params object[][] statements)
        {
            using (var con = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                con.Open();
                new SQLiteCommand(File.ReadAllText("voters.sql"), con).ExecuteNonQuery();
                foreach (object[] statement in statements)
                {
                    var cmd = new SQLiteCommand((string)statement[0], con);
                    for (int i = 1; i < statement.Length; i++) cmd.Parameters.AddWithValue("@p" + (i - 1), statement[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static List<object[]> Query(string path, string sql)
        {
            var rows = new List<object[]>();
            using (var con = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                con.Open();
                using (var reader = new SQLiteCommand(sql, con).ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }
    }

    // Each test starts in the program's folder (the test exe's) with none of the files that Form1 leaves.
    public abstract class FolderTests
    {
        protected FolderTests()
        {
            Environment.CurrentDirectory = Application.StartupPath;
            foreach (string file in new[] { "CurentYadiStat", "SarkarP.del", "Final Patch.exm", "System.UI.dll", "tmp" })
                File.Delete(file);
            if (Directory.Exists("votersdb")) Directory.Delete("votersdb", true);
        }
    }
}
