/*
 * Runs a wizard that restores a wireless mux from a saved file, reads devices for the clear flow,
 * and records the chosen serial port. StartWriteWizard scans bus addresses and lists the muxes it
 * finds in lsvRestoreMuxes. btnNext_Click takes the address of the checked mux, and
 * btnSelectFile_Click checks the chosen file against that mux's serial number. WriteAllDevices
 * then parses each data line of the file and sends it with SendWriteDevice. The tab handler uses
 * m_iWriteWizardState and m_bInProgress to keep the user on an allowed tab, and the long loops
 * read m_bStop and m_bPause, which button handlers set while a pause loop calls DoEvents.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using libSelrotra;

namespace AldaRia
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Lets the user pick a restore file and accepts it only if its path contains ".DORLERA"
		/// and, when serial numbers differ, the user answers Yes. If no mux is checked,
		/// CheckedItems[0] throws, and the catch shows error 0x0C instead of crashing the wizard.
		/// </summary>
		private void btnSelectFile_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			bool bFileOK = true;
			try
			{ 
				// Starts the dialog in the documents path from VersionInfo. The result of
				// ShowDialog is not read, so a cancelled dialog is detected by an empty FileName
				// below.
				openFileDialog1.InitialDirectory = VersionInfo.docsPath();
				openFileDialog1.ShowDialog();
				if (!openFileDialog1.FileName.Equals("")) {
					// This is a case-sensitive substring test on the whole path, so any path
					// containing the text passes, even when the text is not at the end.
					if (openFileDialog1.FileName.IndexOf(".DORLERA") > -1) {
						bFileOK = true;
						string buffer;
						using (System.IO.StreamReader fileBackup = new System.IO.StreamReader(openFileDialog1.FileName)) {
							buffer = fileBackup.ReadLine();
							fileBackup.Close();
						}
						// The file's first line carries the mux serial number, and its last eight
						// characters are compared with the serial shown in column 2 of the checked
						// mux row. StartWriteWizard fills that column from strSN.
						buffer = Strings.Right(buffer, 8);
						string SN = lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text;
						// Because && short-circuits, the Yes/No prompt appears only when the
						// serials differ. Answering Yes keeps bFileOK true and accepts the file
						// anyway.
						if ((buffer != SN) && System.Windows.Forms.DialogResult.No == System.Windows.Forms.MessageBox.Show("The Mux and file you have selected do not have the same serial number.  Do you wish to continue?", VersionInfo.m_strProgramTitle, System.Windows.Forms.MessageBoxButtons.YesNo)) {
							lblRestoreMessage2.Text = "The file selection was aborted by the user.";
							bFileOK = false;
						}
						if (bFileOK) {
							btnNext2.Enabled = true;
							btnWriteAllDevices.Enabled = true;
							m_strRestoreFileName = openFileDialog1.FileName;
							// State 3 tells btnNext_Click and the tab handler that a file is
							// chosen, so going back and forward again keeps Next2 enabled.
							m_iWriteWizardState = 3;
							lblRestoreMessage2.Text = "You have successfully selected a file.  Click on the Next button to continue.";
							lblRestoreFile1.Text = m_strRestoreFileName;
							lblRestoreFile2.Text = m_strRestoreFileName;
							// m_iAddress must already be set here, which btnNext_Click does before
							// this tab is reached.
							lblDevice.Text = m_iAddress + ": " + lsvRestoreMuxes.CheckedItems[0].SubItems[1].Text + " " + lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text;
						}
					}
					else {
						lblRestoreMessage2.Text = "A valid file was not selected.";
					}
				}
			}
			catch (System.Exception exc) {
                System.Windows.Forms.MessageBox.Show("0x0C: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		/// <summary>
		/// Shows the restore progress panel on tabBackup and moves to that tab. The same panel
		/// set-up appears in btnBack3_Click and in cases 3 and 4 of the tab handler, so any change
		/// must be made in all four places.
		/// </summary>
		private void btnNext2_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			lblBackupPanelStep1.Text = "Restore Wireless Mux - Step 3 of 4";
			pnlBackup1.Top = 0;
			pnlBackup1.Left = 0;
			// Assigning Parent moves the panel into tabBackup, and setting Top and Left to 0
			// places it at the tab's top-left corner.
			pnlBackup1.Parent = tabBackup;
			pnlBackup1.Visible = true;
			pnlBackup2.Visible = false;
			btnBackupStop2.Text = "Pause";
			tbcWriteWizard.SelectedTab = tabBackup;
		}

		/// <summary>
		/// Leaves step 1 with the first checked mux. It stores the mux's bus address and copies its
		/// four columns into the single row of lsvBackup2.
		/// </summary>
		private void btnNext_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			try	{
				// Column 0 holds the address text that StartWriteWizard wrote with i.ToString(),
				// for example "7". Conversion.Val turns it back into 7, and WriteAllDevices later
				// sends to that address.
				m_iAddress = (int)Conversion.Val(lsvRestoreMuxes.CheckedItems[0].SubItems[0].Text);
				lblRestoreDevice1.Text = m_iAddress + ": " + lsvRestoreMuxes.CheckedItems[0].SubItems[1].Text + " " + lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text;
				lsvBackup2.Items.Clear();
				lsvBackup2.Items.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[0].Text);
				lsvBackup2.Items[0].SubItems.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[1].Text);
				lsvBackup2.Items[0].SubItems.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text);
				lsvBackup2.Items[0].SubItems.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[3].Text);
				// If a file was already accepted earlier, Next2 is re-enabled so the user does not
				// need to select the file again.
				if (m_iWriteWizardState == 3)
                {
                    btnNext2.Enabled = true;
                }
                tbcWriteWizard.SelectedTab = tabSelectFile;
			}
			catch (System.Exception exc) {
                System.Windows.Forms.MessageBox.Show("0x0D: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		/// <summary>
		/// Holds the user to the tabs allowed by m_iWriteWizardState whenever the selected tab
		/// changes.
		/// </summary>
		private void tabWriteWizard_SelectedIndexChanged(System.Object eventSender, System.EventArgs eventArgs)
		{
			switch (m_iWriteWizardState) {
				// In state 1 only tabSelectMux is allowed. Assigning SelectedTab raises this
				// handler again, but on that pass the selected tab is tabSelectMux, so nothing
				// more changes.
				case 1:
					if (tbcWriteWizard.SelectedTab != tabSelectMux) {
						tbcWriteWizard.TabPages[tbcWriteWizard.SelectedIndex].Hide();
						tbcWriteWizard.TabPages[0].Show();
						tbcWriteWizard.SelectedTab = tabSelectMux;
					}
					break;
				// This case refreshes m_iAddress and lsvBackup2 from the checked mux on every tab
				// change. It has no try/catch, so it needs a checked item.
				case 2:
					m_iAddress = (int)Conversion.Val(lsvRestoreMuxes.CheckedItems[0].SubItems[0].Text);
					lsvBackup2.Items.Clear();
					lsvBackup2.Items.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[0].Text);
					lsvBackup2.Items[0].SubItems.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[1].Text);
					lsvBackup2.Items[0].SubItems.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text);
					lsvBackup2.Items[0].SubItems.Add(lsvRestoreMuxes.CheckedItems[0].SubItems[3].Text);
					// A single | evaluates both comparisons. Either tab sends the user back to
					// file selection.
					if (tbcWriteWizard.SelectedTab == tabFinish | tbcWriteWizard.SelectedTab == tabBackup) {
						tbcWriteWizard.TabPages[tbcWriteWizard.SelectedIndex].Hide();
						tbcWriteWizard.TabPages[1].Show();
						tbcWriteWizard.SelectedTab = tabSelectFile;
					}
					break;
				// While a restore runs, the user is kept on tabBackup. Coming from tabFinish also
				// returns there, and any other tab rebuilds the progress panel.
				case 3:
					if (m_bInProgress) {
						tbcWriteWizard.TabPages[tbcWriteWizard.SelectedIndex].Hide();
						tbcWriteWizard.TabPages[2].Show();
						tbcWriteWizard.SelectedTab = tabBackup;
					}
					else if (tbcWriteWizard.SelectedTab == tabFinish) {
						tbcWriteWizard.TabPages[2].Show();
						tbcWriteWizard.SelectedTab = tabBackup;
					}
					else {
						lblBackupPanelStep1.Text = "Restore Wireless Mux - Step 3 of 4";
						pnlBackup1.Top = 0;
						pnlBackup1.Left = 0;
						pnlBackup1.Parent = tabBackup;
						pnlBackup1.Visible = true;
						pnlBackup2.Visible = false;
					}
					break;
				// While writing, this case forces tabFinish. On tabBackup it rebuilds the panel.
				// It always re-enables Begin and disables Next4.
				case 4:
					m_iWriteWizardState = 4;
					if (m_bInProgress) {
						tbcWriteWizard.TabPages[tbcWriteWizard.SelectedIndex].Hide();
						tbcWriteWizard.TabPages[3].Show();
						tbcWriteWizard.SelectedTab = tabFinish;
					}
					if (tbcWriteWizard.SelectedTab == tabBackup) {
						lblBackupPanelStep1.Text = "Restore Wireless Mux - Step 3 of 4";
						pnlBackup1.Top = 0;
						pnlBackup1.Left = 0;
						pnlBackup1.Parent = tabBackup;
						pnlBackup1.Visible = true;
						pnlBackup2.Visible = false;
					}
					btnBeginWriteAll.Enabled = true;
					btnNext4.Enabled = false;
					break;
			}
		}

		/// <summary>
		/// Returns the number of lines after the first line of the file named by
		/// m_strRestoreFileName. That is the number of data lines WriteAllDevices will loop over.
		/// On a read error it shows 0x0E and returns the count reached so far, which is 0 if the
		/// file could not be opened.
		/// </summary>
		private int GetFileSize(string strFileName)
		{
			int i = 0;
			try	{
				using (System.IO.StreamReader fileRestore = new System.IO.StreamReader(m_strRestoreFileName)) {
					fileRestore.ReadLine();
					// The header line was read just above and is not counted. For example, a file
					// with a serial line and 200 data lines gives 200.
					while (fileRestore.ReadLine() != null) {
						i++;
					}
					fileRestore.Close();
				}
			}
			catch (System.Exception exc) {
                System.Windows.Forms.MessageBox.Show("0x0E: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
			return i;
		}

		/// <summary>
		/// Restores every data line of the chosen file to the mux at m_iAddress. It runs
		/// synchronously on the UI thread, so the window updates only through the DoEvents call in
		/// the pause loop. On both the normal end and an exception it closes the port and clears
		/// m_bInProgress.
		/// </summary>
		private void WriteAllDevices()
		{
			int i, p;
			int n = 0;
			int m = 0;
			int o;
			int q = 1;
			byte m_channel = 0;
			byte m_transmitter = 0;

			try	{
				// Locks the menus and Back while writing. They are unlocked on the normal path
				// below and in the catch.
				Cursor = Cursors.AppStarting;
				m_cAuditFile.Log("Begin Restore File: " + m_strRestoreFileName);
				m_cAuditFile.Log("Begin Restore Mux:  " + lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text);
				m_bStop = false;
				btnStop.Enabled = true;
				m_bInProgress = true;
				btnBack4.Enabled = false;
				mnuSetup.Enabled = false;
				mnuActions.Enabled = false;
				// o is used as the progress bar maximum and as the divisor for the percentage. It
				// is counted from the same file the loop reads, so while the file is unchanged the
				// loop body runs only when o is at least 1.
				o = GetFileSize(m_strRestoreFileName);
				pgbRestore3.Visible = true;
				lblRestoreProgress3.Visible = true;
				lblRestoreProgress.Visible = true;
				pgbRestore3.Minimum = 0;
				pgbRestore3.Maximum = o;

				string line;
				using (System.IO.StreamReader fileRestore = new System.IO.StreamReader(m_strRestoreFileName)) {
					fileRestore.ReadLine();  // skip the first in the file line that has the SN of the mux only
					string buffer = "";
					m = 0;
					while ((line = fileRestore.ReadLine()) != null) {
						// m is read before it is incremented, so the percentage shows lines
						// finished. With o = 200 and m = 50, this gives 50 * 100 / 200 = 25%. The
						// last line shows 99% until the completion text sets 100%.
						pgbRestore3.Value = m;
						n = m * 100 / (int)o;
						lblRestoreProgress3.Text = n + "% Complete";
						m = m + 1;
						// The stop flag is checked once per line, before any field is parsed, so a
						// stop never leaves a half-parsed line being written.
						if (m_bStop)
							break;
						// Pumps UI messages so the Continue and Stop buttons can run during the
						// restore. A stop while paused ends the outer loop too, before the
						// current line is written.
						while (m_bPause) {
							lblRestoreMessage4.Text = "Restore Paused by user.  Please click on the Continue button to continue the restore.  Click on the Return to Main Menu button to exit.";
							System.Windows.Forms.Application.DoEvents();
							if (m_bStop)
								break;
						}
						if (m_bStop)
							break;
						
						// the index of fields to parse
						const int MUX_ADDR = 1;
						const int DEV_ADDR = 2;
						const int STATUS_1 = 3;
						const int ID_1 = 4;
						const int ID_2 = 5;
						const int ID_3 = 6;
						const int ID_4 = 7;
						const int TYPE_ID = 8;
						const int MUX_STATUS_1 = 9;
						const int MUX_STATUS_0 = 10;
						const int METER_STATUS_1 = 11;
						const int METER_STATUS_0 = 12;
						const int CIFT_HI = 13;
						const int CIFT_LO = 14;
						const int BATT_HI = 15;
						const int BATT_LO = 16;

						// Field indexes start at 1, matching MUX_ADDR, and go up by one at each
						// space. Fields after the sixteenth fall through the switch and are
						// ignored.
						i = MUX_ADDR;  // counter that indexes which field we are parsing
						// A field is stored only when a space follows it, so the sixteenth field
						// (BATT_LO) is assigned only if the line has a space after it. buffer is
						// cleared only at a space, not at the start of a line.
						foreach (char pChar in line) {
							if (pChar == ' ') {  // within a line, fields are space-delimited
								switch (i) {
									case MUX_ADDR:
										m_channel = (byte)(Conversion.Val(buffer));
										break;
									case DEV_ADDR:
										m_transmitter = (byte)(Conversion.Val(buffer));
										break;
									case STATUS_1:
										m_stcDeviceInfo.bytChannelStatus = (byte)Conversion.Val(buffer);
										break;
									case ID_1:
										m_stcDeviceInfo.bytDeviceID = (byte)Conversion.Val(buffer);
										break;
									case ID_2:
										m_stcDeviceInfo.bytTransIDHigh = (byte)Conversion.Val(buffer);
										break;
									case ID_3:
										m_stcDeviceInfo.bytTransIDMid = (byte)Conversion.Val(buffer);
										break;
									case ID_4:
										m_stcDeviceInfo.bytTransIDLo = (byte)Conversion.Val(buffer);
										break;
									case TYPE_ID:
										m_stcDeviceInfo.bytProdTypeID = (byte)Conversion.Val(buffer);
										break;
									case MUX_STATUS_1:
										m_stcDeviceInfo.bytStatus1 = (byte)Conversion.Val(buffer);
										break;
									case MUX_STATUS_0:
										m_stcDeviceInfo.bytStatus0 = (byte)Conversion.Val(buffer);
										break;
									case METER_STATUS_1:
										m_stcDeviceInfo.bytOldDevStatus1 = (byte)Conversion.Val(buffer);
										break;
									case METER_STATUS_0:
										m_stcDeviceInfo.bytOldDevStatus0 = (byte)Conversion.Val(buffer);
										break;
									case CIFT_HI:
										m_stcDeviceInfo.bytCiftHi = (byte)Conversion.Val(buffer);
										break;
									case CIFT_LO:
										m_stcDeviceInfo.bytCiftLo = (byte)Conversion.Val(buffer);
										break;
									case BATT_HI:
										m_stcDeviceInfo.bytLowBattHi = (byte)Conversion.Val(buffer);
										break;
									case BATT_LO:
										m_stcDeviceInfo.bytLowBattLo = (byte)Conversion.Val(buffer);
										break;
								}
								i = i + 1;
								buffer = "";
							}
							// The space itself is appended after the clear, so every field after
							// the first begins with a space in buffer when it reaches
							// Conversion.Val.
							buffer = buffer + pChar;
						}
						//			Write to device here
						q = 1;
						while (q != 0) {
							q = SendWriteDevice((byte)(m_iAddress),m_channel , m_transmitter);
							if (m_bStop)
								break;
						}
						// The shift binds before the &, so this is (m_channel << 8) & 0xFF00, plus
						// the transmitter. For example, channel 3 and transmitter 5 give 768 + 5 =
						// 773, and that value is shown as the "Channel #".
						p = (m_channel << 8 & 65280) + m_transmitter;
						lblRestoreMessage4.Text = "Data Written: Mux # " + m_iAddress + " Channel #" + p;
					}
				}
				// The port is closed whether the loop finished or was stopped. The catch also
				// closes it.
				axMSComm1.PortOpen = false;
				btnReadDevices.Enabled = true;
				// After an abort, Begin stays enabled so the same file can be written again. After
				// a full run it is disabled.
				if (m_bStop) {
					btnBeginWriteAll.Enabled = true;
					m_cAuditFile.Log("!!!Restore Aborted by User!!!");
					lblRestoreMessage4.Text = "Restore Aborted";
				}
				else {
					btnBeginWriteAll.Enabled = false;
					m_cAuditFile.Log("Restore Complete");
					lblRestoreMessage4.Text = "Restore Complete";
					lblRestoreProgress3.Text = "100% Complete";
				}
				Cursor = Cursors.Default;
				m_bInProgress = false;
				m_bStop = false;
				m_bPause = false;
				btnStop4.Enabled = false;
				btnBack4.Enabled = true;
				mnuSetup.Enabled = true;
				mnuActions.Enabled = true;
			}
			catch (System.Exception exc) {
				m_cAuditFile.Log("Exception during Restore " + exc.Message);
				Cursor = Cursors.Default;
				axMSComm1.PortOpen = false;
				m_bInProgress = false;
				btnBack4.Enabled = true;
				mnuSetup.Enabled = true;
				mnuActions.Enabled = true;
                System.Windows.Forms.MessageBox.Show("0x0F: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		/// <summary>
		/// Begin disables itself before the write starts, so it cannot be clicked again while
		/// WriteAllDevices is running.
		/// </summary>
		private void btnBeginWriteAll_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			btnBeginWriteAll.Enabled = false;
			btnStop4.Enabled = true;
			WriteAllDevices();
		}

		/// <summary>
		/// Leaves the wizard for the main menu. During a restore it first asks for confirmation,
		/// with No as the default button (Button2). When confirmed, it sets m_bStop, which the
		/// write loop sees at its next check.
		/// </summary>
		private void btnCancel3_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			if (m_bInProgress) {
				if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(this, "You are currently restoring a device.  Canceling now could cause your wireless devices to stop working.  Do you wish to cancel the restore and exit?", VersionInfo.m_strProgramTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2)) {
					m_bStop = true;
					pgbRestore3.Value = 0;
					lblRestoreProgress3.Text = "% Complete";
					lblRestoreFile2.Text = "";
					lblDevice.Text = "";
					pnlMainMenu.Visible = true;
					tbcWriteWizard.Hide();
				}
			}
			else {
				m_bStop = true;
				pnlMainMenu.Visible = true;
				tbcWriteWizard.Hide();
			}
		}

		/// <summary>
		/// Sets m_bStop so a running search or write loop ends at its next check, then returns to
		/// the main menu.
		/// </summary>
		private void btnCancel_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			m_bStop = true;
			tbcWriteWizard.Hide();
			pnlMainMenu.Visible = true;
		}

		private void btnBack2_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			tbcWriteWizard.SelectedTab = tabSelectMux;
		}

		/// <summary>
		/// Goes back to tabBackup and rebuilds the progress panel in the same way as
		/// btnNext2_Click.
		/// </summary>
		private void btnBack3_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			lblBackupPanelStep1.Text = "Restore Wireless Mux - Step 3 of 4";
			pnlBackup1.Top = 0;
			pnlBackup1.Left = 0;
			pnlBackup1.Parent = tabBackup;
			pnlBackup1.Visible = true;
			pnlBackup2.Visible = false;
			tbcWriteWizard.SelectedTab = tabBackup;
		}

		/// <summary>
		/// Opens the wizard at step 1 in state 1 and polls every bus address from 1 to
		/// NUM_ADDRESSES for wireless muxes. The mux list is enabled only when at least one mux is
		/// found and the search was not stopped.
		/// </summary>
		private void StartWriteWizard()
		{
			int i, p, iIndex;
			string strReply = "";
			string strPT = "";
			string strRMID = "";
			string strSN = "";
			try	{
				m_iWriteWizardState = 1;
				Cursor = Cursors.AppStarting;
				tbcWriteWizard.SelectedTab = tabSelectMux;
				lsvRestoreMuxes.Enabled = false;
				btnNext.Enabled = false;
				tbcWriteWizard.Top = 0;
				tbcWriteWizard.Left = 0;
				tbcWriteWizard.Visible = true;
				lsvRestoreMuxes.Items.Clear();
				pnlRestoreProgress1.Visible = false;
				lblRestoreMessage1.ForeColor = Color.Black;
				mnuSetup.Enabled = false;
				mnuActions.Enabled = false;
				m_bStop = false;
				// The scan runs only when CheckCommPort returns 0. Any other value shows the port
				// error, and the list stays empty and disabled.
				if (CheckCommPort() == 0) {
					pnlRestoreProgress1.Visible = true;
					pgbRestore1.Minimum = 1;
					pgbRestore1.Maximum = NUM_ADDRESSES;
					lblRestoreProgress1.Text = "0% Complete";
					iIndex = 0;

					for (i = 1; i <= NUM_ADDRESSES; i++) {
						pgbRestore1.Value = i;
						// For example, if NUM_ADDRESSES were 32, address 8 would show 8 * 100 / 32
						// = 25% Complete.
						p = (i * 100) / NUM_ADDRESSES;
						lblRestoreProgress1.Text = p + "% Complete";
						if (m_bStop)
							break;
						lblRestoreMessage1.Text = "Searching for Wireless Muxes - Please Wait.  Reading Device # " + i;
						//added check to skip 22, because radio dorlera sometimes causes problems
						if (i != 22)
						{
                            // A result of 1 lists the device in black, 2 lists it in red, and any
                            // other result skips the address. iIndex follows the row just added,
                            // so the subitems attach to that row.
                            switch (IsWirelessDevice((byte)i, ref strReply, ref strSN, ref strPT, ref strRMID))
                            {
                                case 1:
                                    lsvRestoreMuxes.Items.Add(i.ToString());
                                    lsvRestoreMuxes.Items[iIndex].SubItems.Add("Wireless Mux");
                                    // This serial column is the value btnSelectFile_Click later
                                    // compares with the restore file's header.
                                    lsvRestoreMuxes.Items[iIndex].SubItems.Add(strSN);
                                    lsvRestoreMuxes.Items[iIndex].SubItems.Add(strRMID);
                                    lsvRestoreMuxes.Items[iIndex].ForeColor = Color.Black;
                                    iIndex = iIndex + 1;
                                    break;
                                case 2:
                                    lsvRestoreMuxes.Items.Add(i.ToString());
                                    lsvRestoreMuxes.Items[iIndex].SubItems.Add("Wireless Mux");
                                    lsvRestoreMuxes.Items[iIndex].SubItems.Add(strSN);
                                    lsvRestoreMuxes.Items[iIndex].SubItems.Add(strRMID);
                                    lsvRestoreMuxes.Items[iIndex].ForeColor = Color.Red;
                                    iIndex = iIndex + 1;
                                    break;
                            }
						}
					}
					if (m_bStop) {
						lblRestoreMessage1.Text = "Wireless Mux Search aborted by user.  Select a Wireless Mux if one is available.";
					}
					else if (lsvRestoreMuxes.Items.Count == 0) {
						lblRestoreMessage1.ForeColor = Color.Red;
						lblRestoreMessage1.Text = "No Wireless Muxes were found.  Please make sure the mux is connected to the computer and is powered up.";
					}
					else {
						lblRestoreMessage1.Text = "Please Select a Wireless Mux from the list.";
						lsvRestoreMuxes.Enabled = true;
					}
				}
				else {
					lblRestoreMessage1.Text = "Communications Port error.";
				}
				// Cursor, the stop flag and the menus are reset on every path that does not throw.
				// If an exception occurs, the catch only shows 0x10, and the menus stay disabled.
				Cursor = Cursors.Default;
				m_bStop = false;
				btnStop1.Text = "Search";
				mnuSetup.Enabled = true;
				mnuActions.Enabled = true;
			}
			catch (System.Exception exc) {
                System.Windows.Forms.MessageBox.Show("0x10: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		/// <summary>
		/// Opens the port settings form centred over this window and disables this window. The
		/// settings form is shown modelessly with Visible rather than ShowDialog.
		/// </summary>
		private void menuComSettings_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
            frmCommSettings frmCommSettings = new frmCommSettings(this);
            Enabled = false;
            frmCommSettings.StartPosition = FormStartPosition.Manual;
            // Centring example: with this form 800 wide at Left 100 and a dialog 300 wide, Left
            // becomes 100 + (800 - 300) / 2 = 350.
            frmCommSettings.Left = Left + ((Width - frmCommSettings.Width) / 2);
            frmCommSettings.Top = Top + ((Height - frmCommSettings.Height) / 2);
            frmCommSettings.Owner = this;
            frmCommSettings.Visible = true;
		}

		/// <summary>
		/// Each menuComN handler checks exactly one of the eight port items and saves N as the
		/// "Comm"/"Port" setting. Each also records the change in the audit log.
		/// </summary>
		private void menuCom1_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = true;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = false;
			_saveSetting("Comm", "Port", "1");
			m_cAuditFile.Log("Changed to Comm Port 1");
		}

		private void menuCom2_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = true;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = false;
			_saveSetting("Comm", "Port", "2");
			m_cAuditFile.Log("Changed to Comm Port 2");
		}

		private void menuCom3_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = true;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = false;
			menuCom4.Checked = false;
			_saveSetting("Comm", "Port", "3");
			m_cAuditFile.Log("Changed to Comm Port 3");
		}

		private void menuCom4_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = true;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = false;
			_saveSetting("Comm", "Port", "4");
			m_cAuditFile.Log("Changed to Comm Port 4");
		}

		private void menuCom5_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = true;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = false;
			_saveSetting("Comm", "Port", "5");
			m_cAuditFile.Log("Changed to Comm Port 5");
		}

		private void menuCom6_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = false;
			menuCom6.Checked = true;
			menuCom7.Checked = false;
			menuCom8.Checked = false;
			_saveSetting("Comm", "Port", "6");
			m_cAuditFile.Log("Changed to Comm Port 6");
		}

		private void menuCom7_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = true;
			menuCom8.Checked = false;
			_saveSetting("Comm", "Port", "7");
			m_cAuditFile.Log("Changed to Comm Port 7");
		}

		private void menuCom8_Click(System.Object eventSender, System.EventArgs eventArgs)
		{
			menuCom1.Checked = false;
			menuCom2.Checked = false;
			menuCom3.Checked = false;
			menuCom4.Checked = false;
			menuCom5.Checked = false;
			menuCom6.Checked = false;
			menuCom7.Checked = false;
			menuCom8.Checked = true;
			_saveSetting("Comm", "Port", "8");
			m_cAuditFile.Log("Changed to Comm Port 8");
		}

		/// <summary>
		/// Reads every channel of each mux checked in lsvClearMuxes and lists the channels whose
		/// reply bytes 10 to 12 are not all FF. It then starts the next clear step according to
		/// m_iClear.
		/// </summary>
		private void ReadDevices()
		{
			int i, m_iChannel, p, m_iCount, iIndex, iRetries, iChar;
			byte strMuxAddress;
			string strRMID = "";
			string strBytes3To5 = "";
			string strModuleNumber;
			string strTemp = "";

			try	{
				lsvTransmitters.Items.Clear();
				btnClearNext2.Enabled = false;
				btnClearChannel1.Enabled = false;
				btnClearTransmitter1.Enabled = false;
				lsvTransmitters.Enabled = false;
				pnlClearProgress2.Visible = true;
				lblClearProgress2.Visible = true;
				lblClearProgressComplete2.Visible = true;
				pgbClear2.Visible = true;
				btnClearStop2.Enabled = true;
				btnClearBack2.Enabled = false;
				btnClearNext2.Enabled = false;
				Cursor = Cursors.AppStarting;
				m_bStop = false;
				m_bPause = false;
				m_bInProgress = true;
				m_iCount = lsvClearMuxes.CheckedItems.Count;
				if (m_iCount != 0) {
					btnBackupNext2.Enabled = false;
					btnBackupBack2.Enabled = false;
					for (i = 0; i < m_iCount; i++) {
						strMuxAddress = (byte)(Conversion.Val(lsvClearMuxes.CheckedItems[i].SubItems[0].Text));
						if (m_bStop)
							break;
						pgbClear2.Minimum = 0;
						pgbClear2.Maximum = NUM_DEVICES;
						// Rows from earlier muxes stay in the list, which is cleared only once at
						// the start, so indexing continues from the current count.
						iIndex = lsvTransmitters.Items.Count;
						for (m_iChannel = 1; m_iChannel <= NUM_DEVICES; m_iChannel++) {
							pgbClear2.Value = m_iChannel;
							p = m_iChannel * 100 / NUM_DEVICES;
							lblClearProgressComplete2.Text = p + "% Complete";
							while (m_bPause) {
								lblClearMessage2.Text = "Search Paused by user.  Please click on the Continue button to continue the search.  Click on the Return to Main Menu button to exit.";
								System.Windows.Forms.Application.DoEvents();
								if (m_bStop)
									break;
							}
							if (m_bStop)
								break;
							lblClearMessage2.Text = "Reading " + "Wireless Mux # " + strMuxAddress + " " + "Channel #" + m_iChannel;
							m_strDeviceInput = "";
							m_strDeviceInput = "";
							iRetries = 0;
							// Each pass sends a read for this mux and the zero-based channel
							// (m_iChannel - 1). Only a reply of exactly 23 characters ends the
							// loop.
							while (m_strDeviceInput.Length != 23) {
								if (m_bStop)
									break;
								SendReadDevice(strMuxAddress, m_iChannel - 1);
								// On reaching DEVICE_RETRY_COUNT, the error is shown once and
								// logged, but the reads continue after it. Only m_bStop ends the
								// loop.
								if (iRetries == DEVICE_RETRY_COUNT) {
									lblClearMessage2.ForeColor = Color.Red;
									m_cAuditFile.Log("Comm Error during Clear");
									lblClearMessage2.Text = "There is a problem communicating with the device.  Please check all connections.";
								}
								iRetries = iRetries + 1;
							}

							lblClearMessage2.ForeColor = Color.Black;
							if (m_bStop)
								break;

                            // The bytes are indexed by the same position as the characters in the
                            // foreach below.
                            byte[] devInputBytes = StrUtils.bytesFromString(m_strDeviceInput);

                            strRMID = "";
							strBytes3To5 = "";
							strModuleNumber = "";
							strTemp = "";
							iChar = 0;

                            // parse each character in the string
                            foreach (char ch in m_strDeviceInput) {
                                // strRMID collects the decimal code of every reply character, each
                                // followed by a space. In this method it is only built up, not
                                // read.
                                strRMID = strRMID + Conversion.Int(Strings.Asc(ch));
                                strRMID = strRMID + " ";
                                // retrieve the Product Type ID to distinguish meter transmitters from other devices
                                // Product Type ID is byte (0x08) and normally indexes at 9 when counting starts with 0
                                if (iChar == 9)
                                    strModuleNumber = strModuleNumber + Conversion.Int(Strings.Asc(ch));   // DO NOT CHANGE

                                // parse out the bytes from the message as hex
                                if (iChar >= 10 && iChar <= 12)
                                {
                                    // Each of the bytes at positions 10, 11 and 12 becomes two hex
                                    // digits, with a 0 added when Hex returns one character. For
                                    // example, 0x01, 0xA2, 0x0F give "01A20F".
                                    strTemp = Conversion.Hex(devInputBytes[iChar]);
                                    if (strTemp.Length == 1)
                                        strBytes3To5 += "0";
                                    strBytes3To5 += strTemp;
                                }

                                iChar++;
                            }
                            // An all-FF result or an empty string leaves the channel out of the
                            // list.
                            if (strBytes3To5 != "FFFFFF" && strBytes3To5 != "")  
							// reads only bytes 3,4,5
							{
								lsvTransmitters.Items.Add(strMuxAddress.ToString());
								lsvTransmitters.Items[iIndex].SubItems.Add(m_iChannel.ToString());
                                // The third column is the product type code padded to two digits
                                // plus the six hex digits. For example, code 7 with "01A20F" gives
                                // "0701A20F".
                                lsvTransmitters.Items[iIndex].SubItems.Add(strModuleNumber.PadLeft(2, '0') + strBytes3To5);
								iIndex = iIndex + 1;
							}
						}
					}
				}
				// The stop flag is saved before it is reset, so the message below still reflects
				// an abort.
				bool bAborted = m_bStop;
				m_bInProgress = false;
				m_bStop = false;
				m_bPause = false;
				btnReadDevices.Enabled = true;
				if (bAborted) {
					lblClearProgressComplete2.Text = "Aborted";
					lblClearMessage2.Text = "Device search aborted by user.  Select a device from the list to clear.";
				}
				else {
					lblClearMessage2.Text = "Device search complete.  Select a device from the list to clear.";
				}
				Cursor = Cursors.Default;
				lsvTransmitters.Enabled = true;
				btnClearBack2.Enabled = true;
				btnClearNext2.Enabled = true;
				btnClearStop2.Text = "Pause";
				btnClearStop2.Enabled = false;
				btnClearTransmitter1.Enabled = true;
				if (axMSComm1.PortOpen)
					axMSComm1.PortOpen = false;
				// m_iClear chooses what follows the read: 1 runs ClearChannels and 2 runs
				// HandleClearTransmitter, each after clearing the stop and pause flags. Any other
				// value ends here.
				switch (m_iClear) {
				case 1:
					m_bStop = false;
					m_bPause = false;
					ClearChannels();
					break;
				case 2:
					lblClearMessage2.Text = "Device search aborted by user.";
					m_bStop = false;
					m_bPause = false;
					HandleClearTransmitter();
					break;
				}
			}
			catch (System.Exception exc) {
                System.Windows.Forms.MessageBox.Show("0x11: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		/// <summary>
		/// Sends m_strSend on a cleared port, waits m_iWaitTime milliseconds, and then collects the
		/// reply into m_strDeviceInput. The sleep blocks the UI thread for the whole wait.
		/// </summary>
		private void SendMessage()
		{
			_clearCommPort();
			axMSComm1.Output = m_strSend;
			System.Threading.Thread.Sleep(m_iWaitTime);
			m_strDeviceInput = "";
			// Input is read 47 times and every piece is appended, so the reply is the
			// concatenation of whatever each read returns.
			for (int i = 1; i <= 47; i++) {
				m_strDeviceInput = m_strDeviceInput + axMSComm1.Input;
			}
		}
	}
}
