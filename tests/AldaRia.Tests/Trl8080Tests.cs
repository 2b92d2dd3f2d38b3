/*
 * xUnit tests that drive the TRL8080 dialog of frmMain through the Rig helpers, covering a backup,
 * a restore and the cabling help link. Each board test opens a Rig.Board scope on PORT, loads
 * settings and starts the main form. It then schedules the dialog steps with Rig.Later before
 * clicking the menu item that opens the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace AldaRia.Tests {
    public class Trl8080Tests {
        /// <summary>Under Mono the dialog scans /dev/ttyS*, /dev/ttyUSB* and /dev/ttyACM*.</summary>
        const string PORT = "/dev/ttyUSB8";

        /// <summary>
        /// Opens the SelroTra dialog from its menu; once the board is found, acts on it, runs the
        /// backup or restore until the status shows result, and closes it with Done.
        /// </summary>
        static void RunDialog(frmMain f, string menu, Action<Form> prepare, string result = " complete.") {
            // The steps are scheduled before the menu click at the end of this method, so they are
            // already pending when the dialog opens.
            Rig.Later(100, () => {
                Form d = Rig.OpenForm(typeof(frmTRL8080));
                Label status = Rig.Get<Label>(d, "lblProgress");
                // Exact match, so the text must be, for example, "Found TRL8080 at /dev/ttyUSB8
                // [TRL8080]", with two spaces before the bracket.
                Rig.WaitFor(() => status.Text == "Found TRL8080 at " + PORT + "  [TRL8080]");
                prepare(d);
                Rig.Click(d, "btnOK");
                // Matches by substring, so the default " complete." and a caller's "Backup failed:
                // " both match text that follows a longer message.
                Rig.WaitFor(() => status.Text.Contains(result));
                Rig.Click(d, "btnCancel");
            });
            Rig.Click(f, menu);
        }

        [Fact]
        public void BackupFindsTheBoardAndWritesItsTable() {
            Rig.Run(() => {
                using (Rig.Board(PORT)) {
                    Rig.Settings();
                    frmMain f = Rig.Start();
                    // A folder that is not there: the backup fails, says so and lets the dialog close.
                    string missing = Path.GetFullPath(Path.Combine("missing", "table.TRL8080"));
                    // Passing "Backup failed: " as the result lets RunDialog finish on the error
                    // status instead of waiting for " complete.".
                    RunDialog(f, "mnuTrl8080Backup", d => Rig.Get<TextBox>(d, "txtFilename").Text = missing, "Backup failed: ");

                    // Set inside the prepare callback, so it stays null if the dialog never
                    // reaches that step.
                    string file = null;
                    RunDialog(f, "mnuTrl8080Backup", d => {
                        // Browsing and cancelling keeps the whole path.
                        Rig.Answer("Cancel");
                        Rig.Click(d, "btnBrowse");
                        file = Rig.Get<TextBox>(d, "txtFilename").Text;
                    });
                    Assert.StartsWith(VersionInfo.docsPath() + @"\SelroTra - ", file);
                    // The backup file is a header line "FA,EN" followed by one comma-separated
                    // pair per row.
                    Assert.Equal(new[] { "FA,EN", "2001,101", "2002,102", "3017,205" }, File.ReadAllLines(file));
                }
            });
        }

        [Fact]
        public void RestoreWaitsForAnExistingFileAndWritesItsTable() {
            Rig.Run(() => {
                using (Rig.Board(PORT)) {
                    Rig.Settings();
                    frmMain f = Rig.Start();
                    string table = Path.GetFullPath("table.TRL8080");
                    File.WriteAllLines(table, new[] { "FA,EN", "4001,301", "4002,302" });
                    // Each flag starts opposite to its expected value, so the asserts fail if the
                    // callback never runs.
                    bool enabledBefore = true, enabledAfter = false;
                    RunDialog(f, "mnuTrl8080Restore", d => {
                        enabledBefore = Rig.Get<Button>(d, "btnOK").Enabled;
                        Rig.Get<TextBox>(d, "txtFilename").Text = table;
                        // Queues the answer for the file dialog that btnBrowse opens, so the
                        // dialog closes with the typed path as the choice.
                        Rig.Answer("Open");
                        Rig.Click(d, "btnBrowse");
                        enabledAfter = Rig.Get<Button>(d, "btnOK").Enabled;
                    });
                    Assert.False(enabledBefore);
                    Assert.True(enabledAfter);

                    string file = null;
                    RunDialog(f, "mnuTrl8080Backup", d => file = Rig.Get<TextBox>(d, "txtFilename").Text);
                    // A second backup reads the board back: the three existing rows followed by
                    // the two restored rows, six lines after the header.
                    Assert.Equal(new[] { "FA,EN", "2001,101", "2002,102", "3017,205", "4001,301", "4002,302" }, File.ReadAllLines(file));
                }
            });
        }

        [Fact]
        public void TheCablingLinkOpensTheInstructions() {
            Rig.Run(() => {
                Rig.Settings();
                frmMain f = Rig.Start();
                Rig.Later(100, () => {
                    Form d = Rig.OpenForm(typeof(frmTRL8080));
                    Rig.Click(d, "lnkHelp");
                    Rig.Click(d, "btnCancel");
                });
                Rig.Click(f, "mnuTrl8080Backup");
                // Waits until the log ends in a newline, so it holds a whole line before it is
                // read.
                Rig.WaitFor(() => File.Exists("opened.log") && File.ReadAllText("opened.log").EndsWith("\n"), 10);
                // Here the running executable is the test host; the file ships beside AldaRia.exe.
                Assert.Equal("wordpad.exe: " + Path.Combine(VersionInfo.appPath(), "trl8080.rtf"), File.ReadAllText("opened.log").Trim());
                // The assembly CodeBase is a URI, so it is turned into a local path before the
                // directory is taken.
                string rtf = Path.Combine(Path.GetDirectoryName(new Uri(typeof(frmMain).Assembly.CodeBase).LocalPath), "trl8080.rtf");
                Assert.Contains("Cabling and connection instructions", File.ReadAllText(rtf), StringComparison.OrdinalIgnoreCase);
            });
        }
    }
}
