/*
 * Holds the main form's handlers for the backup, restore, clear and add-transmitter wizards, plus
 * the diagnostics scan, the closing prompt, settings storage and serial port setup. The ItemCheck
 * handlers turn the user's check changes into button states, messages and wizard state numbers,
 * and they can veto a check. The scans poll device addresses one by one through IsWirelessDevice
 * and show each result as a list row. The handlers share the m_bStop, m_bPause, m_bInProgress and
 * m_iFunction flags. Every settings read or write goes through _loadSetting or _saveSetting, which
 * run the one-time INI-to-registry migration first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using libSelrotra;
using Microsoft.Win32;

namespace AldaRia
{
    public partial class frmMain : Form
	{

		/// <summary>
		/// Acts only while m_iFunction is 1; in any other function the check change goes through
		/// untouched. ItemCheck fires before the item changes, so CheckedItems.Count still holds
		/// the old count. A count of 0 with a check is the first pick, and a count of 1 with an
		/// uncheck removes the last pick.
		/// </summary>
		private void lsvBackup2_ItemCheck(System.Object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			try {
				if (m_iFunction == 1) {
					// Rows drawn in red mark old firmware, as the search methods below colour
					// them. Forcing NewValue to Unchecked vetoes the change whichever way the user
					// clicked, and the return skips the count tests.
					if (lsvBackup2.Items[e.Index].ForeColor.Name == "Red") {
						lblBackupMessage2.Text = "This Wireless Mux does not have the correct firmware version.  It must have version 1.35 or later.";
						e.NewValue = CheckState.Unchecked;
						return;
					} else if ((lsvBackup2.CheckedItems.Count == 0) && (e.NewValue == CheckState.Checked)) {
						lblBackupMessage2.Text = "Select Wireless Muxes to backup, then click on the Backup button.";
						btnBackup2.Visible = true;
						btnBackup2.Enabled = true;
					} else if ((lsvBackup2.CheckedItems.Count > 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
						lblBackupMessage2.Text = "Select Wireless Muxes to backup, then click on the Backup button.";
						btnBackup2.Visible = true;
						btnBackup2.Enabled = true;
					} else if ((lsvBackup2.CheckedItems.Count == 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
						lblBackupMessage2.Text = "Select Wireless Muxes to backup, then click on the Backup button.";
						// Only Enabled is cleared; the button stays visible.
						btnBackup2.Enabled = false;
					}
				}
			
			}catch(System.Exception excep) {
				// Each handler in this file uses its own hex code in the message, so a reported
				// error identifies the handler.
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x17: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
			}
		}
		/// <summary>
		/// Uses the same old-count logic as the backup list, but it always applies, and it also
		/// drives m_iWriteWizardState: 2 while at least one mux stays checked, 1 when the last one
		/// is unchecked. Every change that leaves a valid selection blanks the chosen file label
		/// and disables Next2, so a file must be picked again for the new selection.
		/// </summary>
		private void lsvRestoreMuxes_ItemCheck(System.Object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			try {
				if (lsvRestoreMuxes.Items[e.Index].ForeColor.Name == "Red") {
					lblRestoreMessage1.Text = "This Wireless Mux does not have the correct firmware version.  It must have version 1.35 or later.";
					e.NewValue = CheckState.Unchecked;
					return;
				} else if ((lsvRestoreMuxes.CheckedItems.Count == 0) && (e.NewValue == CheckState.Checked)) {
					//Allow selection
					btnNext.Enabled = true;
					btnSelectFile.Enabled = true;
					btnNext2.Enabled = false;
					lblRestoreFile1.Text = "";
					lblRestoreMessage1.Text = "Click on the Next button to continue.";
					lblRestoreMessage2.Text = "Click on the Select File button to select a file.";
					m_iWriteWizardState = 2;
				} else if ((lsvRestoreMuxes.CheckedItems.Count > 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
					//Removing a selection, but more than one still exist
					btnNext.Enabled = true;
					btnSelectFile.Enabled = true;
					btnNext2.Enabled = false;
					lblRestoreFile1.Text = "";
					lblRestoreMessage1.Text = "Click on the Next button to continue.";
					lblRestoreMessage2.Text = "Click on the Select File button to select a file.";
					m_iWriteWizardState = 2;
				} else if ((lsvRestoreMuxes.CheckedItems.Count == 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
					//Remove last selection
					btnNext.Enabled = false;
					// With no mux checked, the wizard can neither advance nor pick a file.
					// lblRestoreFile1 is left as it is in this branch.
					btnSelectFile.Enabled = false;
					btnNext2.Enabled = false;
					lblRestoreMessage1.Text = "Please Select a Wireless Mux.";
					lblRestoreMessage2.Text = "Click on the Select File button to select a file.";
					m_iWriteWizardState = 1;
				}
			

			}catch(System.Exception excep) {
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x18: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
			}
		}

		/// <summary>
		/// Moves the clear wizard to its backup step for the checked mux. This needs a checked
		/// item, because CheckedItems[0] is read with no try/catch. Its address text, for example
		/// "12", goes through Double.Parse and a cast to give m_iAddress 12. The mux's first four
		/// columns become the only row of lsvBackup2, and the shared panel pnlBackup1 is moved onto
		/// the clear backup tab by changing its Parent.
		/// </summary>
		private void btnClearNext1_Click(System.Object sender, System.EventArgs e)
		{

			// Moves only from state 1 to 2; a higher state is kept.
			if (m_iClearWizardState == 1) {
				m_iClearWizardState = 2;
			}

			m_iAddress = (int)Double.Parse(lsvClearMuxes.CheckedItems[0].SubItems[0].Text);

			lsvBackup2.Items.Clear();
			lsvBackup2.Items.Add(lsvClearMuxes.CheckedItems[0].SubItems[0].Text);
			lsvBackup2.Items[0].SubItems.Add(lsvClearMuxes.CheckedItems[0].SubItems[1].Text);
			lsvBackup2.Items[0].SubItems.Add(lsvClearMuxes.CheckedItems[0].SubItems[2].Text);
			lsvBackup2.Items[0].SubItems.Add(lsvClearMuxes.CheckedItems[0].SubItems[3].Text);

			lblBackupPanelStep1.Text = "Clear Wireless Mux - Step 2 of 3";
			pnlBackup1.Top = 0;
			pnlBackup1.Left = 0;
			pnlBackup1.Parent = tabClearBackup;
			pnlBackup1.Visible = true;
			pnlBackup2.Visible = false;
			// The backup step shows its stop button in the Pause state.
			btnBackupStop2.Text = "Pause";

			tbcClearWizard.SelectedTab = tabClearBackup;

		}

		/// <summary>
		/// Allows at most one checked mux. m_iClearWizardState follows the selection: 2 with a mux
		/// checked, 1 with none.
		/// </summary>
		private void lsvClearMuxes_ItemCheck(System.Object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			try {

				if (lsvClearMuxes.Items[e.Index].ForeColor.Name == "Red") {
					lblClearMessage1.Text = "This Wireless Mux does not have the correct firmware version.  It must have version 1.35 or later.";
					e.NewValue = CheckState.Unchecked;
					return;
				} else if ((lsvClearMuxes.CheckedItems.Count == 0) && (e.NewValue == CheckState.Checked)) {
					//Allow selection
					btnClearNext1.Enabled = true;
					lblClearMessage1.Text = "Click on the Next button to continue.";
					m_iClearWizardState = 2;
				} else if ((lsvClearMuxes.CheckedItems.Count > 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
					//Removing a selection, but more than one still exist
					btnClearNext1.Enabled = true;
					lblClearMessage1.Text = "Click on the Next button to continue.";
					m_iClearWizardState = 2;
				} else if ((lsvClearMuxes.CheckedItems.Count == 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
					//Remove last selection
					btnClearNext1.Enabled = false;
					lblClearMessage1.Text = "Please Select a Wireless Mux.";
					m_iClearWizardState = 1;
				} else if ((lsvClearMuxes.CheckedItems.Count == 1) && (e.NewValue == CheckState.Checked)) {
					// With one mux already checked, a second check is vetoed, so CheckedItems[0]
					// in btnClearNext1_Click is always the single choice.
					lblClearMessage1.Text = "You have already selected a mux to clear.  Click on the Next button to continue.";
					e.NewValue = CheckState.Unchecked;
				}
			

			}catch(System.Exception excep) {
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x19: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
			}
		}

		private void btnClearBack2_Click(System.Object sender, System.EventArgs e)
		{
			// Raises the stop flag and drops the pause flag, then hides the clear progress panel
			// and returns to the backup tab.
			m_bStop = true;
			m_bPause = false;
			pnlClearProgress2.Visible = false;
			tbcClearWizard.SelectedTab = tabClearBackup;
		}

		private void btnClearStop2_Click(System.Object sender, System.EventArgs e)
		{
			// The button caption is the pause state: the caption "Pause" means the clear is
			// running. While paused, the transmitter list and the Next, Back and Clear Transmitter
			// buttons are usable. Continue locks them again and also disables Clear Channel, which
			// the pause branch does not re-enable.
			if (btnClearStop2.Text == "Pause") {
				m_bPause = true;
				lsvTransmitters.Enabled = true;
				btnClearStop2.Text = "Continue";
				btnClearNext2.Enabled = true;
				btnClearBack2.Enabled = true;
				btnClearTransmitter1.Enabled = true;
			} else {
				m_bPause = false;
				lsvTransmitters.Enabled = false;
				btnClearStop2.Text = "Pause";
				btnClearChannel1.Enabled = false;
				btnClearNext2.Enabled = false;
				btnClearBack2.Enabled = false;
				btnClearTransmitter1.Enabled = false;
			}
		}

		private void btnCancelClear2_Click(System.Object sender, System.EventArgs e)
		{
			// Asks for confirmation only while a clear is running and not yet complete, and
			// Button2 makes No the default. Only the Yes path resets the progress bar and labels.
			// The other path stops and returns to the main menu without touching them.
			if (m_bInProgress && !m_bClearComplete) {
				if (MessageBox.Show(this, "You are currently clearing a device.  Canceling now could cause your wireless devices to stop working.  Do you wish to cancel the clear and exit?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
					m_bStop = true;
					pgbClear2.Value = 0;
					lblClearProgressComplete2.Text = "% Complete";
					lblSelectedMux2.Text = "";
					pnlMainMenu.Visible = true;
					tbcClearWizard.Hide();
				}
			} else {
				m_bStop = true;
				pnlMainMenu.Visible = true;
				tbcClearWizard.Hide();
			}
		}

		private void lsvTransmitters_ItemCheck(System.Object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			try {
				// While m_bSelectAll is set, btnClearNext2_Click can check every row without this
				// handler rewriting the buttons and message for each row.
				if (m_bSelectAll == true) {
					return;
				}

				if ((lsvTransmitters.CheckedItems.Count == 0) && (e.NewValue == CheckState.Checked)) {
					//Allow selection
					btnClearChannel1.Enabled = true;
					btnClearTransmitter1.Enabled = true;
					lblClearMessage2.Text = "Click on the Clear Channel, or the Clear Transmitter buttons to clear the selected devices.";
				} else if ((lsvTransmitters.CheckedItems.Count > 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
					//Removing a selection, but more than one still exist
					btnClearChannel1.Enabled = true;
					btnClearTransmitter1.Enabled = true;
					lblClearMessage2.Text = "Click on the Clear Channel, or the Clear Transmitter buttons to clear the selected devices.";
				} else if ((lsvTransmitters.CheckedItems.Count == 1) && ((int)e.NewValue == (int)CheckState.Unchecked)) {
					//Remove last selection
					btnClearChannel1.Enabled = false;
					// Removing the last selection disables only Clear Channel. Clear Transmitter
					// keeps its state.
					lblClearMessage2.Text = "Please Select a Wireless Device.";
				}
			

			}catch(System.Exception excep) {
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x1B: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
			}
		}

		private void frmMain_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The first matching case picks the warning. A visible backup progress panel wins over
			// the function number, then comes function 2 with the restore wording, then function 3
			// while the clear is unfinished. With no match the form closes without asking.
			string strMessage = "";

			if ((m_bInProgress && pnlBackup2.Visible)) {
				strMessage = "You are currently backing up a device.\nIf you cancel now, your system will not be backed up.\nDo you wish to cancel the backup and exit?";
			} else if (m_bInProgress && m_iFunction == 2) {
				strMessage = "You are currently restoring a device.\nCanceling now could have unpredictable effects on your system.\nDo you wish to cancel the restore and exit?";
			} else if ((m_bInProgress && m_iFunction == 3 && !m_bClearComplete)) {
				strMessage = "You are currently clearing a device.\nCanceling now could have unpredictable effects on you system.\nDo you wish to cancel the clear device and exit?";
			}


			if ((strMessage != "")) {
				if (MessageBox.Show(this, strMessage, VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No) {
					e.Cancel = true;
				}
			}

			// m_bStop is raised only when the close goes ahead, so loops that poll it, such as the
			// search loops here, can end.
			if (!e.Cancel) {
				m_bStop = true;
			}
		}

		private void btnClearNext2_Click(System.Object sender, System.EventArgs e)
		{
			if (lsvTransmitters.Items.Count > 0) {
				// Rows are checked with m_bSelectAll raised so that the ItemCheck handler ignores
				// them. The flag is lowered after the if, so it is false even when the list is
				// empty.
				m_bSelectAll = true;
				for (int cnt = 0; cnt < lsvTransmitters.Items.Count; cnt++) {
					lsvTransmitters.Items[cnt].Checked = true;
				}
				btnClearChannel1.Enabled = true;
			}
			m_bSelectAll = false;
		}

		private void btnClearBack3_Click(System.Object sender, System.EventArgs e)
		{
			tbcClearWizard.SelectedTab = tabClearDevices;
		}

		/// <summary>
		/// Polls addresses 1 to NUM_ADDRESSES in turn through IsWirelessDevice. A result of 0 adds
		/// nothing, 1 adds a black row and 2 adds a red row. Insert(0) puts each new row on top, so
		/// after a search the rows run from the highest address down. Earlier rows are not removed
		/// here, so a new search adds its rows above older results.
		/// </summary>
		private void btnDiagSearch_Click(System.Object sender, System.EventArgs e)
		{
			int cnt = 0;
            int iFoundRF = 0;
            string strComType = "";
            string strModuleID1 = "";
            string strModuleID2 = "";
            string strModuleVersion = "";

			try {

				lblDiagnosticsMessage.ForeColor = Color.Black;
				btnDiagSearch.Enabled = false;
				btnChkConn.Enabled = false;
				btnClearWindow.Enabled = false;

				this.Cursor = Cursors.AppStarting;
				// Cleared first so that a stop left over from an earlier action does not end this
				// search at once.
				m_bStop = false;

				iFoundRF = 0;
				for (cnt = 1; cnt <= NUM_ADDRESSES; cnt++) {
					if (m_bStop)
						break;
					
					lblDiagnosticsMessage.Text = "Searching for Wireless Muxes - Please Wait.  Reading Device # " + cnt;
					//skip over the address for the faulty mux
					if ((cnt != 22))
						{
							switch (IsWirelessDevice((byte)cnt, ref strComType, ref strModuleID1, ref strModuleID2, ref strModuleVersion))
							{
								case 0:
									break;
								case 1:
									//Wireless mux that is at least a version 1.35
									lsvDiagnostics.Items.Insert(0, cnt.ToString());
									// The version text is the five characters at offset 20 of
									// m_strDeviceInput, not strModuleVersion as the add search
									// uses.
									lsvDiagnostics.Items[0].SubItems.Add("Wireless Mux " + strModuleID2 + " V" + m_strDeviceInput.Substring(20, 5));
									lsvDiagnostics.Items[0].ForeColor = Color.Black;
									iFoundRF++;
									break;
								case 2:
									//Old firmware
									lsvDiagnostics.Items.Insert(0, cnt.ToString());
									lsvDiagnostics.Items[0].SubItems.Add("Wireless Mux " + strModuleID2 + " V" + m_strDeviceInput.Substring(20, 5));
									lsvDiagnostics.Items[0].ForeColor = Color.Red;
									iFoundRF++;
									break;
							}
							// if result <> 0
						}
						// If counter <> 22
					}
					// end for cnt

				if (iFoundRF == 0) {
					lsvDiagnostics.Items.Insert(0, "0");
					lsvDiagnostics.Items[0].SubItems.Add("No Devices Found");
					lblDiagnosticsMessage.ForeColor = Color.Red;
					lblDiagnosticsMessage.Text = "No Wireless Muxes were found.  Please make sure the mux is connected to the computer and is powered up.";
				} else {
					lblDiagnosticsMessage.Text = "Search Complete";
				}

				this.Cursor = Cursors.Default;

			} catch(System.Exception excep) {
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x1C: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
			}

			// These buttons are re-enabled after the try/catch, so they come back after an error
			// too.
			btnDiagSearch.Enabled = true;
			btnChkConn.Enabled = true;
			btnClearWindow.Enabled = true;

		}

		/// <summary>
		/// Centres the about form over the main form: Left = main Left + (main width − about width)
		/// / 2, so 100 + (800 − 400) / 2 = 300. The about form is shown modeless through Visible.
		/// The main form stays disabled, and this method does not re-enable it.
		/// </summary>
		private void mnuAbout_Click(System.Object sender, System.EventArgs e)
		{
			frmAbout frmAbout = new frmAbout(this);

			this.Enabled = false;
			frmAbout.StartPosition = FormStartPosition.Manual;
			frmAbout.Left = this.Left + (this.Width - frmAbout.Width) / 2;
			frmAbout.Top = this.Top + (this.Height - frmAbout.Height) / 2;
			frmAbout.Owner = this;
			frmAbout.Visible = true;
		}

		private void btnClearSearch2_Click(System.Object sender, System.EventArgs e)
		{
			// The search button is hidden and Clear Transmitter is disabled before ReadDevices
			// fills the list.
			btnClearSearch2.Visible = false;
			lsvTransmitters.Visible = true;
			btnClearTransmitter1.Enabled = false;
			ReadDevices();
		}

		/// <summary>
		/// Uses the same centring. Visible = true returns at once, so the main form is enabled
		/// again right away, and m_iClear is reset to 0.
		/// </summary>
		private void btnClearTest_Click(System.Object sender, System.EventArgs e)
		{
			frmClearTrans frmClearTrans = new frmClearTrans(this);

			this.Enabled = false;
			frmClearTrans.StartPosition = FormStartPosition.Manual;
			frmClearTrans.Left = this.Left + (this.Width - frmClearTrans.Width) / 2;
			frmClearTrans.Top = this.Top + (this.Height - frmClearTrans.Height) / 2;
			frmClearTrans.Owner = this;
			frmClearTrans.Visible = true;

			this.Enabled = true;
			m_iClear = 0;
		}


		private void lsvTransmitters_ColumnClick(System.Object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Each column click builds a new comparer for that column index and sorts again.
			lsvTransmitters.ListViewItemSorter = new ListViewItemComparer(e.Column);
			lsvTransmitters.Sort();

		}

		private void btnBackupPrint_Click(System.Object sender, System.EventArgs e)
		{
			try {

				// The print file lives in the documents folder and is opened in Notepad for the
				// user to print. Quoted so that a path containing spaces reaches Notepad as one
				// argument.
				string filePath = StrUtils.joinPath(VersionInfo.docsPath(), m_strPrintFile);
				System.Diagnostics.Process.Start("Notepad.exe", "\"" + filePath + "\"");
			
			}catch(System.Exception excep) {
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x1D: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
			}
		}

		private void btnWriteAllDevices_MouseDown(object sender, MouseEventArgs e)
		{
		}

        ///<summary>
        /// Copies the key/value pairs of one section from the old INI file
        /// into the registry.  A key that is missing in the INI file (or when
        /// there is no INI file) gets the default value that follows it.
        ///</summary>
		private void _migrateSection(IniFile f, string[] a) {

            string sect = a[0];

            // After index 0 the entries are key/default pairs, so i steps by two. For {"Comm",
            // "Port", "1"}, i = 1 reads the key "Port"; if the INI file lacks it, a[2] = "1" is
            // written. Each key is written to the registry whether it was found or not.
            for (int i=1; i < a.Length; i+= 2) {
                string hkey = a[i];
                string v = null;
                if (f != null) {
                    v = f.GetValue(sect, hkey);
                }
                if (v == null) {
                    v = a[i+1];
                }
                
                WinReg.SetValue(sect, hkey, v);
            }

        }

		///<summary>
		/// Migrate INI settings to the registry if there are no registry settings yet
		///</summary>
        private void _migrateIni() {
            string s = KEY;
            string t = "FirstRun";
			
            // The migration runs once. The FirstRun marker in section KEY is written before the
            // sections are copied, so later calls end after one registry read.
            if (WinReg.GetValue(s,t) == null) {
                WinReg.SetValue(s,t, "installed");

				IniFile f = null;
				string d = Environment.GetFolderPath(
						Environment.SpecialFolder.CommonApplicationData);
				string p = StrUtils.joinPath(d, @"\Sample Vendor\RX900\config.ini");

				if (File.Exists(p)) {
					f = new IniFile();
					f.LoadIniFile(p);
				}
				// With no INI file, f stays null and _migrateSection writes only defaults.
				if (f == null) {
					Dbg.putLine("## op=mainapp.migrate action='setting defaults' pth='{0}'", p);
				} else {
					Dbg.putLine("## op=mainapp.migrate action='migrating from old' pth='{0}'", p);
				}

				_migrateSection(f, new string[] { "Application", 
                    "FirstRun", "True",
                    "TransIDLen", "6",
                });

				_migrateSection(f, new string[] { "Comm",
                    "Port", "1",
                    "Baud", "9600",
                    "Parity", "None",
                    "DataBits", "8",
                    "StopBits", "2",
                    "WaitTime", "50",
                });
                
			}
		}

		private string _loadSetting(string section, string key) {
			// Both accessors run _migrateIni first, so on a fresh machine the defaults are in the
			// registry before the first read or write.
			_migrateIni();
			return WinReg.GetValue(section, key);
		}

		private void _saveSetting(string section, string key, string value) {
			_migrateIni();
			WinReg.SetValue(section, key, value);
		}
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// force frmMain to appear before comm checking starts -- allows the user to see the app starting
			Show();
			pingComPorts();
		}

        // called when the app is initially loaded
		private void pingComPorts()
		{
			// Loads the comm settings, opens setup on the first start, enables a COM menu item for
			// each port the system lists and ticks the saved port.
			string strFirstRun = "";
			string port = "";

			strFirstRun = _loadSetting("Application", "FirstRun");
			// This FirstRun lives in the Application section, and migration gives it the default
			// "True". Setup is shown modeless, and "False" is saved right away, not when the user
			// closes the form.
			if (strFirstRun == "True") {
				//Open the Options Window
				frmSetup frmSetup = new frmSetup(this);
				this.Enabled = false;
				frmSetup.StartPosition = FormStartPosition.Manual;
				frmSetup.Left = this.Left + (this.Width - frmSetup.Width) / 2;
				frmSetup.Top = this.Top + (this.Height - frmSetup.Height) / 2;
				frmSetup.Owner = this;
				frmSetup.Visible = true;

				_saveSetting("Application", "FirstRun", "False");
			}


			m_strPort = _loadSetting("Comm", "Port");
			m_strBaud = _loadSetting("Comm", "Baud");
			m_strParity = _loadSetting("Comm", "Parity");
			m_strDataBits = _loadSetting("Comm", "DataBits");
			m_strStopBits = _loadSetting("Comm", "StopBits");
			m_strWaitTime = _loadSetting("Comm", "WaitTime");
			// strFirstRun is reused to hold the transmitter ID length. An empty value becomes "6",
			// which parses to 6.
			strFirstRun = _loadSetting("Application", "TransIDLen");
			if (strFirstRun.Length == 0)
				strFirstRun = "6";
			m_iTransIDLen = (int)Double.Parse(strFirstRun);

			//Disable all menu items to begin with
			menuCom1.Enabled = false;
			menuCom2.Enabled = false;
			menuCom3.Enabled = false;
			menuCom4.Enabled = false;
			menuCom5.Enabled = false;
			menuCom6.Enabled = false;
			menuCom7.Enabled = false;
			menuCom8.Enabled = false;

			RegistryKey baseRegistryKey = Registry.LocalMachine;
			//Open a subKey as read-only

			Microsoft.Win32.RegistryKey sk1;
			// The value names under SERIALCOMM are ignored; each value's data is a port name such
			// as "COM3". If the key is missing, the method returns before SetCommChecked, so no
			// port is ticked.
			sk1 = baseRegistryKey.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
			//If the RegistrySubKey doesn't exist -> (null)
			if (sk1 == null) {
				return;
			}

			foreach (string sk_name in sk1.GetValueNames()) {
				port = sk1.GetValue(sk_name.ToString()).ToString();

                // Only COM1 to COM8 have menu items; names such as COM9 match no case.
                switch (port)
                {
					case "COM1":
						menuCom1.Enabled = true;
						break;
					case "COM2":
						menuCom2.Enabled = true;
						break;
					case "COM3":
						menuCom3.Enabled = true;
						break;
					case "COM4":
						menuCom4.Enabled = true;
						break;
					case "COM5":
						menuCom5.Enabled = true;
						break;
					case "COM6":
						menuCom6.Enabled = true;
						break;
					case "COM7":
						menuCom7.Enabled = true;
						break;
					case "COM8":
						menuCom8.Enabled = true;
						break;
				}
			}

			sk1.Close();
			// The saved port is a bare number such as "1", not "COM1", so SetCommChecked compares
			// digits.
			SetCommChecked(m_strPort);
		}

		/// <summary>
		/// Closes any open port, sets the new port number and tries to open it. On success the port
		/// stays open and m_iWaitTime is read from m_strWaitTime, so "50" gives 50. Any exception
		/// while opening returns false.
		/// </summary>
		public bool IsPortValid(short iPort)
		{
			bool bValid = true;

			//Check if port is already open
			if (axMSComm1.PortOpen)
				axMSComm1.PortOpen = false;

			//Set port number & test port
			axMSComm1.CommPort = iPort;
			try {
				axMSComm1.PortOpen = true;
				m_iWaitTime = (int) Conversion.Val(m_strWaitTime);
				//Leave Open if valid
			} catch {
				bValid = false;
			}
			return bValid;
		}

		public void SetCommChecked(string strPort)
		{
			// Unticks every item, then ticks the one that matches "1" to "8". Any other string
			// leaves none ticked.
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = false;

            switch (strPort) {
                case "1":
                    menuCom1.Checked = true;
                    break;
                case "2":
                    menuCom2.Checked = true;
                    break;
                case "3":
                    menuCom3.Checked = true;
                    break;
                case "4":
                    menuCom4.Checked = true;
                    break;
                case "5":
                    menuCom5.Checked = true;
                    break;
                case "6":
                    menuCom6.Checked = true;
                    break;
                case "7":
                    menuCom7.Checked = true;
                    break;
                case "8":
                    menuCom8.Checked = true;
                    break;
            }
        }


        /// <summary>
        /// Runs the same address scan as the diagnostics search, but only when CheckCommPort
        /// returns 0. Add appends rows in address order, and item holds the index of the row just
        /// appended. m_bInProgress is set and the Setup and Actions menus are disabled during the
        /// scan; both the normal end and the catch restore them.
        /// </summary>
        private void SearchForDevicesToAdd()
        {
            int cnt = 0;
            int i = 0;
            int item = 0;
            string strComType = "";
            string strModuleID1 = "";
            string strModuleID2 = "";
            string strModuleVersion = "";

            try
            {

                m_bInProgress = true;
                m_bStop = false;
                this.Cursor = Cursors.AppStarting;
                lsvAddTransmitter.Items.Clear();
                btnAddNext1.Enabled = false;
                btnAddCancel1.Enabled = true;
                btnAddStopSearch1.Enabled = true;
                lsvAddTransmitter.Enabled = false;
                pnlAddProgress1.Visible = false;
                lblAddMessage1.ForeColor = Color.Black;
                mnuSetup.Enabled = false;
                mnuActions.Enabled = false;

                pgbAdd1.Minimum = 0;
                pgbAdd1.Maximum = NUM_ADDRESSES;
                item = 0;

                if (CheckCommPort() == 0)
                {
                    pnlAddProgress1.Visible = true;
                    for (cnt = 1; cnt <= NUM_ADDRESSES; cnt++)
                    {
                        pgbAdd1.Value = cnt;
                        // Integer percent: with 40 addresses, device 10 gives 10 * 100 / 40 = 25.
                        // The progress is updated before the stop check, so a stopped scan shows
                        // the address where it stopped.
                        i = cnt * 100 / NUM_ADDRESSES;
                        lblAddProgressComplete1.Text = i + "% Complete";
                        if (m_bStop)
                            break;
                        lblAddMessage1.Text = "Searching for Wireless Muxes - Please Wait.  Reading Device # " + cnt;

                        if ((cnt != 22))
                        {
                            //skip over the address for the faulty mux
                            switch (IsWirelessDevice((byte)(cnt), ref strComType, ref strModuleID1, ref strModuleID2, ref strModuleVersion))
                            {
                                case 0:
                                    break;
                                case 1:
                                    //Wireless mux that is at least a version 1.35
                                    lsvAddTransmitter.Items.Add(cnt.ToString());
                                    lsvAddTransmitter.Items[item].SubItems.Add("Wireless Mux");
                                    lsvAddTransmitter.Items[item].SubItems.Add(strModuleID2);
                                    lsvAddTransmitter.Items[item].SubItems.Add(strModuleVersion);
                                    lsvAddTransmitter.Items[item].ForeColor = Color.Black;
                                    item++;
                                    break;
                                case 2:
                                    //Old firmware
                                    lsvAddTransmitter.Items.Add(cnt.ToString());
                                    lsvAddTransmitter.Items[item].SubItems.Add("Wireless Mux");
                                    lsvAddTransmitter.Items[item].SubItems.Add(strModuleID2);
                                    lsvAddTransmitter.Items[item].SubItems.Add(strModuleVersion);
                                    lsvAddTransmitter.Items[item].ForeColor = Color.Red;
                                    item++;
                                    break;
                            }
                            // if result <> 0
                        }
                        // If counter <> 22
                    }


                    //all modules have been checked order


                    if (lsvAddTransmitter.Items.Count != 0)
                    {
                        // The list is enabled, but Next stays disabled; this method does not
                        // enable it.
                        btnAddNext1.Enabled = false;
                        btnAddCancel1.Enabled = true;
                        lsvAddTransmitter.Enabled = true;
                        lblAddMessage1.Text = "Select the Wireless Mux to which the transmitter is to be added, then click on the Next button.";
                    }
                    else
                    {
                        lblAddMessage1.ForeColor = Color.Red;
                        lblAddMessage1.Text = "No Wireless Muxes were found.  Please make sure the mux is connected to the computer and is powered up.";
                    }
                }
                else
                {
                    lblAddMessage1.Text = "Communications Port error.";
                }
                this.Cursor = Cursors.Default;

                // The caption is reset only on the normal path; the catch leaves it.
                btnAddStopSearch1.Text = "Search";
                m_bInProgress = false;
                m_bStop = false;
                mnuSetup.Enabled = true;
                mnuActions.Enabled = true;


            }
            catch (System.Exception excep)
            {
                m_bInProgress = false;
                m_bStop = false;
                this.Cursor = Cursors.Default;
                mnuSetup.Enabled = true;
                mnuActions.Enabled = true;
                MessageBox.Show("0x1F: There was an error: " + excep.Message, VersionInfo.m_strProgramTitle);
            }
        }


		/// <summary>
		/// Sets m_iFunction to 5 and the add wizard to state 1, and resets the backup controls. It
		/// shows the wizard on its first tab and hides the main menu, then runs the search in this
		/// same call, so the handler returns only after the scan ends. pnlBackup1 is parented to
		/// tabClearBackup here and later moved to tabAddTrans2 by
		/// tbcAddWizard_SelectedIndexChanged.
		/// </summary>
		private void btnAddTransmitter_Click(System.Object sender, System.EventArgs e)
		{
			m_iFunction = 5;
			m_iAddWizardState = 1;
			m_bBackupComplete = false;

			btnAddStopSearch1.Text = "Stop";
			btnBackupBack1.Enabled = true;
			btnBackupNext1.Visible = true;
			btnBackup2.Enabled = false;
			btnBackupBack2.Enabled = false;
			btnBackupNext2.Enabled = false;

			tbcAddWizard.Top = 0;
			tbcAddWizard.Left = 0;

			lsvAddTransmitter.Items.Clear();

			tabAddTrans1.Height = 500;
			tabAddTrans1.Width = 760;

			tbcAddWizard.Visible = true;
			tbcAddWizard.SelectedTab = tabAddTrans1;

			pnlMainMenu.Visible = false;

			txtAddTransChan.Text = "";

			txtAddTransID.Text = "";

			lblBackupMessage11.Text = "It is recommended that you backup any mux before you clear it.  Click the Begin Backup button if you have not backed up this mux.";

			pnlBackup1.Top = 0;
			pnlBackup1.Left = 0;
			pnlBackup1.Parent = tabClearBackup;
			pnlBackup1.Visible = true;
			pnlBackup2.Visible = false;
			lsvBackup2.Enabled = false;

			pnlAddProgress1.Visible = false;

			SearchForDevicesToAdd();

		}

        private void btnAddCancel1_Click(System.Object sender, System.EventArgs e)
        {
            // Raises the stop flag that the search loops poll, then returns to the main menu.
            m_bStop = true;
            tbcAddWizard.Hide();
            pnlMainMenu.Visible = true;
        }

        private void tbcAddWizard_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // Gates tab changes by m_iAddWizardState. State 1 forces the first tab. State 2 keeps
            // the user on tab 2 while work is in progress or when tab 3 is chosen; otherwise it
            // shows the backup panel on tab 2. State 3 holds tab 3 while busy, shows the backup
            // panel for tab 2 and loads the channels for tab 3. Setting SelectedTab inside the
            // handler raises this event again for the new tab.
            switch (m_iAddWizardState)
            {
                //WizState = 1
                case 1:
                    if ((tbcAddWizard.SelectedTab != tabAddTrans1))
                    {
                        tbcAddWizard.TabPages[tbcAddWizard.SelectedIndex].Hide();
                        tbcAddWizard.TabPages[0].Show();
                        tbcAddWizard.SelectedTab = tabAddTrans1;
                    }
                    return;

                //WizState = 2
                case 2:
                    // A mux must be checked; its address text, for example "12", becomes
                    // m_iAddress 12.
                    m_iAddress = (int)Double.Parse(lsvAddTransmitter.CheckedItems[0].SubItems[0].Text);
                    btnAddTransmitterNow.Enabled = false;
                    lblAddDevice.Text = lsvAddTransmitter.CheckedItems[0].SubItems[1].Text + " - " + lsvAddTransmitter.CheckedItems[0].SubItems[2].Text;

                    if ((m_bInProgress))
                    {
                        tbcAddWizard.TabPages[tbcAddWizard.SelectedIndex].Hide();
                        tbcAddWizard.TabPages[1].Show();
                        tbcAddWizard.SelectedTab = tabAddTrans2;
                    }
                    else if ((tbcAddWizard.SelectedTab == tabAddTrans3))
                    {
                        tbcAddWizard.TabPages[tbcAddWizard.SelectedIndex].Hide();
                        tbcAddWizard.TabPages[1].Show();
                        tbcAddWizard.SelectedTab = tabAddTrans2;
                    }
                    else
                    {
                        lblBackupPanelStep1.Text = "Add Channel Registrations - Step 2 of 3";
                        pnlBackup1.Top = 0;
                        pnlBackup1.Left = 0;
                        pnlBackup1.Parent = tabAddTrans2;
                        pnlBackup1.Visible = true;
                        pnlBackup2.Visible = false;
                    }
                    return;

                //WizState = 3
                case 3:
                    if ((m_bInProgress))
                    {
                        tbcAddWizard.TabPages[tbcAddWizard.SelectedIndex].Hide();
                        tbcAddWizard.TabPages[2].Show();
                        tbcAddWizard.SelectedTab = tabAddTrans3;
                    }
                    else if ((tbcAddWizard.SelectedTab == tabAddTrans2))
                    {
                        lblBackupPanelStep1.Text = "Add Channel Registrations - Step 2 of 3";
                        pnlBackup1.Top = 0;
                        pnlBackup1.Left = 0;
                        pnlBackup1.Parent = tabAddTrans2;
                        pnlBackup1.Visible = true;
                        pnlBackup2.Visible = false;
                    }
                    else if ((tbcAddWizard.SelectedTab == tabAddTrans3))
                    {
                        // If reading the channels fails, the state falls back to 2 before the tab
                        // changes, so the repeated event takes the state-2 path.
                        if ((!memGetAllChannels((byte)m_iAddress)))
                        {
                            m_iAddWizardState = 2;
                            lblBackupPanelStep1.Text = "Add Channel Registrations - Step 2 of 3";
                            pnlBackup1.Top = 0;
                            pnlBackup1.Left = 0;
                            pnlBackup1.Parent = tabAddTrans2;
                            pnlBackup1.Visible = true;
                            pnlBackup2.Visible = false;
                            tbcAddWizard.SelectedTab = tabAddTrans2;
                        }
                    }
                    return;

            }
        }

        private void txtAddTransID_TextChanged(System.Object sender, System.EventArgs e)
        {
            // The add button is enabled only at exactly eight characters; seven or nine disable
            // it.
            if (txtAddTransID.Text.Length == 8)
            {
                btnAddTransmitterNow.Enabled = true;
            }
            else
            {
                btnAddTransmitterNow.Enabled = false;
            }
        }

    }
}
