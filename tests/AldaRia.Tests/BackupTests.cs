using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AldaRia.Tests {
    public class BackupTests {
        /// <summary>Starts the program and searches the bus from the Backup menu.</summary>
        static frmMain Search() {
            Rig.Settings();
            frmMain f = Rig.Start();
            Rig.Click(f, "menuItem6");
            return f;
        }

        static string[] Files(string pattern) {
            return Directory.GetFiles(VersionInfo.docsPath(), pattern);
        }

        internal static string[] Rows(ListView list) {
            return list.Items.Cast<ListViewItem>()
                .Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        [Fact]
        public void BackupWritesTheFileAndPrintOutAndListsTheTransmitters() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = Search();
                    ListView muxes = Rig.Get<ListView>(f, "lsvBackup2");
                    Assert.Equal(new[] { "5 Wireless Mux 00012345 1.40 ", "9 Wireless Mux 00067890 1.20 " }, Rows(muxes));
                    muxes.Items[1].Checked = true;
                    // Mono 6.8's ListView ignores the handler's veto (NewValue), so the box is cleared again by hand.
                    muxes.Items[1].Checked = false;
                    Assert.Equal("This Wireless Mux does not have the correct firmware version.  It must have version 1.35 or later.", Rig.Get<Label>(f, "lblBackupMessage2").Text);
                    muxes.Items[0].Checked = true;
                    Rig.Click(f, "btnBackup2");

                    Assert.Equal(new[] { "5 1 030AB305", "5 2 03123456", "5 40 01ABCDEF" }, Rows(Rig.Get<ListView>(f, "lsvBackup1")));
                    string[] lines = File.ReadAllLines(Files("Wireless Mux 00012345 - *.DORLERA").Single());
                    Assert.Equal(301, lines.Length);
                    Assert.Equal("Wireless Mux 00012345", lines[0]);
                    Assert.Equal("0 0 1 3 10 179 5 0 0 0 0 0 0 0 0 0 ", lines[1]);
                    Assert.Equal("0 2 255 255 255 255 255 255 255 255 255 255 255 255 255 255 ", lines[3]);
                    string print = File.ReadAllText(libSelrotra.StrUtils.joinPath(VersionInfo.docsPath(), "RX900UT.wdp"));
                    Assert.Contains("Wireless Mux Serial Num: 00012345", print);
                    Assert.Contains("5      40   01ABCDEF", print);
                    Assert.Contains("Backup Completed", Rig.Log());

                    Rig.Click(f, "btnBackupPrint");
                    Rig.WaitFor(() => File.Exists("opened.log") && File.ReadAllText("opened.log").EndsWith("\n"), 10);
                    Assert.Contains("Notepad.exe: " + VersionInfo.docsPath().Replace('\\', '/') + "/RX900UT.wdp", File.ReadAllText("opened.log"));
                }
            });
        }

        [Fact]
        public void PauseHoldsTheBackupAndStopRemovesThePartialFile() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = Search();
                    Rig.Get<ListView>(f, "lsvBackup2").Items[0].Checked = true;
                    ProgressBar bar = Rig.Get<ProgressBar>(f, "pgbBackup");
                    int paused = -1, held = -2;
                    string message = null;
                    Rig.Later(500, () => Rig.Click(f, "btnBackupStop2"));
                    Rig.Later(900, () => paused = bar.Value);
                    Rig.Later(1300, () => {
                        held = bar.Value;
                        message = Rig.Get<Label>(f, "lblBackupMessage2").Text;
                        Rig.Click(f, "btnBackupStop2");
                    });
                    Rig.Later(1800, () => {
                        Rig.Answer("Yes");
                        Rig.Click(f, "btnBackupCancel2");
                    });
                    Rig.Click(f, "btnBackup2");

                    Assert.Equal(paused, held);
                    Assert.StartsWith("Backup Paused by user.", message);
                    Assert.InRange(bar.Value, paused + 1, 299);
                    Assert.Equal("Backup Aborted.", Rig.Get<Label>(f, "lblBackupMessage2").Text);
                    Assert.Empty(Files("*.DORLERA"));
                    Assert.Contains("!!!Backup Aborted by User!!!", Rig.Log());
                }
            });
        }

        [Fact]
        public void ClosingDuringABackupAsksFirst() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = Search();
                    Rig.Get<ListView>(f, "lsvBackup2").Items[0].Checked = true;
                    Rig.Later(500, () => {
                        Rig.Answer("No");
                        f.Close();
                    });
                    Rig.Click(f, "btnBackup2");

                    Assert.Equal(new[] { "You are currently backing up a device.\nIf you cancel now, your system will not be backed up.\nDo you wish to cancel the backup and exit?" }, Rig.Messages);
                    Assert.True(f.Visible);
                    Assert.Equal("Backup Complete.", Rig.Get<Label>(f, "lblBackupMessage2").Text);
                }
            });
        }
    }
}
