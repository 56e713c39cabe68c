/*
 * Drives the updater's Form1 in a settings folder made by Folder.Enter. RunUpdater sets the
 * installed version and the update site, pumps messages until the form disposes itself, and
 * returns the update log, whose final code the tests check. One test runs the updater as a
 * separate mono process instead, and the last reads and rewrites the key='value' files directly.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using lannobexupdater;
using Xunit;

namespace tests
{
    public class UpdaterTests
    {
        // The updater's Form1 from start to close; lannobex.exe is not in the folder, so the box
        // that says so is closed.
        static string RunUpdater(string version, string site)
        {
            Folder.Enter("VER_EMASOFT='" + version + "'", "UPDATE_PATH='" + site + "'");
            var form = new Form1();
            form.Show();
            // DoEvents keeps the form's events running on this thread while ClosingDialogs closes
            // the box about the missing lannobex.exe.
            Folder.ClosingDialogs(() => { while (!form.IsDisposed) Application.DoEvents(); });
            return File.ReadAllText("logs/update.log");
        }

        [Fact]
        public void NewerVersionDownloadsTheListedFilesAndRecordsTheVersion()
        {
            Assert.Contains("Update finished with code: 0", RunUpdater("11882", Folder.Site));
            Assert.True(File.Exists("firmware/firmware.hex"));
            Assert.True(File.Exists("docs/changes.txt"));
            Assert.Contains("VER_EMASOFT='11883'", File.ReadAllText("config.cnf"));
        }

        [Fact]
        public void SameVersionDownloadsNothing()
        {
            // Starting from the version that a newer run records, the run ends with code 4 and
            // makes no firmware folder.
            Assert.Contains("Update finished with code: 4", RunUpdater("11883", Folder.Site));
            Assert.False(Directory.Exists("firmware"));
        }

        [Fact]
        public void UnreachableSiteFailsToLoadTheUpdateFile()
        {
            Assert.Contains("Update finished with code: 1", RunUpdater("11882", "http://127.0.0.1:1/"));
        }

        [Fact]
        public void LogFolderThatCannotBeMadeEndsTheUpdater()
        {
            Folder.Enter();
            // A plain file named logs stands where the logs folder would be made. The child
            // process inherits this current directory.
            File.WriteAllText("logs", "");
            var updater = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\"") { UseShellExecute = false });
            bool ended = updater.WaitForExit(30000);
            if (!ended) updater.Kill();
            Assert.True(ended);
        }

        [Fact]
        public void ParsersReadKeyQuotedValueLines()
        {
            Folder.Enter("# comment", "", "VERSION='11883'");
            File.WriteAllText("languages/xx.lng", "A='first~second'\nC='it's a=b'\nD='next'\n");
            var config = new FileDataParser("config.cnf");
            Languages text = null;
            Folder.ClosingDialogs(() => text = new Languages("XX"));

            Assert.Equal("11883", config.text("VERSION"));
            // A missing key gives back the key itself, as B does for the language text, and ~
            // becomes a space and a line break.
            Assert.Equal("MISSING", config.text("MISSING"));
            Assert.Equal("first \nsecond".Replace("\n", System.Environment.NewLine), text.text("A"));
            Assert.Equal("B", text.text("B"));
            Assert.Equal("it's a=b", text.text("C"));
            Assert.Equal("next", text.text("D"));

            config.updateValue("VERSION", "11884");
            config.saveFile();
            // Saving puts a header comment first, and a fresh parser reads the updated value.
            Assert.StartsWith("# Configuration file for EMA", File.ReadAllText("config.cnf"));
            Assert.Equal("11884", new FileDataParser("config.cnf").text("VERSION"));
        }
    }
}
