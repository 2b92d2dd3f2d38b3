using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AldaRia.Tests {
    public class MainWindowTests {
        [Fact]
        public void FirstStartShowsSetupStoresDefaultsAndLogsThePortChosen() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    frmMain f = Rig.Start();
                    Assert.Equal(new[] { "&File", "&Setup", "&Actions", "&Help" }, f.Menu.MenuItems.Cast<MenuItem>().Where(m => m.Visible).Select(m => m.Text));
                    Form setup = Rig.OpenForm(typeof(frmSetup));
                    Assert.NotNull(setup);
                    Assert.False(f.Enabled);
                    Assert.Equal("False", WinReg.GetValue("Application", "FirstRun"));
                    Assert.Equal("9600", WinReg.GetValue("Comm", "Baud"));
                    Assert.Equal("50", WinReg.GetValue("Comm", "WaitTime"));

                    Rig.Click(setup, "btnOK");
                    Assert.True(f.Enabled);
                    Assert.True(Rig.Get<MenuItem>(f, "menuCom1").Checked);
                    Assert.Equal("1", WinReg.GetValue("Comm", "Port"));
                    Assert.Contains("Changed to Comm Port 1", Rig.Log());

                    Rig.Get<NumericUpDown>(f, "nudAddress").Value = 5;
                    Rig.Click(f, "btnChkConn");
                    Assert.Equal("Device responded - good connection", Rig.Get<ListView>(f, "lsvDiagnostics").Items[0].SubItems[1].Text);
                }
            });
        }

        [Fact]
        public void SetupRefusesAPortThatCannotBeOpened() {
            Rig.Run(() => {
                frmMain f = Rig.Start();
                Form setup = Rig.OpenForm(typeof(frmSetup));
                Rig.Get<ComboBox>(setup, "cmbPort").SelectedIndex = 3;
                Rig.Answer("OK");
                Rig.Click(setup, "btnOK");
                Assert.Contains("COM4 is in use, or is not a valid comm port.  Please select another comm port.", Rig.Messages);
                Assert.True(setup.Visible);
                Assert.False(f.Enabled);
                Assert.Equal("1", WinReg.GetValue("Comm", "Port"));
            });
        }

        [Fact]
        public void FirstStartMigratesTheOldConfigIni() {
            string ini = libSelrotra.StrUtils.joinPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"\Sample Vendor\RX900\config.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini.Replace('\\', '/')));
            File.WriteAllText(ini, "[Comm]\nBaud=4800\n[Application]\nFirstRun=False\n");
            try {
                Rig.Run(() => {
                    frmMain f = Rig.Start();
                    Assert.Null(Rig.OpenForm(typeof(frmSetup)));
                    Assert.True(f.Enabled);
                    Assert.Equal("4800", WinReg.GetValue("Comm", "Baud"));
                    Assert.Equal("None", WinReg.GetValue("Comm", "Parity"));
                });
            } finally {
                File.Delete(ini);
            }
        }

        [Fact]
        public void ComPortsEnablesThePresentPortsAndStoresTheOneChosen() {
            Rig.Run(() => {
                Rig.Settings();
                frmMain f = Rig.Start();
                Assert.True(Rig.Get<MenuItem>(f, "menuCom1").Enabled);
                Assert.False(Rig.Get<MenuItem>(f, "menuCom3").Enabled);
                Assert.True(Rig.Get<MenuItem>(f, "menuCom1").Checked);

                Rig.Click(f, "menuCom3");
                Assert.True(Rig.Get<MenuItem>(f, "menuCom3").Checked);
                Assert.False(Rig.Get<MenuItem>(f, "menuCom1").Checked);
                Assert.Equal("3", WinReg.GetValue("Comm", "Port"));
                Assert.Contains("Changed to Comm Port 3", Rig.Log());
            });
        }

        [Fact]
        public void ComSettingsShowsStoresAndIsUsedAtTheNextPortOpen() {
            Rig.Run(() => {
                using (Rig.Bus()) {
                    Rig.Settings();
                    frmMain f = Rig.Start();
                    Rig.Click(f, "menuComSettings");
                    Form dlg = Rig.OpenForm(typeof(frmCommSettings));
                    Assert.False(f.Enabled);
                    Assert.Equal("9600", Rig.Get<TextBox>(dlg, "txtBaud").Text);
                    Assert.Equal("None", Rig.Get<ComboBox>(dlg, "cmbParity").Text);

                    Rig.Get<TextBox>(dlg, "txtWaitTime").Text = "35";
                    Rig.Get<ComboBox>(dlg, "cmbParity").Text = "Even";
                    Rig.Click(dlg, "btnOK");
                    Assert.True(f.Enabled);
                    Assert.Equal("35", WinReg.GetValue("Comm", "WaitTime"));
                    Assert.Equal("Even", WinReg.GetValue("Comm", "Parity"));

                    Assert.Equal(0, Rig.Call(f, "CheckCommPort"));
                    Assert.Equal(35, Rig.Get<int>(f, "m_iWaitTime"));
                    Assert.Equal("9600,E,8,2", Rig.Get<ComPort>(f, "axMSComm1").Settings);
                }
            });
        }

        [Fact]
        public void ComSettingsRefusesAnEmptyField() {
            Rig.Run(() => {
                Rig.Settings();
                frmMain f = Rig.Start();
                Rig.Click(f, "menuComSettings");
                Form dlg = Rig.OpenForm(typeof(frmCommSettings));
                Rig.Get<TextBox>(dlg, "txtDataBits").Text = " ";
                Rig.Answer("OK");
                Rig.Click(dlg, "btnOK");
                Assert.Equal(new[] { "Please enter a value for DataBits." }, Rig.Messages);
                Assert.True(dlg.Visible);
                Assert.Equal("8", WinReg.GetValue("Comm", "DataBits"));
            });
        }

        [Fact]
        public void AboutAndSupportShowTheProgramAndTheMaker() {
            Rig.Run(() => {
                Rig.Settings();
                frmMain f = Rig.Start();
                Rig.Click(f, "mnuAbout");
                Form about = Rig.OpenForm(typeof(frmAbout));
                Assert.False(f.Enabled);
                Assert.Contains("Version 2.0.5", Rig.Get<Label>(about, "lblAbout").Text);
                Assert.NotNull(Rig.Get<PictureBox>(about, "picLogo").Image);
                Rig.Click(about, "btnOK");
                Assert.True(f.Enabled);

                Rig.Click(f, "mnuSupportContactInfo");
                Form support = Rig.OpenForm(typeof(frmTechnicalSupport));
                Assert.Contains("(555) 010-0100", Rig.Get<Label>(support, "lblSupport").Text);
                Assert.Contains("http://support.northwind.example", Rig.Get<Label>(support, "lblSupport").Text);
                support.Close();
                Assert.True(f.Enabled);
            });
        }

        [Fact]
        public void ExitClosesTheWindow() {
            Rig.Run(() => {
                Rig.Settings();
                frmMain f = Rig.Start();
                Rig.Click(f, "mnuExit");
                Assert.True(f.IsDisposed || !f.Visible);
            });
        }
    }
}
