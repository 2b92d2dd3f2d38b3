using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using libSelrotra;
using libUtils;
using Xunit;

namespace AldaRia.Tests {
    public class LibraryTests {
        [Fact]
        public void ListViewColumnSorterSortsAColumnUpOrDownAsTextOrAsWholeNumbers() {
            ArrayList items = new ArrayList();
            foreach (string[] row in new[] { new[] { "b", "10" }, new[] { "C", "9" }, new[] { "a", "100" } })
                items.Add(new ListViewItem(row));
            ListViewColumnSorter sorter = new ListViewColumnSorter();

            sorter.Order = SortOrder.Ascending;
            items.Sort(sorter);
            Assert.Equal(new[] { "a", "b", "C" }, items.Cast<ListViewItem>().Select(i => i.Text));

            sorter.SortColumn = 1;
            sorter.Order = SortOrder.Descending;
            items.Sort(sorter);
            Assert.Equal(new[] { "9", "100", "10" }, items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));

            sorter.EnableIntegerSorting();
            items.Sort(sorter);
            Assert.Equal(new[] { "100", "10", "9" }, items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
        }

        [Fact]
        public void APacketKeepsItsLastByteAndAnIniFileIsReadAgainAfterClear() {
            Assert.Equal(new byte[] { 0xF0, 8, 1 }, new PacketBuffer(new byte[] { 0xF0, 8, 1 }).dupBytes());

            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(path, new[] { "[Comm]", "Port=3" });
            IniFile ini = new IniFile();
            ini.LoadIniFile(path);
            ini.Clear();
            ini.LoadIniFile(path);
            Assert.Equal("3", ini.GetValue("Comm", "Port"));
        }

        [Fact]
        public void TheBoardStillAnswersAfterTheLineWasQuietForSeconds() {
            using (Rig.Board("/dev/ttyUSB6")) {
                SelrotraIO io = new SelrotraIO("/dev/ttyUSB6");
                Assert.True(io.connect());
                System.Threading.Thread.Sleep(3500);
                Assert.True(io.pingTRL8080());
                io.disconnect();
            }
        }

        [Fact]
        public void ProgressBarWithTextPaintsTheTrackWithItsTextInTheMiddle() {
            Rig.Run(() => {
                Application.EnableVisualStyles();
                Form form = new Form();
                ProgressBarWithText bar = new ProgressBarWithText();
                bar.Size = new Size(200, 30);
                form.Controls.Add(bar);
                form.Show();
                Bitmap empty = Paint(bar, "");
                Bitmap text = Paint(bar, "50%");
                Assert.NotEqual(empty.GetPixel(100, 15), empty.GetPixel(0, 0));
                Assert.True(Enumerable.Range(85, 30).Any(x => text.GetPixel(x, 15) != empty.GetPixel(x, 15)));
                Assert.True(Enumerable.Range(0, 60).All(x => text.GetPixel(x, 15) == empty.GetPixel(x, 15)));
            });
        }

        static Bitmap Paint(ProgressBarWithText bar, string text) {
            bar.Text = text;
            Bitmap bmp = new Bitmap(bar.Width, bar.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                Rig.Call(bar, "OnPaint", new PaintEventArgs(g, bar.ClientRectangle));
            return bmp;
        }
    }
}
