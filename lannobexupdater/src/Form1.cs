/*
 * Runs a one-shot updater window that reads config.cnf and a language file and opens an
 * append-mode log. A background worker then downloads update.ufd from the address in UPDATE_PATH
 * and compares its VERSION with the configured VER_EMASOFT. When the new version is higher, it
 * fetches every listed file into its target folder. The worker leaves a result code in STATE,
 * which the completion handler turns into a localized message and log line before it starts
 * lannobex.exe and closes the form. Closing saves config.cnf and closes the log.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace lannobexupdater
{
    public partial class Form1 : Form
    {
        // Update application 
        // at ini --> VER_EMASOFT='11882'
        // compare lates version w/ actual SW
        // downlad lates files to defined locations:

        private StreamWriter log;

        /// <summary>
        /// config holds config.cnf. update is set only once update.ufd has been downloaded, inside
        /// the worker.
        /// </summary>
        private FileDataParser config;
        private FileDataParser update;
        private Languages text;

        /// <summary>
        /// Written by the worker thread and read by the completion handler, which runs only after
        /// DoWork has returned.
        /// </summary>
        private int STATE;

        // this integer show state of work updater
        // initial default state = 0  --> all OK
        //                         1  --> download FAIL
        //                         2  --> configuration FAIL
        //                         3  --> SW version actual > update
        //                         4  --> SW version actual = update
        //                         5  --> SW can not download
        //                        -1  --> update stopped by an exception

        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.Container components;

        public Form1()
        {
            InitializeComponent();

            STATE = 0;

            try
            {
                // A missing LANGUAGE key makes text return the key name, so the language file
                // looked up becomes languages\language.lng.
                config = new FileDataParser("config.cnf");
                text = new Languages(config.text("LANGUAGE"));

                this.Text = text.text("UPDATE_LABEL");

                // The log must be open before anything below writes to it; if it cannot be opened,
                // the process ends with exit code 1.
                if (InitUpdate() == false) Environment.Exit(1);

                log.WriteLine("Init OK 20111222 18:44");

                Thread.Sleep(1000);
                // Starts RunUpdate on a thread-pool thread, which leaves the UI thread free for
                // the progress and completion events.
                backgroundWorker1.RunWorkerAsync();
            }
            catch (Exception e)
            {
                MessageBox.Show("Unknown error. Updater failed: "+e.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(312, 80);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.Lime;
            this.progressBar1.Location = new System.Drawing.Point(15, 101);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(309, 25);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 1;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightYellow;
            this.ClientSize = new System.Drawing.Size(338, 143);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Form1";
            this.Text = "EMA Updater";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try{
                // Any exception from RunUpdate ends here as code -1, including a non-numeric FILES
                // count thrown from downloadData.
                STATE = RunUpdate(backgroundWorker1);
            }catch (Exception error){
                STATE = -1;
                log.WriteLine("Update failed with exception: "+error.Message);
                MessageBox.Show(text.text("UPDATE_ERROR01")+error.Message);
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the controls can be set directly. The percentage comes
            // from RunUpdate and downloadData and stays within 5 to 100.
            this.progressBar1.Value = e.ProgressPercentage;
            this.label1.Text = (String)e.UserState;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Each code in STATE maps to one language key, from UPDATE_DONE01 for 0 to
            // UPDATE_DONE06 for 5. Any other code, such as -1, shows UPDATE_DONE07 followed by the
            // number.
            this.progressBar1.Value=100;
            if (STATE == 0)
            {
                this.label1.Text = text.text("UPDATE_DONE01");
                log.WriteLine("Update done.");
            }
            else if (STATE == 1)
            {
                this.label1.Text = text.text("UPDATE_DONE02");
                log.WriteLine("Update failed, can't download init file.");
            }
            else if (STATE == 2)
            {
                this.label1.Text = text.text("UPDATE_DONE03");
                log.WriteLine("Update failed. Some error while parse version file.");
            }
            else if (STATE == 3)
            {
                this.label1.Text = text.text("UPDATE_DONE04");
                log.WriteLine("Update failed. SW is newest then on web.");
            }
            else if (STATE == 4)
            {
                this.label1.Text = text.text("UPDATE_DONE05");
                log.WriteLine("Update done. No newest version available on web.");
            }
            else if (STATE == 5)
            {
                this.label1.Text = text.text("UPDATE_DONE06");
                log.WriteLine("Update failed. Some file can't download from web.");
            }
            else
            {
                this.label1.Text = text.text("UPDATE_DONE07")+Convert.ToString(STATE);
                log.WriteLine("Update ERROR: "+Convert.ToString(STATE));
            }
            log.WriteLine("Update finished with code: "+Convert.ToString(STATE));

            // lannobex.exe is looked up relative to the working directory and is started whatever
            // the update result was.
            if (File.Exists("lannobex.exe"))
            {
                System.Diagnostics.Process.Start("lannobex.exe");
            }
            else
            {
                MessageBox.Show(text.text("UPDATE_MSG01"));
            }

            // Close raises FormClosing, which saves the configuration and closes the log before
            // the application exits.
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// Same launch-and-exit sequence as the end of the completion handler.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (File.Exists("lannobex.exe"))
            {
                System.Diagnostics.Process.Start("lannobex.exe");
            }
            else
            {
                MessageBox.Show(text.text("UPDATE_MSG01"));
            }

            this.Close();
            Application.Exit();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The configuration is written on every exit, even when the update did not change it.
            config.saveFile();
            log.WriteLine("Update exit...");
            log.Flush();
            log.Close();
        }

        // update functions
        // $execpath/logs/update.ufd
        // $execpath/config.cnf

        private int RunUpdate(BackgroundWorker bw)
        {
            // Returns the code that DoWork stores in STATE: 1 when update.ufd cannot be fetched, 2
            // when either version is not an integer, 3 when the installed version is higher, 4
            // when they are equal, 5 when a file download fails, and 0 once all files are fetched
            // and the new version is saved.
            int ans;

            int old_ver, new_ver;

            bw.ReportProgress(5, text.text("UPDATE_DOWN01"));

            // 1 download update file
            if(loadUpdateFile() == false){
                return 1;
            }

            bw.ReportProgress(10, text.text("UPDATE_DOWN02"));

            // 2 compare update w/ actual config version
            try
            {
                // Example: VER_EMASOFT 11882 and VERSION 11890 lead to the download branch. A
                // missing key makes int.Parse read the key's own name and gives code 2.
                old_ver = int.Parse(config.text("VER_EMASOFT"));
                new_ver = int.Parse(update.text("VERSION"));
            }
            catch (Exception)
            {
                return 2;
            }

            if (old_ver > new_ver)
            {
                ans = 3; // SW actual > update (impossible)
            }
            else if (old_ver == new_ver)
            {
                // Equal versions still rewrite config.cnf with the same value.
                config.updateValue("VER_EMASOFT", update.text("VERSION"));
                config.saveFile();
                ans = 4; // SW actual = update
            }
            else
            {
                // If a download fails, files fetched before it stay in place but VER_EMASOFT keeps
                // the old number, so the next run fetches every file again.
                if (downloadData(bw) == false) ans = 5;
                else
                {
                    // SW actual < update --> so download and copy all files
                    config.updateValue("VER_EMASOFT", update.text("VERSION"));
                    config.saveFile();
                    ans = 0;

                }
            }
            return ans;
        }

        // funtions
        // return true if sucess
        // return false if not

        private bool loadUpdateFile()
        {
            WebClient myWebClient = null;
            string myStringWebResource = null;

            try
            {
                // UPDATE_PATH is joined to the file name with no separator in between, so its
                // value must end with one, such as a trailing slash.
                myWebClient = new WebClient();
                // prepare link
                myStringWebResource = this.config.text("UPDATE_PATH") + "update.ufd";
                // The copy goes into the logs folder that InitUpdate creates. Any failure here is
                // logged and returns false, which RunUpdate turns into code 1.
                myWebClient.DownloadFile(myStringWebResource, "logs/update.ufd");
                // create UFD class
                this.update = new FileDataParser("logs/update.ufd");
            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: loading update file: " + e.Message);
                return false;
            }

            return true;

        }

        private bool downloadFile(string fname, string path)
        {
            string myStringWebResource = null;
            WebClient myWebClient = null;

            try
            {
                myWebClient = new WebClient();
                // prepare link
                myStringWebResource = this.config.text("UPDATE_PATH") + fname;
                // The target folder is created if missing. An existing copy is deleted first, and
                // the log records whether it is still there 200 ms later. A failed delete is only
                // logged, and the download is still tried.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                if (File.Exists(path + "/" + fname))
                {
                    this.log.WriteLine("File " + path + "/" + fname + " exists... trying delete...");
                    try
                    {
                        File.Delete(path + "/" + fname);
                        Thread.Sleep(200);
                        this.log.WriteLine("DELETE: file exists?: " + Convert.ToString(File.Exists(path + "/" + fname)));
                    }
                    catch (Exception te)
                    {
                        this.log.WriteLine("ERROR: deleting file: " + te.Message);
                    }
                }
                // A failure in creating the folder or downloading is logged with both the URL and
                // the local path and returns false.
                myWebClient.DownloadFile(myStringWebResource, path + "/" + fname);

            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: downloading file: " + e.Message);
                this.log.WriteLine("ERROR: " + myStringWebResource + " - " + path + "/" + fname);
                return false;
            }
            return true;
        }

        private bool InitUpdate()
        {
            try
            {
                if (!Directory.Exists("logs")) Directory.CreateDirectory("logs");
                // Opens logs/update.log in append mode with AutoFlush set, so each line reaches
                // the file as it is written.
                this.log = new StreamWriter("logs/update.log", true);
                this.log.AutoFlush = true;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        // update.ufd lists FILES='n' and, for i = 1..n, FILEi (name on the site) and PATHi (target folder)
        private bool downloadData(BackgroundWorker bw)
        {
            // int.Parse throws if FILES is missing or not a number; the exception is not caught
            // here but in DoWork. A count of 0 downloads nothing and still counts as success.
            int count = int.Parse(this.update.text("FILES"));

            for (int i = 1; i <= count; i++)
            {
                // Progress runs from 10 to 100 in integer steps; with FILES='4' the values are 32,
                // 55, 77 and 100. A missing FILEi or PATHi entry falls back to the key name
                // itself.
                bw.ReportProgress(10 + 90 * i / count, text.text("UPDATE_DOWN03") + this.update.text("FILE" + i));
                if (downloadFile(this.update.text("FILE" + i), this.update.text("PATH" + i)) == false) return false;
            }
            return true;
        }

    }
}
