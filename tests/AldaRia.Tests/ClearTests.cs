using System.IO;
using System.Windows.Forms;
using Xunit;

namespace AldaRia.Tests {
    public class ClearTests {
        /// <summary>Searches, chooses mux 5, goes on without a backup and searches its devices.</summary>
        static frmMain ToDevices() {
            Rig.Settings();
            frmMain f = Rig.Start();
            Rig.Click(f, "mnuRemove");
            Rig.Get<ListView>(f, "lsvClearMuxes").Items[0].Checked = true;
            Rig.Click(f, "btnClearNext1");
            Rig.Answer("Yes");
            Rig.Click(f, "btnBackupNext1");
            Rig.Click(f, "btnClearSearch2");
            return f;
        }

        static string[] Devices(frmMain f) {
            return BackupTests.Rows(Rig.Get<ListView>(f, "lsvTransmitters"));
        }

        static Form ClearTransmitter(frmMain f, string id, params string[] answers) {
            Rig.Click(f, "btnClearTransmitter1");
            Form dlg = Rig.OpenForm(typeof(frmClearTrans));
            Rig.Get<TextBox>(dlg, "txtTransID").Text = id;
            Rig.Answer(answers);
            Rig.Click(dlg, "btnClear");
            return dlg;
        }

        [Fact]
        public void ClearChannelsClearsEverySelectedChannelAfterAsking() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = ToDevices();
                    Assert.Equal(new[] { "5 1 030AB305", "5 2 03123456", "5 40 01ABCDEF" }, Devices(f));
                    Rig.Call(Rig.Get<ListView>(f, "lsvTransmitters"), "OnColumnClick", new ColumnClickEventArgs(2));
                    Assert.Equal(new[] { "5 40 01ABCDEF", "5 1 030AB305", "5 2 03123456" }, Devices(f));

                    Rig.Click(f, "btnClearNext2");
                    Assert.Equal(3, Rig.Get<ListView>(f, "lsvTransmitters").CheckedItems.Count);
                    Rig.Answer("Yes");
                    Rig.Click(f, "btnClearChannel1");
                    Assert.StartsWith("This will clear all selected channels from your mux.", Rig.Messages[1]);
                    Assert.Empty(Devices(f));
                    Assert.Contains("Channel Cleared: 00012345 40 01ABCDEF", Rig.Log());
                    Assert.Contains("Channel Cleared: 00012345 2 03123456", Rig.Log());

                    Rig.Click(f, "btnClearSearch2");
                    Assert.Empty(Devices(f));
                }
            });
        }

        [Fact]
        public void ClearChannelsGivesUpOnASilentMuxAndAfterAPortErrorAndThenClearsAgain() {
            Rig.Run(() => {
                Rig.Stand bus = Rig.Bus();
                frmMain f = ToDevices();
                Rig.Click(f, "btnClearNext2");
                // Without a retry limit the clear would still be running; the user would stop it.
                bool rescued = false, looked = false;
                Rig.Later(3000, () => {
                    looked = true;
                    rescued = Rig.Get<bool>(f, "m_bInProgress");
                    if (rescued)
                        Rig.Click(f, "btnClearChannel1");
                });
                bus.Signal("STOP");
                Rig.Answer("Yes");
                Rig.Click(f, "btnClearChannel1");
                Assert.False(rescued);
                Assert.Contains("Comm Error during Clear Channel", Rig.Log());
                Assert.Contains("Error Clearing Channel: 5 1 030AB305", Rig.Log());
                Assert.Equal(3, Rig.Get<ListView>(f, "lsvTransmitters").CheckedItems.Count);

                // The cable is pulled: the port check fails, and the page stays usable.
                bus.Dispose();
                Rig.Answer("Yes", "OK", "OK");
                Rig.Click(f, "btnClearChannel1");
                Assert.Contains("The selected comm port is in use, or is not a valid comm port.  Please select another comm port.", Rig.Messages);
                Assert.False(Rig.Get<bool>(f, "m_bInProgress"));
                Assert.True(Rig.Get<Button>(f, "btnClearNext2").Enabled);

                // Plugged in again, the same selection is cleared, though the failed check left the stop flag set.
                using (Rig.Bus()) {
                    Rig.Answer("Yes");
                    Rig.Click(f, "btnClearChannel1");
                    Assert.Empty(Devices(f));
                    Assert.Contains("Channel Cleared: 00012345 40 01ABCDEF", Rig.Log());
                }
                Rig.WaitFor(() => looked);
            });
        }

        [Fact]
        public void ClearTransmitterClearsTheIdTypedInTheDialog() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = ToDevices();
                    Form dlg = ClearTransmitter(f, "01abcdef", "Yes");
                    Assert.Equal("Transmitter 01abcdef was cleared.", Rig.Get<Label>(dlg, "lblMessage").Text);
                    Assert.Equal(new[] { "5 1 030AB305", "5 2 03123456" }, Devices(f));
                    Assert.Contains("Successful Clear Transmitter - 01abcdef", Rig.Log());
                    Assert.False(f.Enabled);
                    dlg.Close();
                    Assert.True(f.Enabled);

                    Rig.Click(f, "btnClearSearch2");
                    Assert.Equal(new[] { "5 1 030AB305", "5 2 03123456" }, Devices(f));
                }
            });
        }

        [Fact]
        public void ClearTransmitterRefusesAShortIdAndReportsADeclineAndAPortError() {
            Rig.Run(() => {
                Rig.Stand bus = Rig.Bus();
                frmMain f;
                try {
                    f = ToDevices();
                    Form dlg = ClearTransmitter(f, "030AB3", "OK");
                    Assert.Equal("Please enter the 8-character Transmitter ID as it is shown in the list.", Rig.Messages[1]);
                    Assert.Equal("", Rig.Get<Label>(dlg, "lblMessage").Text);

                    Rig.Get<TextBox>(dlg, "txtTransID").Text = "030AB305";
                    Rig.Answer("No");
                    Rig.Click(dlg, "btnClear");
                    Assert.Equal("Transmitter 030AB305 was not cleared.", Rig.Get<Label>(dlg, "lblMessage").Text);
                    dlg.Close();
                } finally {
                    bus.Dispose();
                }
                File.Delete("COM1");
                // Reading the closed port afterwards is reported too.
                Form again = ClearTransmitter(f, "030AB305", "Yes", "OK", "OK");
                Assert.Contains("The selected comm port is in use, or is not a valid comm port.  Please select another comm port.", Rig.Messages);
                Assert.Equal("Communications Port error.", Rig.Get<Label>(again, "lblMessage").Text);
                Assert.Equal(3, Devices(f).Length);
            });
        }
    }
}
