using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AldaRia.Tests {
    public class DiagnosticsTests {
        static string[] Rows(frmMain f) {
            return Rig.Get<ListView>(f, "lsvDiagnostics").Items.Cast<ListViewItem>()
                .Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        [Fact]
        public void SearchListsTheMuxesButNotAddress22() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    Rig.Settings();
                    frmMain f = Rig.Start();
                    Rig.Click(f, "mnuDiagnostices");
                    Rig.Click(f, "btnDiagSearch");
                    Assert.Equal(new[] { "9 | Wireless Mux 67890  V1.20 ", "5 | Wireless Mux 12345  V1.40 " }, Rows(f));
                    Assert.Equal("Search Complete", Rig.Get<Label>(f, "lblDiagnosticsMessage").Text);
                }
            });
        }

        [Fact]
        public void SearchWithNoMuxSaysSo() {
            Rig.Run(() => {
                using (Rig.Bus("--mux", "22,1.40,00022222")) {
                    Rig.Settings();
                    frmMain f = Rig.Start();
                    Rig.Click(f, "btnDiagSearch");
                    Assert.Equal(new[] { "0 | No Devices Found" }, Rows(f));
                }
            });
        }

        [Fact]
        public void CheckConnectionAnswersForAPresentAndAnAbsentAddressAndClearWindowEmptiesTheList() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    Rig.Settings();
                    frmMain f = Rig.Start();
                    NumericUpDown address = Rig.Get<NumericUpDown>(f, "nudAddress");
                    address.Value = 5;
                    Rig.Click(f, "btnChkConn");
                    address.Value = 6;
                    Rig.Click(f, "btnChkConn");
                    Assert.Equal(new[] { "6 | Device did not respond.", "5 | Device responded - good connection" }, Rows(f));

                    Rig.Click(f, "btnClearWindow");
                    Assert.Empty(Rows(f));
                }
            });
        }
    }
}
