/*
 * Checks whether a newer database is available, downloads it, swaps it in for the current one and
 * carries user-entered data over from the old copy. On load, backgroundWorker1 reads the local
 * version number from a text file, asks dbManager for the available entries, and keeps the highest
 * status and its URL in shared fields. When the remote number is larger, Download starts
 * bgDownloader, which streams that URL into a local file and reports progress. After a successful
 * download, upgradeDb runs on the UI thread. It replaces System.UI.dll with the decrypted
 * download, then runs insertData and updateData against a temp copy of the old file. The new
 * version number is written only after both have finished.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Data.SQLite;
using System.Data;
using System.Threading;
using System.Net;
using System.Security.Cryptography;

namespace Updator
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// URL of the entry with the highest status, set by backgroundWorker1_DoWork. It stays
        /// empty until that worker has seen at least one status above 0. bgDownloader_DoWork builds
        /// its Uri from it.
        /// </summary>
        string _url = "";
        /// <summary>
        /// Highest status seen so far. It starts at 0, so only entries whose status parses above 0
        /// can replace it. upgradeDb writes it to the version file once the upgrade succeeds.
        /// </summary>
        int remoteVer = 0;
        /// <summary>
        /// Local version read at check time. backgroundWorker1_RunWorkerCompleted compares it with
        /// remoteVer.
        /// </summary>
        int localVer = 0;
        /// <summary>
        /// Written on the download worker's thread and read in bgDownloader_RunWorkerCompleted
        /// after the worker ends. It is true only when the copy loop and both stream closes
        /// finished without an exception.
        /// </summary>
        bool downloadComplete = false;
        public Form1()
        {
            // Creates the controls and attaches every event handler, including Form1_Load. It must
            // run before any control field is used.
            InitializeComponent();
        }

        /// <summary>
        /// Reads the whole version file, trims whitespace and parses the text as an int. Any
        /// failure sends the code to the catch: a missing file, non-numeric text, or a value beyond
        /// int range such as "99999999999". The catch rewrites the file as "0" and returns 0, so a
        /// fresh install treats any remote status above 0 as newer. If that write also fails, the
        /// exception leaves DoWork and arrives as e.Error in the completed handler.
        /// </summary>
        private int getCurentVersion()
        {
            try
            {
                return int.Parse(File.ReadAllText(@"CurentYadiStat").Trim());
            }
            catch (Exception)
            {
                File.WriteAllText(@"CurentYadiStat","0");
                return 0;
            }
        }
        /// <summary>
        /// Hides Retry and clears what a failed earlier download left behind, then starts the
        /// version check with Download disabled. Both branches start the check. The marker branch
        /// first removes the partial patch and the marker. If either delete throws, it shows a
        /// restart message and no check runs on this launch.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            btnRetry.Visible = false;

            // The download paths write this marker only after they have found and deleted a
            // partial patch file, so its presence signals an earlier failed attempt.
            if (File.Exists(@"SarkarP.del"))
            {
                try
                {
                    // The patch is deleted before the marker. If deleting the patch throws, the
                    // marker survives and the next launch takes this branch again.
                    if (File.Exists(@"Final Patch.exm")) { File.Delete(@"Final Patch.exm"); }
                    File.Delete(@"SarkarP.del");
                    // Download stays disabled until backgroundWorker1_RunWorkerCompleted finds a
                    // newer version.
                    btnDownload.Enabled = false;
                    lblStatus.Text = "Checking For the update";
                    backgroundWorker1.RunWorkerAsync();
                }
                catch (Exception)
                {
                    MessageBox.Show("Please restart Application and try again","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                }
            }
            else
            {
                // File.Delete does not throw when the file is absent, so this line does nothing on
                // a normal launch.
                File.Delete(@"SarkarP.del");
                btnDownload.Enabled = false;
                lblStatus.Text = "Checking For the update";
                // The form starts this worker only from Load, so it is never busy here.
                // RunWorkerAsync would throw InvalidOperationException if it were.
                backgroundWorker1.RunWorkerAsync();
            }
            
        }

        /// <summary>
        /// Runs on a worker thread and touches no controls, only the three shared fields. The
        /// completed handler reads them on the UI thread after this method returns. Each status is
        /// trimmed and parsed, and only a strictly greater value replaces remoteVer and _url. For
        /// example, statuses 3, 5, 5 give remoteVer 5 with the URL of the first 5. A status that is
        /// not a number throws out of DoWork, ends the scan, and reaches the completed handler as
        /// e.Error.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            localVer = getCurentVersion();
            dbManager _dbMan = new dbManager();
            DataTable _av = _dbMan.getAvailbleYadiStatus();
            foreach (DataRow item in _av.Rows)
            {
                if (int.Parse(item["status"].ToString().Trim()) > remoteVer) { remoteVer = int.Parse(item["status"].ToString().Trim()); _url = item["url"].ToString().Trim(); }
            }
        }

        /// <summary>
        /// Checks e.Error first, because after a failed scan the fields may hold partial results.
        /// Otherwise the comparison is strict: local 4 and remote 5 enables Download, while local 5
        /// and remote 5 reports the latest version.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null) { MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            else if (remoteVer > localVer) { MessageBox.Show("New version is available\n Click on Download to start the update", "Available", MessageBoxButtons.OK, MessageBoxIcon.Information); btnDownload.Enabled = true; }
            else { MessageBox.Show("You currently have the latest version", "Not Available", MessageBoxButtons.OK, MessageBoxIcon.Information); }
            
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            // Disabling the button first stops a second click from calling RunWorkerAsync on a
            // busy worker, which would throw InvalidOperationException.
            btnDownload.Enabled = false;
            bgDownloader.RunWorkerAsync();
        }

        /// <summary>
        /// Resets the completion flag and targets a fixed file name in the application folder. A
        /// first request is made only to read ContentLength. WebClient then opens a second
        /// connection for the body, which is copied to disk chunk by chunk. Any exception is caught
        /// here rather than left to propagate, so e.Error stays null and the completed handler
        /// relies on downloadComplete alone.
        /// </summary>
        private void bgDownloader_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                downloadComplete = false;
                string destinationPath = System.IO.Path.Combine(Application.StartupPath, "Final Patch.exm");
                Uri uri = new Uri(_url);
                WebResponse response = WebRequest.Create(uri).GetResponse();
                response.Close();
                // ContentLength is -1 when the server sends no length header. That value selects
                // the fixed 81920-byte buffer below.
                long contentLength = response.ContentLength;

                long totalCountBytes = 0;
                using (WebClient client = new WebClient())
                {
                    using (Stream streamToRead = client.OpenRead(uri))
                    {
                        using (Stream streamToWrite = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int count = 0;

                            // With a known length, the buffer is as large as the whole body. A
                            // length of 0 gives an empty buffer: the first Read returns 0, the
                            // loop never runs, and an empty file is treated as complete.
                            byte[] data = new byte[contentLength < 0 ? 81920 : contentLength];
                            while ((count = streamToRead.Read(data, 0, data.Length)) > 0)
                            {
                                streamToWrite.Write(data, 0, count);
                                totalCountBytes += count;

                                // With a known length, data.Length equals that length. For a
                                // 2,000,000-byte body, 500,000 bytes read gives 500000 / 2000000 *
                                // 100 = 25. With an unknown length, the total is divided by
                                // itself, so every chunk reports 100.
                                int percentage = (int)((double)totalCountBytes / (contentLength < 0 ? totalCountBytes : data.Length) * 100);

                                // SetText uses Invoke, which blocks this thread until the label
                                // has changed. ReportProgress only posts the value to
                                // ProgressChanged on the UI thread.
                                SetText("Downloading: " + percentage + "%");
                                bgDownloader.ReportProgress(percentage);
                            }

                            streamToWrite.Close();
                        }
                        streamToRead.Close();
                        // Set only after the file stream has been closed, so a true flag means
                        // every chunk has been written.
                        downloadComplete = true;
                    }
                }
            }
            catch (Exception)
            {

                // The exception is swallowed. If any bytes reached disk, the partial file is
                // deleted and the marker is written for the next launch. This relative path
                // matches destinationPath only when the working directory is the application
                // folder.
                if (File.Exists(@"Final Patch.exm"))
                {
                    File.WriteAllText(@"SarkarP.del", "1");
                    File.Delete(@"Final Patch.exm");
                }
            }
            
        }

        /// <summary>
        /// Runs on the UI thread. ProgressBar.Value throws ArgumentOutOfRangeException for values
        /// outside Minimum to Maximum, which default to 0 and 100, and the empty catch drops any
        /// such value.
        /// </summary>
        private void bgDownloader_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            try
            {
                progressBar1.Value = e.ProgressPercentage;
            }
            catch (Exception)
            {
                
            }
        }

        private void bgDownloader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Retry is shown before upgradeDb runs, so after a failed upgrade the user can run it
            // again from the downloaded file. A successful upgrade hides Retry and closes the
            // form.
            if (downloadComplete) { btnRetry.Visible = true; upgradeDb(); }
            else
            {
                // This branch runs after DoWork caught an exception. DoWork may already have
                // deleted the file and written the marker, in which case the check below finds
                // nothing.
                SetText("Error while Downloading File");
                if (File.Exists(@"Final Patch.exm"))
                {
                    File.WriteAllText(@"SarkarP.del", "1");
                    File.Delete(@"Final Patch.exm");
                }
            }
        }

        /// <summary>
        /// Runs only when GetProcessesByName finds no process with the given name, which is matched
        /// without the .exe extension. Steps in order: pass the current database to EncryptFile
        /// with a timestamped target under votersdb; copy it plain to the temp folder as the read
        /// source; DecryptFile the download into tmp; delete the current file and rename tmp into
        /// its place. It then runs insertData and updateData. The version file is written only
        /// after both return, so on failure the next check offers the update again.
        /// </summary>
        private void upgradeDb()
        {
            Process[] sarkarProcesses = Process.GetProcessesByName("Sarkar V3.0");
            if (sarkarProcesses.Length == 0)
            {
                SetText("Upgrading Database");
                EncryptDescrypt _encryptDescrypt = new EncryptDescrypt();
                SQLiteConnection m_dbConnection = null;
                try
                {
                    // The target name is the prefix plus a timestamp in ddMMyyyyHHmmss form. This
                    // DateTime.Now call and the one on the next line are separate, so the two
                    // names can differ if the second changes between them.
                    _encryptDescrypt.EncryptFile(System.IO.Path.Combine(Application.StartupPath, "System.UI.dll"), System.IO.Path.Combine(Application.StartupPath, "votersdb", "oldDb_" + DateTime.Now.ToString("ddMMyyyyHHmmss")), Program.DatabaseFilePassword);
                    string oldDbPath = Path.Combine(Path.GetTempPath(), "oldDb_" + DateTime.Now.ToString("ddMMyyyyHHmmss"));
                    // Overwrite is allowed. This plain copy is the old database that insertData
                    // and updateData read from.
                    File.Copy(System.IO.Path.Combine(Application.StartupPath, "System.UI.dll"), oldDbPath, true);
                    _encryptDescrypt.DecryptFile(System.IO.Path.Combine(Application.StartupPath, "Final Patch.exm"), System.IO.Path.Combine(Application.StartupPath, "tmp"), Program.DatabaseFilePassword);
                    // File.Move throws when the target exists, so the current file is deleted
                    // first. Between this line and the next, the database file is absent from the
                    // folder.
                    File.Delete(System.IO.Path.Combine(Application.StartupPath, "System.UI.dll"));
                    File.Move(System.IO.Path.Combine(Application.StartupPath, "tmp"), System.IO.Path.Combine(Application.StartupPath, "System.UI.dll"));

                    System.Diagnostics.ProcessStartInfo hide = new System.Diagnostics.ProcessStartInfo();
                    hide.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    hide.FileName = "cmd.exe";
                    hide.WorkingDirectory = Application.StartupPath;
                    hide.Arguments = "/c attrib +s +h System.UI.dll";
                    // Sets the system and hidden attributes on the new file through a hidden cmd
                    // window. The code does not wait for that process, so attrib runs alongside
                    // the steps below.
                    Process.Start(hide);

                    SetText("");

                    // The connection is created closed. insertData opens it and closes it in
                    // finally, and updateData opens it again and closes it after its commit.
                    m_dbConnection = new SQLiteConnection("Data Source=" + Path.Combine(Application.StartupPath, "System.UI.dll") + ";Version=3;");

                    //insert data
                    insertData(m_dbConnection, oldDbPath);
                    //update data
                    updateData(m_dbConnection, oldDbPath);

                    // updateData normally leaves the connection closed already, so this guards the
                    // Close call.
                    if (m_dbConnection.State == ConnectionState.Open)
                    {
                        m_dbConnection.Close();
                    }
                    m_dbConnection.Dispose();
                    m_dbConnection = null;


                    // Persisting remoteVer here makes the next check compare against the version
                    // just installed.
                    File.WriteAllText(@"CurentYadiStat", remoteVer.ToString());
                    btnRetry.Visible = false;
                    MessageBox.Show("Database update Completed Successfully", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Closing the form ends the updater after the success message.
                    Close();
                }
                catch (Exception ex)
                {
                    // Disposing the connection releases the database file. Whatever files were
                    // replaced before the failure stay replaced, and Retry stays visible.
                    if (m_dbConnection != null) { m_dbConnection.Dispose(); }
                    MessageBox.Show(ex.Message, "Error updating Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else { MessageBox.Show("Please close the Sarkar Application to Proceed"); }
        }

        private void btnRetry_Click(object sender, EventArgs e)
        {
            // Runs the whole upgradeDb sequence again from the downloaded patch file, which
            // remains in the application folder.
            upgradeDb();
        }

        delegate void SetTextCallback(string text);
        /// <summary>
        /// On a worker thread, InvokeRequired is true. The method then calls itself through the
        /// delegate on the UI thread, where it takes the else branch. Invoke is synchronous, so the
        /// caller waits until the label has changed.
        /// </summary>
        private void SetText(string text)
        {
            if (this.lblStatus.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.lblStatus.Text = text;
            }
        }

        /// <summary>
        /// Copies two lookup tables from the old database into the new one in a single transaction.
        /// The first is distinct name and mobile pairs from tbl_karykarta with _id above 1; the
        /// second is distinct name and English name pairs from tbl_area with aid above 1. Each
        /// fetched row is appended as a new row without checking what the new table already holds.
        /// updateData later matches voters to these rows by name, so this method must run first.
        /// Any error is shown and rethrown, so upgradeDb also fails.
        /// </summary>
        private void insertData(SQLiteConnection m_dbConnection, string oldDbPath)
        {
            try
            {

                // The old database gets its own connection. Fill opens and closes a closed
                // connection itself, so it is never opened explicitly here.
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + oldDbPath + ";Version=3;");
                SQLiteCommand seletCommand = new SQLiteCommand();
                seletCommand.Connection = conn;

                //kary
                seletCommand.CommandText = "select DISTINCT(kname),kmob from tbl_karykarta WHERE _id>1";
                // In SQL, DISTINCT applies to the whole selected row, so the parentheses do not
                // limit it to kname. Two rows with the same name but different mobiles are both
                // kept.
                SQLiteDataAdapter sql_adp = new SQLiteDataAdapter(seletCommand);
                DataTable dt = new DataTable();
                sql_adp.Fill(dt);


                if (!(m_dbConnection.State == ConnectionState.Open))
                {
                    m_dbConnection.Open();
                }


                SQLiteCommand insertCommand = new SQLiteCommand();
                insertCommand.Connection = m_dbConnection;

                // Both tables are inserted under this one transaction. If an exception occurs
                // before Commit, closing the connection in finally discards the uncommitted
                // inserts.
                SQLiteTransaction myTransaction = m_dbConnection.BeginTransaction();



                insertCommand.CommandText = "Insert into tbl_karykarta(kname,kmob) values(@kname,@kmob)";
                // Parameters are added once with placeholder values, and each row then changes
                // only their Value.
                insertCommand.Parameters.AddWithValue("@kname", "");
                insertCommand.Parameters.AddWithValue("@kmob", "");

                foreach (DataRow dataRow in dt.Rows)
                {
                    insertCommand.Parameters["@kname"].Value = dataRow["kname"].ToString().Trim();
                    insertCommand.Parameters["@kmob"].Value = dataRow["kmob"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                }


                //area
                seletCommand.CommandText = "select DISTINCT(aname),aenglish from tbl_area WHERE aid>1";
                sql_adp = new SQLiteDataAdapter(seletCommand);
                dt = new DataTable();
                sql_adp.Fill(dt);



                // The same command is reused. The tbl_karykarta parameters remain in its
                // collection, but only the @aname and @aenglish names appear in this statement.
                insertCommand.CommandText = "Insert into tbl_area(aname,aenglish) values(@aname,@aenglish)";
                insertCommand.Parameters.AddWithValue("@aname", "");
                insertCommand.Parameters.AddWithValue("@aenglish", "");

                foreach (DataRow dataRow in dt.Rows)
                {
                    insertCommand.Parameters["@aname"].Value = dataRow["aname"].ToString().Trim();
                    insertCommand.Parameters["@aenglish"].Value = dataRow["aenglish"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                }

                // Committing once at the end makes both tables' inserts appear together.
                myTransaction.Commit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The rethrow lets upgradeDb's catch run too, so the user sees a second message
                // and the version file is not updated.
                throw;
            }
            finally
            {
                // The connection is closed whether the method succeeds or fails, so updateData
                // must reopen it.
                m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Copies per-voter fields from the old database into the new one. For each field, it reads
        /// old rows that hold a value and updates the new row with the same baselaid, basepartid
        /// and baseserial. That triple is the match key, not _id. Every pass reuses one command and
        /// one transaction, and a single commit at the end covers them all. An uncaught exception
        /// leaves the work uncommitted and propagates to upgradeDb.
        /// </summary>
        private void updateData(SQLiteConnection m_dbConnection, string oldDbPath)
        {
            int totalCount = 0;
            int totalcounter = 0;

            // Each Fill on this connection opens and closes it, as in insertData.
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + oldDbPath + ";Version=3;");
            SQLiteCommand seletCommand = new SQLiteCommand();
            seletCommand.Connection = conn;

            //mobile
            seletCommand.CommandText = "select _id,voterno,mobile,baselaid,basepartid,baseserial,vcard from tbl_voters where mobile!=''";
            DataTable dt = new DataTable();
            SQLiteDataAdapter sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            SQLiteCommand insertCommand = new SQLiteCommand();
            insertCommand.Connection = m_dbConnection;



            // insertData closed this connection in its finally block, so it is reopened here.
            if (!(m_dbConnection.State == ConnectionState.Open))
            {
                m_dbConnection.Open();
            }


            try
            {
                // The index covers the match key used by every update below. If it already exists,
                // for example when Retry runs again, the statement throws and the empty catch
                // ignores it.
                insertCommand.CommandText = "create index IX_3 on tbl_voters (baselaid,basepartid,baseserial)";
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {

            }

            // The index is created before the transaction begins, so it stays even if the updates
            // are never committed.
            SQLiteTransaction myTransaction = m_dbConnection.BeginTransaction();


            // The WHERE clause binds only the key triple and @upval. Later passes change
            // CommandText but keep this parameter set and its values.
            insertCommand.CommandText = "update tbl_voters set mobile=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";
            insertCommand.Parameters.AddWithValue("@voterno", "");
            insertCommand.Parameters.AddWithValue("@upval", "");
            insertCommand.Parameters.AddWithValue("@baselaid", "");
            insertCommand.Parameters.AddWithValue("@basepartid", "");
            insertCommand.Parameters.AddWithValue("@baseserial", "");
            insertCommand.Parameters.AddWithValue("@baseref", "");
            insertCommand.Parameters.AddWithValue("@vcard", "");
            // The transaction is set once and stays on the command for every later CommandText.
            insertCommand.Transaction = myTransaction;

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                // The query already excludes NULL and the empty string. The trim check also skips
                // values made only of spaces, such as "  ".
                if (dataRow["mobile"].ToString().Trim() != "")
                {
                    insertCommand.Parameters["@upval"].Value = dataRow["mobile"].ToString().Trim();
                    insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                    insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                    insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                    insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                    insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                }
                totalcounter++;
            }

            try
            {
                // The table and adapter are disposed before both variables are replaced for the
                // next pass. The empty catch keeps a disposal error from stopping the copy.
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }

            //newaddr
            seletCommand.CommandText = "select _id,voterno,newaddr,baselaid,basepartid,baseserial,vcard from tbl_voters where newaddr IS NOT NULL";
            // Rows with NULL newaddr are excluded by the query, and the trim check below skips
            // empty or blank text.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set newaddr=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                if (dataRow["newaddr"].ToString().Trim() != "")
                {
                    insertCommand.Parameters["@upval"].Value = dataRow["newaddr"].ToString().Trim();
                    insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                    insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                    insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                    insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                    insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                    totalcounter++;
                }
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }


            //birthdate
            seletCommand.CommandText = "select _id,voterno,strftime('%Y-%m-%d',birthdate) as birthdate,baselaid,basepartid,baseserial,vcard from tbl_voters where birthdate IS NOT NULL";
            // strftime rewrites each stored birthdate as yyyy-MM-dd. A value it cannot read
            // becomes NULL, turns into "" and is skipped below.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set birthdate=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                if (dataRow["birthdate"].ToString().Trim() != "")
                {
                    try
                    {
                        // ParseExact only validates the text, and its result is discarded. An
                        // impossible calendar value throws and the row is skipped. Because the
                        // update also sits inside the try, a failed update for one row is skipped
                        // silently as well.
                        DateTime.ParseExact(dataRow["birthdate"].ToString().Trim() , "yyyy-MM-dd", null);
                        insertCommand.Parameters["@upval"].Value = dataRow["birthdate"].ToString().Trim();
                        insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                        insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                        insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                        insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                        insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                        insertCommand.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {

                    }
                    totalcounter++;
                }
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }


            //aniversary
            seletCommand.CommandText = "select _id,voterno,strftime('%Y-%m-%d',aniversary) as aniversary,baselaid,basepartid,baseserial,vcard from tbl_voters where aniversary IS NOT NULL";
            // Same handling as birthdate: normalised by strftime, validated with ParseExact, and
            // skipped silently on failure.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set aniversary=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                if (dataRow["aniversary"].ToString().Trim() != "")
                {
                    try
                    {
                        DateTime.ParseExact(dataRow["aniversary"].ToString().Trim(), "yyyy-MM-dd", null);
                        insertCommand.Parameters["@upval"].Value = dataRow["aniversary"].ToString().Trim();
                        insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                        insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                        insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                        insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                        insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                        
                        insertCommand.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                    totalcounter++;
                }
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }


            //color
            seletCommand.CommandText = "select _id,voterno,color,baselaid,basepartid,baseserial,vcard from tbl_voters where color IS NOT NULL AND color!='Other'";
            // Excludes NULL and the literal value Other, so the new row keeps its own color in
            // those cases.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set color=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                if (dataRow["color"].ToString().Trim() != "")
                {
                    insertCommand.Parameters["@upval"].Value = dataRow["color"].ToString().Trim();
                    insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                    insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                    insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                    insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                    insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                    totalcounter++;
                }
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }



            //jid
            seletCommand.CommandText = "select _id,voterno,jid,baselaid,basepartid,baseserial,vcard from tbl_voters WHERE jid>1";
            // Only rows with jid above 1 are copied. The value is written as read, with no empty
            // check.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set jid=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                insertCommand.Parameters["@upval"].Value = dataRow["jid"].ToString().Trim();
                insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                insertCommand.ExecuteNonQuery();
                totalcounter++;
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }


            //rid
            seletCommand.CommandText = "select _id,voterno,rid,baselaid,basepartid,baseserial,vcard from tbl_voters WHERE rid>1";
            // Same as jid: rows with rid above 1, copied without further checks.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set rid=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                insertCommand.Parameters["@upval"].Value = dataRow["rid"].ToString().Trim();
                insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                insertCommand.ExecuteNonQuery();
                totalcounter++;
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }

            //area
            seletCommand.CommandText = "select tbl_voters._id,tbl_voters.voterno,tbl_voters.aid,tbl_voters.baselaid,tbl_voters.basepartid,tbl_voters.baseserial,tbl_area.aname as aname,tbl_voters.vcard from tbl_voters LEFT JOIN tbl_area on tbl_voters.aid=tbl_area.aid WHERE tbl_voters.aid>1";
            // The old aid is turned into an area name through a join on the old tbl_area.
            // insertData appended those areas to the new table under ids that the new table
            // assigned, so the id is looked up again by name below.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            // The subquery finds the new aid by area name. If no area matches, it yields NULL and
            // aid becomes NULL. If several match, SQLite uses the first row the subquery returns.
            insertCommand.CommandText = "update tbl_voters set aid=(select aid from tbl_area where aname=@upval) where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";
            insertCommand.Parameters.AddWithValue("@kname", "");
            insertCommand.Parameters.AddWithValue("@id", "");

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                insertCommand.Parameters["@upval"].Value = dataRow["aname"].ToString().Trim();
                insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                insertCommand.ExecuteNonQuery();
                totalcounter++;
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }





            //kid
            seletCommand.CommandText = "select tbl_voters._id,tbl_voters.voterno,tbl_voters.kid,tbl_voters.baselaid,tbl_voters.basepartid,tbl_voters.baseserial,lower(tbl_karykarta.kname) as kname,tbl_voters.vcard from tbl_voters LEFT JOIN tbl_karykarta on tbl_voters.kid=tbl_karykarta._id WHERE tbl_voters.kid>1";
            // Both this query and the update lower-case kname. SQLite's built-in lower changes
            // only ASCII letters, so the match ignores case for those letters alone.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set kid=(select _id from tbl_karykarta where lower(kname)=@upval) where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";
            insertCommand.Parameters.AddWithValue("@kname", "");
            insertCommand.Parameters.AddWithValue("@id", "");

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                // Commas are removed only for this test. A name made of commas and spaces, such as
                // ", ,", is skipped, while a bound value still keeps its commas.
                if (dataRow["kname"].ToString().Trim().Replace(",","").Trim() != "")
                {
                    insertCommand.Parameters["@upval"].Value = dataRow["kname"].ToString().Trim();
                    insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                    insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                    insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                    insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                    insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                    totalcounter++;
                }
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }



            //native
            seletCommand.CommandText = "select _id,voterno,native,baselaid,basepartid,baseserial,vcard from tbl_voters WHERE native!='' AND native IS NOT NULL";
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set native=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            // This pause runs on the UI thread, because upgradeDb is called from a
            // RunWorkerCompleted handler or a button click, so the window does not respond for
            // half a second.
            Thread.Sleep(500);
            foreach (DataRow dataRow in dt.Rows)
            {
                insertCommand.Parameters["@upval"].Value = dataRow["native"].ToString().Trim();
                insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                insertCommand.ExecuteNonQuery();
                totalcounter++;
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }


            //mobileid
            seletCommand.CommandText = "select _id,voterno,mobileID,baselaid,basepartid,baseserial,vcard from tbl_voters where mobileID IS NOT NULL";
            // Rows with NULL mobileID are excluded by the query, and blank text is skipped below.
            dt = new DataTable();
            sql_adp = new SQLiteDataAdapter(seletCommand);
            sql_adp.Fill(dt);


            insertCommand.CommandText = "update tbl_voters set mobileID=@upval where baselaid=@baselaid AND basepartid=@basepartid AND baseserial=@baseserial";

            totalCount = dt.Rows.Count;
            totalcounter = 0;
            foreach (DataRow dataRow in dt.Rows)
            {
                if (dataRow["mobileID"].ToString().Trim() != "")
                {
                    insertCommand.Parameters["@upval"].Value = dataRow["mobileID"].ToString().Trim();
                    insertCommand.Parameters["@voterno"].Value = dataRow["_id"].ToString().Trim();
                    insertCommand.Parameters["@baselaid"].Value = dataRow["baselaid"].ToString().Trim();
                    insertCommand.Parameters["@basepartid"].Value = dataRow["basepartid"].ToString().Trim();
                    insertCommand.Parameters["@baseserial"].Value = dataRow["baseserial"].ToString().Trim();
                    insertCommand.Parameters["@vcard"].Value = dataRow["vcard"].ToString().Trim();
                    insertCommand.ExecuteNonQuery();
                    totalcounter++;
                }
            }

            try
            {
                dt.Dispose();
                sql_adp.Dispose();
            }
            catch (Exception)
            {

            }











            // One commit publishes every pass above together. The connection is then closed, so
            // upgradeDb finds it no longer open.
            myTransaction.Commit();
            m_dbConnection.Close();
        }

    }
}
