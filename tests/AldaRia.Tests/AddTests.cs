using System.Windows.Forms;
using Xunit;

namespace AldaRia.Tests {
    public class AddTests {
        /// <summary>Searches, chooses mux 5, goes on without a backup and reads its channels.</summary>
        static frmMain ToAddStep() {
            Rig.Settings();
            frmMain f = Rig.Start();
            Rig.Click(f, "mnuAdd");
            Rig.Get<ListView>(f, "lsvAddTransmitter").Items[0].Checked = true;
            Rig.Click(f, "btnAddNext1");
            Rig.Answer("Yes");
            Rig.Click(f, "btnBackupNext1");
            return f;
        }

        static void Add(frmMain f, string channel, string id) {
            Rig.Get<TextBox>(f, "txtAddTransChan").Text = channel;
            Rig.Get<TextBox>(f, "txtAddTransID").Text = id;
            Rig.Click(f, "btnAddTransmitterNow");
        }

        /// <summary>The mux's channels as the wizard reads them from the device.</summary>
        static string[] Channels(frmMain f) {
            Assert.Equal(true, Rig.Call(f, "memGetAllChannels", (byte)5));
            return Rig.Get<string[]>(f, "m_astrChannelIDs");
        }

        [Fact]
        public void AddWritesTheRegistrationToTheChannelTypedAndLogsIt() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = ToAddStep();
                    Assert.Same(Rig.Get<TabPage>(f, "tabAddTrans3"), Rig.Get<TabControl>(f, "tbcAddWizard").SelectedTab);
                    Add(f, "12-", "1a2b3c4d");
                    Assert.Empty(Rig.Messages.GetRange(1, Rig.Messages.Count - 1));
                    Assert.Equal("Channel registration successfully written: Mux # 5 Channel #12", Rig.Get<Label>(f, "lblAddMessage2").Text);
                    Assert.Contains("Channel Added: 12345  12 1a2b3c4d", Rig.Log());
                    Assert.Equal("1A2B3C4D", Channels(f)[11]);
                }
            });
        }

        [Fact]
        public void AWriteTheMuxNeverTookIsNotReportedWhenTheUserCancels() {
            Rig.Run(() => {
                using (Rig.Stand bus = Rig.Bus()) {
                    frmMain f = ToAddStep();
                    bus.Signal("STOP");
                    Rig.Later(500, () => Rig.Click(f, "btnAddCancel2"));
                    Add(f, "12", "1a2b3c4d");
                    Assert.DoesNotContain("Channel Added", Rig.Log());
                    Assert.DoesNotContain("successfully written", Rig.Get<Label>(f, "lblAddMessage2").Text);
                }
            });
        }

        [Fact]
        public void AnOccupiedChannelIsOverwrittenOnlyWhenConfirmedAndARegisteredIdIsRefused() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = ToAddStep();
                    Rig.Answer("No");
                    Add(f, "1", "55667788");
                    Assert.Equal("A transmitter already exists for this channel.  Do you wish to overwrite the information?", Rig.Messages[1]);
                    Assert.DoesNotContain("Channel Added", Rig.Log());

                    Rig.Answer("Yes");
                    Add(f, "1", "55667788");
                    Assert.Contains("Channel Added: 12345  1 55667788", Rig.Log());

                    Rig.Answer("OK");
                    Add(f, "5", "03123456");
                    Assert.Equal("This transmitter is already registered on channel 2.", Rig.Messages[3]);
                    Rig.Answer("OK");
                    Add(f, "6", "55667788");
                    Assert.Equal("This transmitter is already registered on channel 1.", Rig.Messages[4]);

                    string[] channels = Channels(f);
                    Assert.Equal("55667788", channels[0]);
                    Assert.Null(channels[4]);
                    Assert.Null(channels[5]);
                }
            });
        }

        [Fact]
        public void MissingOrOutOfRangeChannelsAndMalformedIdsAreRefused() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = ToAddStep();
                    string channelRange = "The channel number is invalid.  Please enter a channel number between 1 and 300.";
                    string badId = "An invalid Transmitter ID was entered.  Please check the ID you have entered.";
                    string spaces = "An invalid Transmitter ID was entered.  The transmitter ID must be 8 characters long, and must not contain any spaces.";
                    Rig.Answer("OK", "OK", "OK", "OK", "OK", "OK");
                    Add(f, "", "1A2B3C4D");
                    Add(f, "0", "1A2B3C4D");
                    Add(f, "301", "1A2B3C4D");
                    Add(f, "20", "1A2G3C4D");
                    Add(f, "20", "1A2B 3C4");
                    Add(f, "20", "1A2B3C4-");
                    Assert.Equal(new[] { "Please enter a Channel Number.", channelRange, channelRange, badId, spaces, badId }, Rig.Messages.GetRange(1, 6));
                    Assert.DoesNotContain("Channel Added", Rig.Log());
                    Assert.Null(Channels(f)[19]);
                }
            });
        }
    }
}
