/*
 * Clears channels and transmitters from a mux, and runs a backup step that the clear, backup,
 * restore and add-transmitter wizards share; m_iFunction picks the branch and each wizard keeps
 * its own state field. A clear builds a framed command with BuildMessage and ends it with a
 * checksum byte. It then resends the command through SendMessage until m_strDeviceInput is
 * non-empty or the retries run out, logs the outcome and removes cleared rows from
 * lsvTransmitters. Long runs share m_bInProgress, m_bStop and m_bPause with the buttons, so a
 * second press on a start button becomes a stop, and Pause/Continue buttons toggle on their own
 * caption text. Tab-change handling pushes the clear wizard back to the tab its state allows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace AldaRia
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        #region Mux Clear

        /// <summary>
        /// Sends one clear command for each checked row of lsvTransmitters, on the UI thread, until
        /// every checked row has been tried or m_bStop is set. The first subitem of a row gives the
        /// device address. The second gives the channel number shown to the user, which is sent as
        /// that number minus one.
        /// </summary>
        private void ClearChannels()
        {
            int i = 0;
            int w = 0;
            int z = 0;
            int k = 0;
            int iAddress = 0;
            byte bytAddress = 0;
            int iChannel = 0;
            byte bytChanHigh = 0;
            byte bytChanLow = 0;

            try
            {

                // With no checked rows the method only sets a prompt in lblClearMessage2 and
                // returns.
                if (lsvTransmitters.CheckedItems.Count != 0)
                {
                    // The prompt's default button is No (Button2), so pressing Enter cancels the
                    // clear.
                    if (MessageBox.Show(this, "This will clear all selected channels from your mux.  All door alarms from the selected channels will not report.  Do not continue unless you have backed up your mux.  Do you wish to continue?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                    {
                        this.Cursor = System.Windows.Forms.Cursors.AppStarting;

                        // While m_bInProgress is set, btnClearChannel1_Click and
                        // HandleClearTransmitter treat their next press as a stop request instead
                        // of a new run.
                        m_bInProgress = true;
                        // Cleared here so that a stop left over from an earlier run does not end
                        // this clear before its first channel.
                        m_bStop = false;
                        // The navigation and start buttons are disabled for the whole run and
                        // enabled again on each exit path below, including the catch.
                        btnClearNext2.Enabled = false;
                        btnClearBack2.Enabled = false;
                        btnClearChannel1.Enabled = false;
                        btnClearTransmitter1.Enabled = false;
                        
                        
                        lblClearMessage2.Text = "Clearing channels.  Please wait.";
                        // Zero means the port check passed. Any other result skips the whole clear.
                        i = CheckCommPort();
                        if (i == 0)
                        {
                            // z is the last index of the checked rows, so the bar maximum z + 1
                            // equals the number of rows.
                            z = lsvTransmitters.CheckedItems.Count - 1;

                            pgbClear2.Minimum = 0;
                            pgbClear2.Maximum = z + 1;

                            // The count is taken once before the loop. Each pass reads
                            // CheckedItems[0], because a successful clear removes that row and the
                            // next checked row moves to the front.
                            for (w = 0; w <= z; w++)
                            {
                                m_bClearComplete = false;
                                if (m_bStop)
                                {
                                    break;
                                }
                                
                                // iAddress is reused here to hold the percent shown. With 4
                                // checked rows z is 3, so at w = 2 the bar shows 2 of 4 and the
                                // label reads 2 * 100 / 4 = 50% Complete; integer division drops
                                // any fraction.
                                pgbClear2.Value = w;
                                iAddress = pgbClear2.Value * 100 / (z + 1);
                                lblClearProgressComplete2.Text = iAddress.ToString() + "% Complete";
                                // Conversion.Val yields 0 for text with no leading number, so an
                                // unreadable channel cell gives iChannel -1.
                                iChannel = (short)Conversion.Val(lsvTransmitters.CheckedItems[0].SubItems[1].Text) - 1;
                                bytAddress = (byte)(Conversion.Val(lsvTransmitters.CheckedItems[0].SubItems[0].Text));
                                // The channel goes out as two bytes, high byte first. For channel
                                // text 300, iChannel is 299, so bytChanHigh is (299 & 65280) >> 8
                                // = 1 and bytChanLow is 299 & 255 = 43.
                                bytChanHigh = (byte)((iChannel & 65280) >> 8);
                                bytChanLow = (byte)(iChannel & 255);
                                // The checksum and send buffer are reset for each row so nothing
                                // from the previous command carries over. Two copies of character
                                // 22 go straight into m_strSend, and BuildMessage then takes the
                                // address, the fixed bytes 4, 138 and 18, and the two channel
                                // bytes.
                                m_bytCkSum = 0;
                                m_strSend = "";
                                m_strSend += Strings.Chr(22);
                                m_strSend += Strings.Chr(22);
                                BuildMessage(bytAddress);
                                BuildMessage((byte)4);
                                BuildMessage((byte)138);
                                BuildMessage((byte)18);
                                BuildMessage(bytChanHigh);
                                BuildMessage(bytChanLow);
                                // The checksum byte is the two's complement of the low byte of
                                // m_bytCkSum as left by the BuildMessage calls above. If that low
                                // byte is 48, ~48 + 1 is -48 and masking with 255 gives 208, so 48
                                // + 208 = 256 leaves zero in the low byte.
                                m_bytCkSum = (short)(~(m_bytCkSum & 255) + 1);
                                m_bytCkSum &= 255;
                                BuildMessage((byte)m_bytCkSum);
                                // An empty string means no reply yet. The loop resends until some
                                // input arrives, a stop is requested or the retries run out.
                                m_strDeviceInput = "";
                                // k counts resends. The limit check comes after each send and
                                // before k++, so SendMessage runs at most DEVICE_RETRY_COUNT + 1
                                // times per row.
                                k = 0;
                                while (m_strDeviceInput == "")
                                {
                                    SendMessage();
                                    // A stop request ends the resend loop at once, even when no
                                    // reply has come.
                                    if (m_bStop)
                                    {
                                        break;
                                    }
                                    // The error text is shown, and the loop ends, when k reaches the
                                    // retry count with no reply.
                                    if (m_strDeviceInput == "" && k == DEVICE_RETRY_COUNT)
                                    {
                                        lblClearMessage2.ForeColor = System.Drawing.Color.Red;
                                        m_cAuditFile.Log("Comm Error during Clear Channel");
                                        lblClearMessage2.Text = "There is a problem communicating with the device.  Please check all connections.";
                                        break;
                                    }
                                    k++;
                                }
                                // The comm-error text set above is replaced by the per-row message
                                // just below, so only the row result stays visible.
                                lblClearMessage2.ForeColor = System.Drawing.Color.Black;
                                // A row counts as failed when no reply came or a stop was
                                // requested. Failed rows are logged with all three columns and
                                // left in the list.
                                if (m_strDeviceInput == "" || m_bStop)
                                {
                                    m_cAuditFile.Log("Error Clearing Channel: " + lsvTransmitters.CheckedItems[0].SubItems[0].Text + " " + lsvTransmitters.CheckedItems[0].SubItems[1].Text + " " + lsvTransmitters.CheckedItems[0].SubItems[2].Text);
                                    lblClearMessage2.Text = "Error Clearing channel #" + (iChannel + 1).ToString();
                                }
                                else
                                {
                                    
                                    // Any non-empty reply counts as success; the reply content is
                                    // not inspected here. The audit line takes its first field
                                    // from the third column of the checked row of lsvClearMuxes,
                                    // and its other fields from lsvTransmitters.
                                    lblClearMessage2.Text = "Clearing Channnel #" + (iChannel + 1).ToString() + ".";
                                    m_cAuditFile.Log("Channel Cleared: " + lsvClearMuxes.CheckedItems[0].SubItems[2].Text + " " + lsvTransmitters.CheckedItems[0].SubItems[1].Text + " " + lsvTransmitters.CheckedItems[0].SubItems[2].Text);

                                    //remove from listview
                                    lsvTransmitters.Items.RemoveAt(lsvTransmitters.CheckedItems[0].Index);
                                }

                            }

                            // This block runs whether the loop finished, hit a stop or broke after
                            // a comm error, so on this path the label and bar report completion
                            // and 100%. The port is closed only here and in the catch.
                            m_bClearComplete = true;
                            m_bInProgress = false;
                            lblClearMessage2.Text = "Finished clearing channels.";
                            pgbClear2.Value = z + 1;
                            lblClearProgressComplete2.Text = "100% Complete";

                            this.Cursor = System.Windows.Forms.Cursors.Default;
                            axMSComm1.PortOpen = false;
                            btnClearBack2.Enabled = true;
                            btnClearNext2.Enabled = true;
                            btnClearTransmitter1.Enabled = true;
                        }
                        else
                        {
                            // When the port check fails, only the in-progress flag, the cursor and
                            // the buttons are restored. The port is not closed and the progress
                            // bar is left as it was.
                            m_bInProgress = false;
                            this.Cursor = System.Windows.Forms.Cursors.Default;
                            btnClearBack2.Enabled = true;
                            btnClearNext2.Enabled = true;
                            btnClearTransmitter1.Enabled = true;
                        }
                    }
                }
                else
                {
                    lblClearMessage2.Text = "Please select a device to clear.";
                }

            }
            catch (System.Exception ex)
            {
                // Any exception resets the same UI state as a normal finish and closes the port.
                this.Cursor = System.Windows.Forms.Cursors.Default;
                m_bInProgress = false;
                axMSComm1.PortOpen = false;
                btnClearBack2.Enabled = true;
                btnClearNext2.Enabled = true;
                btnClearTransmitter1.Enabled = true;
                // Exceptions whose stack trace mentions AxMSComm get no message box.
                if (ex.StackTrace.IndexOf("AxMSComm") == -1)
                {
                    MessageBox.Show("0x1D: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
                }
            }
        }

        /// <summary>
        /// The same button starts a clear or, while one is running, requests a stop. ClearChannels
        /// runs to the end inside this call, so m_iClear becomes 0 only after the run returns. The
        /// stop branch records 1, while HandleClearTransmitter records 2 in the same situation.
        /// </summary>
        private void btnClearChannel1_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (m_bInProgress)
                {
                    m_bStop = true;
                    m_bPause = false;
                    m_iClear = 1;
                }
                else
                {
                    ClearChannels();

                    m_iClear = 0;
                }
            }
            catch (System.Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("0x12: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
            }

        }

        private void btnCancelClear1_Click(System.Object sender, System.EventArgs e)
        {
            // The stop flag is raised before the wizard is hidden, so any loop that checks m_bStop
            // ends at its next check; the main menu is then shown again.
            m_bStop = true;
            tbcClearWizard.Hide();
            pnlMainMenu.Visible = true;
        }

        /// <summary>
        /// Starts the clear wizard. m_iFunction 3 routes the shared backup buttons to their clear
        /// branches, and m_iClearWizardState 1 makes tbcClearWizard_SelectedIndexChanged allow only
        /// the select-mux tab. The backup flag is reset so the Next buttons warn again, and a
        /// device search starts at once.
        /// </summary>
        private void btnClearDevices_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                m_iFunction = 3; //clear;

                //set controls
                m_iClearWizardState = 1;
                m_bBackupComplete = false;
                btnClearStopSearch.Text = "Stop";
                btnClearNext2.Enabled = false;
                btnClearChannel1.Enabled = false;
                btnClearTransmitter1.Enabled = true;
                btnBackupBack1.Enabled = true;
                btnBackupNext1.Visible = true;
                btnBackup2.Enabled = false;
                btnBackupBack2.Enabled = false;
                btnBackupNext2.Enabled = false;
                btnClearStop2.Enabled = false;
                // The wizard is pinned to the form's top-left corner before it is shown in place
                // of the hidden main menu.
                tbcClearWizard.Top = 0;
                tbcClearWizard.Left = 0;
                lsvTransmitters.Items.Clear();
                
                
                tbcClearWizard.Visible = true;
                tbcClearWizard.SelectedTab = tabClearSelectMux;
                pnlMainMenu.Visible = false;

                lblBackupMessage11.Text = "It is recommended that you backup any mux before you clear it.  Click the Begin Backup button if you have not backed up this mux.";

                pnlBackup1.Top = 0;
                pnlBackup1.Left = 0;
                // pnlBackup1 is shared between wizards, so it is moved onto this wizard's backup
                // tab each time the wizard opens.
                pnlBackup1.Parent = this.tabClearBackup;
                pnlBackup1.Visible = true;
                pnlBackup2.Visible = false;
                lsvBackup2.Enabled = false;
                pnlClearProgress1.Visible = false;
                pnlClearProgress2.Visible = false;
                lblClearMessage2.Text = "Click on the Search button to search for all of the available devices on this mux.";
                SearchForDevicesToClear();

            }
            catch (System.Exception ex)
            {
                MessageBox.Show("0x13: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
            }

        }

        private void menuReadAll_Click(System.Object sender, System.EventArgs e)
        {

        }

        #endregion

        #region Mux Backup

        private void button1_Click_1(System.Object sender, System.EventArgs e)
        {
            // Only raises the stop flag; any loop that checks m_bStop ends at its next check.
            m_bStop = true;
        }

        private void btnReadCancel_Click(System.Object sender, System.EventArgs e)
        {
            // Raises the stop flag before hiding the backup wizard; unlike the other cancel
            // handlers, this one does not show the main menu again.
            m_bStop = true;
            tbcBackupWizard.Hide();
        }

        #endregion

        #region Diagnostics
        /// <summary>
        /// m_iFunction 4 marks diagnostics. The result list is emptied and the message colour set
        /// back to black, so nothing from an earlier run carries over.
        /// </summary>
        private void btnDiagnostics_Click(System.Object sender, System.EventArgs e)
        {


            lsvDiagnostics.Items.Clear();
            pnlMainMenu.Visible = false;

            m_iFunction = 4;

            tabDiagnostics.Top = 0;
            tabDiagnostics.Left = 0;
            lblDiagnosticsMessage.ForeColor = Color.Black;
            tabDiagnostics.Show();

        }

        private void btnCancelDiagnostics_Click(System.Object sender, System.EventArgs e)
        {
            // The stop flag is raised before the diagnostics tab is hidden and the main menu shown
            // again.
            m_bStop = true;
            tabDiagnostics.Hide();
            pnlMainMenu.Visible = true;

        }

        #endregion

        #region Restore Mux
        private void btnRestoreBackup_Click(System.Object sender, System.EventArgs e)
        {

        }

        private void btnNext3_Click(System.Object sender, System.EventArgs e)
        {
            tbcWriteWizard.SelectedTab = tabFinish;
        }

        private void btnBack3_Click_1(System.Object sender, System.EventArgs e)
        {
            tbcWriteWizard.SelectedTab = tabSelectFile;
        }

        private void btnCancel3_Click_1(System.Object sender, System.EventArgs e)
        {
            // Requests a stop and hides the write wizard; the main menu is not made visible here.
            m_bStop = true;
            tbcWriteWizard.Hide();
        }
        #endregion

        #region Clear Backup
        private void btnClearBackup_Click(System.Object sender, System.EventArgs e)
        {
            // Shows pnlBackup2 on the clear wizard's backup tab at the top-left corner and empties
            // lsvTransmitters first.
            pnlBackup2.Top = 0;
            pnlBackup2.Left = 0;
            lsvTransmitters.Items.Clear();
            pnlBackup2.Parent = this.tabClearBackup;
            pnlBackup2.Visible = true;
        }

        /// <summary>
        /// Starts the backup step for the wizard given by m_iFunction, and sets
        /// m_iBackupWizardState 2 so btnBackupStop2 acts as Pause/Continue. Each case first moves
        /// the shared pnlBackup2 onto its own wizard's tab. Function 1 only searches for muxes.
        /// Functions 2, 3 and 5 back up the mux picked earlier, passing m_iAddress and m_strPartNum
        /// with the unit name and part number from the first checked row of that wizard's mux list.
        /// Any other value only sets the state.
        /// </summary>
        private void btnBeginBackup_Click(System.Object sender, System.EventArgs e)
        {
            string strPartNum = "";
            string strUnitName = "";
            m_iBackupWizardState = 2;

            switch (m_iFunction)
            {
                case 1:
                    pnlBackup2.Parent = tabBackupMuxes;
                    // The backup wizard shows no Back or Next buttons on this panel; the other
                    // wizards show them disabled.
                    btnBackupBack2.Visible = false;
                    btnBackupNext2.Visible = false;
                    lsvBackup1.Visible = false;
                    lsvBackup2.Visible = true;
                    SearchForDevicesToBackup();
                    break;
                case 2:
                    pnlBackup2.Parent = tabBackup;
                    btnBackupBack2.Visible = true;
                    btnBackupBack2.Enabled = false;
                    btnBackupNext2.Visible = true;
                    btnBackupNext2.Enabled = false;
                    //route to write function
                    btnBackupPrint.Visible = false;
                    btnBackupPrint.Enabled = false;
                    // A row must be checked in lsvRestoreMuxes before this runs, since
                    // CheckedItems[0] is read directly; its columns 1 and 2 hold the unit name and
                    // part number.
                    strUnitName = lsvRestoreMuxes.CheckedItems[0].SubItems[1].Text;
                    strPartNum = lsvRestoreMuxes.CheckedItems[0].SubItems[2].Text;

                    // The byte cast keeps only the low 8 bits of m_iAddress.
                    BackupDevices((byte)m_iAddress, m_strPartNum, strUnitName, strPartNum);

                    break;
                case 3:
                    pnlBackup2.Parent = this.tabClearBackup;
                    btnBackupBack2.Visible = true;
                    btnBackupBack2.Enabled = false;
                    btnBackupNext2.Visible = true;
                    btnBackupNext2.Enabled = false;
                    btnBackupPrint.Visible = false;
                    btnBackupPrint.Enabled = false;
                    // A row must be checked in lsvClearMuxes here, for the same reason as in the
                    // restore case.
                    strUnitName = lsvClearMuxes.CheckedItems[0].SubItems[1].Text;
                    strPartNum = lsvClearMuxes.CheckedItems[0].SubItems[2].Text;
                    // route to clear function
                    BackupDevices((byte)m_iAddress, m_strPartNum, strUnitName ,strPartNum);

                    break;
                case 5:
                    pnlBackup2.Parent = this.tabAddTrans2;
                    btnBackupBack2.Visible = true;
                    btnBackupBack2.Enabled = false;
                    btnBackupNext2.Visible = true;
                    btnBackupNext2.Enabled = false;
                    btnBackupPrint.Visible = false;
                    btnBackupPrint.Enabled = false;
                    // A row must be checked in lsvAddTransmitter here, for the same reason.
                    strUnitName = lsvAddTransmitter.CheckedItems[0].SubItems[1].Text;
                    strPartNum = lsvAddTransmitter.CheckedItems[0].SubItems[2].Text;
                    BackupDevices((byte)m_iAddress, m_strPartNum, strUnitName, strPartNum);

                    break;


            }
        }
        #endregion

        /// <summary>
        /// One button serves as Stop and as Pause/Continue, chosen by m_iFunction and
        /// m_iBackupWizardState. The pause state lives in m_bPause, but the mode is read back from
        /// the button caption, so caption and flag must stay in step. Functions 2, 3 and 5 toggle
        /// pause; function 1 stops in state 1 and toggles pause in state 2.
        /// </summary>
        private void btnBackupStop2_Click(System.Object sender, System.EventArgs e)
        {

            switch (m_iFunction)
            {
                case 1:

                    if (m_iBackupWizardState == 1)
                    {
                        m_bStop = true;

                    }
                    else if (m_iBackupWizardState == 2)
                    {
                        if (btnBackupStop2.Text == "Pause")
                        {
                            btnBackupStop2.Text = "Continue";
                            // Only function 1 enables Back and Next while paused, and they stay
                            // enabled after Continue.
                            btnBackupNext2.Enabled = true;
                            btnBackupBack2.Enabled = true;
                            m_bPause = true;
                        }
                        else
                        {
                            btnBackupStop2.Text = "Pause";
                            m_bPause = false;
                        }
                    }
                    break;
                case 2:
                    if (btnBackupStop2.Text == "Pause")
                    {
                        btnBackupStop2.Text = "Continue";
                        m_bPause = true;
                    }
                    else
                    {
                        btnBackupStop2.Text = "Pause";
                        m_bPause = false;
                    }
                    break;
                case 3:
                    if (btnBackupStop2.Text == "Pause")
                    {
                        btnBackupStop2.Text = "Continue";
                        m_bPause = true;
                    }
                    else
                    {
                        btnBackupStop2.Text = "Pause";
                        m_bPause = false;
                    }
                    break;
                case 5:
                    if (btnBackupStop2.Text == "Pause")
                    {
                        btnBackupStop2.Text = "Continue";
                        m_bPause = true;
                    }
                    else
                    {
                        btnBackupStop2.Text = "Pause";
                        m_bPause = false;
                    }
                    break;
            }

            
        }

        /// <summary>
        /// While m_bInProgress is set, the user must confirm before the stop flag is raised and the
        /// wizard closed; answering No leaves the run going. Both branches hide pnlBackup2 and the
        /// current wizard and show the main menu. When nothing is in progress, functions 2, 3 and 5
        /// leave pnlBackup1 visible instead of hiding it.
        /// </summary>
        private void btnBackupCancel2_Click(System.Object sender, System.EventArgs e)
        {
            if (m_bInProgress)
            {
                if (MessageBox.Show(this, "You are currently backing up a device.  Do you wish to cancel the backup and exit?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                {
                    m_bStop = true;
                    switch (m_iFunction)
                    {
                        case 1:
                            pnlBackup2.Visible = false;
                            pnlBackup1.Visible = false;
                            tbcBackupWizard.Hide();
                            pnlMainMenu.Visible = true;
                            break;
                        case 2:
                            pnlBackup2.Visible = false;
                            pnlBackup1.Visible = false;
                            tbcWriteWizard.Hide();
                            pnlMainMenu.Visible = true;
                            break;
                        case 3:
                            pnlBackup2.Visible = false;
                            pnlBackup1.Visible = false;
                            tbcClearWizard.Hide();
                            pnlMainMenu.Visible = true;
                            break;
                        case 5:
                            pnlBackup2.Visible = false;
                            pnlBackup1.Visible = false;
                            tbcAddWizard.Hide();
                            pnlMainMenu.Visible = true;
                            break;
                    }
                }
            }
            else
            {
                m_bStop = true;
                switch (m_iFunction)
                {
                    case 1:
                        pnlBackup2.Visible = false;
                        pnlBackup1.Visible = false;
                        tbcBackupWizard.Hide();
                        pnlMainMenu.Visible = true;
                        break;
                    case 2:
                        pnlBackup2.Visible = false;
                        pnlBackup1.Visible = true;
                        tbcWriteWizard.Hide();
                        pnlMainMenu.Visible = true;
                        break;
                    case 3:
                        pnlBackup2.Visible = false;
                        pnlBackup1.Visible = true;
                        tbcClearWizard.Hide();
                        pnlMainMenu.Visible = true;
                        break;
                    case 5:
                        pnlBackup2.Visible = false;
                        pnlBackup1.Visible = true;
                        tbcAddWizard.Hide();
                        pnlMainMenu.Visible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Each case raises m_bStop, hides the owning wizard and shows the main menu. Only function
        /// 2 leaves pnlBackup1's visibility as it was, and a function value with no case, such as
        /// 4, does nothing.
        /// </summary>
        private void btnBackupCancel1_Click(System.Object sender, System.EventArgs e)
        {
            switch (m_iFunction)
            {
                case 1:
                    m_bStop = true;
                    pnlBackup1.Visible = false;
                    tbcBackupWizard.Hide();
                    pnlMainMenu.Visible = true;
                    break;
                case 2:
                    m_bStop = true;
                    tbcWriteWizard.Hide();
                    pnlMainMenu.Visible = true;
                    break;
                case 3:
                    m_bStop = true;
                    pnlBackup1.Visible = false;
                    tbcClearWizard.Hide();
                    pnlMainMenu.Visible = true;
                    break;
                case 5:
                    m_bStop = true;
                    pnlBackup1.Visible = false;
                    tbcAddWizard.Hide();
                    pnlMainMenu.Visible = true;
                    break;
            }
        }

        #region BackupNext1
        /// <summary>
        /// Moves from the backup step to the wizard's next step. If m_bBackupComplete is false the
        /// user is warned, with No as the default button, and answering No keeps the wizard where
        /// it is. Restore resets the progress bar, labels and btnStop4 on tabFinish. Clear and add
        /// raise m_bStop and move their wizard state to 3.
        /// </summary>
        private void btnBackupNext1_Click(System.Object sender, System.EventArgs e)
        {
            bool bMovingOn = true;
            switch (m_iFunction)
            {
                case 2:
                    if (m_bBackupComplete == false)
                    {
                        if (MessageBox.Show(this, "You have not backed up this mux.  It is recommended that you backup any mux before you restore to it.  Do you wish to continue without backing up?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                        {
                            bMovingOn = false;

                        }
                    }
                    if (bMovingOn)
                    {
                        // btnStop4 starts as a disabled Pause button; btnStop4_Click reads the
                        // caption to decide what to do, so it must read Pause here.
                        btnStop4.Text = "Pause";
                        m_iWriteWizardState = 4;
                        tbcWriteWizard.SelectedTab = tabFinish;
                        pgbRestore3.Value = 0;
                        pgbRestore3.Visible = false;
                        lblRestoreProgress3.Text = "% Complete";
                        lblRestoreProgress3.Visible = false;
                        lblRestoreProgress.Visible = false;
                        btnStop4.Enabled = false;
                    }
                    break;
                case 3:
                    if (m_bBackupComplete == false)
                    {
                        if (MessageBox.Show(this, "You have not backed up this mux.  It is recommended that you backup any mux before you clear it.  Do you wish to continue without backing up?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                        {
                            bMovingOn = false;

                        }
                    }
                    if (bMovingOn)
                    {
                        m_bStop = true;
                        // State 3 must be set before the tab changes. Setting SelectedTab raises
                        // tbcClearWizard_SelectedIndexChanged, which under state 2 would push the
                        // wizard back to the backup tab.
                        m_iClearWizardState = 3;
                        
                        // go back to the clear wizard
                        tbcClearWizard.SelectedTab = tabClearDevices;
                        
                        // The devices tab opens with its list hidden and only the search button
                        // showing.
                        lsvTransmitters.Visible = false;
                        btnClearSearch2.Visible = true;
                        pnlClearProgress2.Visible = false;
                    }
                    break;
                case 5:
                    if (m_bBackupComplete == false)
                    {
                        if (MessageBox.Show(this, "You have not backed up this mux.  It is recommended that you backup any mux before you add a channel registration to it.  Do you wish to continue without backing up?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                        {
                            bMovingOn = false;

                        }
                    }
                    if (bMovingOn)
                    {
                        m_bStop = true;
                        // The add wizard's state is also moved to 3 before its tab changes.
                        m_iAddWizardState = 3;
                        tbcAddWizard.SelectedTab = tabAddTrans3;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns to the previous tab of the owning wizard. For clear and add it also sets the
        /// search button caption back to Search, so the next press starts a search instead of
        /// stopping one.
        /// </summary>
        private void btnBackupBack1_Click(System.Object sender, System.EventArgs e)
        {
            switch (m_iFunction)
            {
                case 2:
                    tbcWriteWizard.SelectedTab = tabSelectFile;
                    break;
                case 3:
                    tbcClearWizard.SelectedTab = tabClearSelectMux;
                    btnClearStopSearch.Text = "Search";
                    break;
                case 5:
                    tbcAddWizard.SelectedTab = tabAddTrans1;
                    btnAddStopSearch1.Text = "Search";
                    break;
            }
        }

        /// <summary>
        /// Toggles the clear wizard's search button on its caption. A Stop caption means a search
        /// is treated as running, so the press raises m_bStop and asks the user to pick devices; a
        /// Search caption starts a new search.
        /// </summary>
        private void button2_Click(System.Object sender, System.EventArgs e)
        {
            if (btnClearStopSearch.Text == "Stop")
            {
                btnClearStopSearch.Text = "Search";
                m_bStop = true;
                lblClearMessage1.Text = "Search stopped by user.  Please select device(s) to clear.";
            }
            else
            {
                btnClearStopSearch.Text = "Stop";
                SearchForDevicesToClear();
            }
        }

        /// <summary>
        /// Keeps the clear wizard on the tab its m_iClearWizardState allows, by hiding the chosen
        /// page and selecting the allowed one. The code assumes pages 0, 1 and 2 are
        /// tabClearSelectMux, tabClearBackup and tabClearDevices, since it shows a page by index
        /// and then selects it by field. Setting SelectedTab here can raise this handler again.
        /// </summary>
        private void tbcClearWizard_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            switch (m_iClearWizardState)
            {
                case 1: // tab is clearing selectmux
                    // In state 1 only the select-mux tab is allowed, and no tab change at all
                    // while a run is in progress.
                    if (m_bInProgress || tbcClearWizard.SelectedTab != tabClearSelectMux)
                    {
                        tbcClearWizard.TabPages[tbcClearWizard.SelectedIndex].Hide();
                        tbcClearWizard.TabPages[0].Show();
                        tbcClearWizard.SelectedTab = tabClearSelectMux;
                    }
                    break;
                case 2: // tab is clearing Backup
                    // Under state 2 the selected-mux label is rebuilt on every tab change from
                    // m_iAddress and the checked row of lsvClearMuxes, so a row there must stay
                    // checked.
                    lblSelectedMux2.Text = m_iAddress + ": " + lsvClearMuxes.CheckedItems[0].SubItems[1].Text + " " + lsvClearMuxes.CheckedItems[0].SubItems[2].Text;
                    if (m_bInProgress)
                    {
                        tbcClearWizard.TabPages[tbcClearWizard.SelectedIndex].Hide();
                        tbcClearWizard.TabPages[1].Show();
                        tbcClearWizard.SelectedTab = tabClearBackup;
                    }
                    // The devices tab stays off-limits until the backup step moves the wizard to
                    // state 3.
                    if (tbcClearWizard.SelectedTab == tabClearDevices)
                    {
                        tbcClearWizard.TabPages[tbcClearWizard.SelectedIndex].Hide();
                        tbcClearWizard.TabPages[1].Show();
                        tbcClearWizard.SelectedTab = tabClearBackup;
                    }
                    break;
                case 3: // tab is Clear backup
                    if (m_bInProgress)
                    {
                        // While a run is in progress, leaving the devices tab is refused unless a
                        // stop was requested and the run is not paused. A paused run keeps the
                        // wizard on this tab even after a stop.
                        if (!m_bStop || m_bPause)
                        {
                            tbcClearWizard.TabPages[tbcClearWizard.SelectedIndex].Hide();
                            tbcClearWizard.TabPages[2].Show();
                            tbcClearWizard.SelectedTab = tabClearDevices;
                            return;
                        }
                    }
                    // Arriving on the devices tab resets it to a hidden list and a visible search
                    // button.
                    if (tbcClearWizard.SelectedTab == tabClearDevices)
                    {
                        lsvTransmitters.Visible = false;
                        btnClearSearch2.Visible = true;
                        pnlClearProgress2.Visible = false;
                    }
                    break;
                default:
                    return;
            }
        }
        #region BackupNext2
        /// <summary>
        /// Does the same job as btnBackupNext1_Click for the second backup panel, with the same
        /// warning when m_bBackupComplete is false; here the restore case also raises m_bStop.
        /// </summary>
        private void btnBackupNext2_Click(System.Object sender, System.EventArgs e)
        {
            bool bMovingOn = true;

            switch (m_iFunction)
            {
                case 2:
                    if (m_bBackupComplete == false)
                    {
                        if (MessageBox.Show(this, "You have not backed up this mux.  It is recommended that you backup any mux before you clear it.  Do you wish to continue without backing up?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                        {
                            bMovingOn = false;

                        }
                    }
                    if (bMovingOn)
                    {
                        m_bStop = true;
                        btnStop4.Text = "Pause";
                        m_iWriteWizardState = 4;
                        tbcWriteWizard.SelectedTab = tabFinish;
                        pgbRestore3.Value = 0;
                        pgbRestore3.Visible = false;
                        lblRestoreProgress3.Text = "% Complete";
                        lblRestoreProgress3.Visible = false;
                        lblRestoreProgress.Visible = false;
                        btnStop4.Enabled = false;
                    }
                    break;
                case 3:
                    if (m_bBackupComplete == false)
                    {
                        if (MessageBox.Show(this, "You have not backed up this mux.  It is recommended that you backup any mux before you restore to it.  Do you wish to continue without backing up?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                        {
                            bMovingOn = false;

                        }
                    }
                    if (bMovingOn)
                    {
                        m_bStop = true;
                        // As in btnBackupNext1_Click, state 3 is set before the tab changes so the
                        // tab handler lets the devices tab through.
                        m_iClearWizardState = 3;
                        // go back to the clear wizard
                        tbcClearWizard.SelectedTab = tabClearDevices;

                        lsvTransmitters.Visible = false;
                        btnClearSearch2.Visible = true;
                    }
                    break;
                case 5:
                    if (m_bBackupComplete == false)
                    {
                        if (MessageBox.Show(this, "You have not backed up this mux.  It is recommended that you backup any mux before you add a channel registration to it.  Do you wish to continue without backing up?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                        {
                            bMovingOn = false;

                        }
                    }
                    if (bMovingOn)
                    {
                        m_bStop = true;
                        m_iAddWizardState = 3;
                        tbcAddWizard.SelectedTab = tabAddTrans3;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Function 2 goes back to file selection. Clear and add swap from pnlBackup2 back to
        /// pnlBackup1 on their backup tab, moving pnlBackup1 there because it is shared; clear also
        /// empties lsvTransmitters.
        /// </summary>
        private void btnBackupBack2_Click(System.Object sender, System.EventArgs e)
        {
            switch (m_iFunction)
            {
                case 2:
                    tbcWriteWizard.SelectedTab = tabSelectFile;
                    break;
                case 3:
                    lsvTransmitters.Items.Clear();
                    pnlBackup1.Top = 0;
                    pnlBackup1.Left = 0;
                    pnlBackup1.Parent = this.tabClearBackup;
                    pnlBackup1.Visible = true;
                    pnlBackup2.Visible = false;
                    break;
                case 5:
                    pnlBackup1.Top = 0;
                    pnlBackup1.Left = 0;
                    pnlBackup1.Parent = this.tabAddTrans2;
                    pnlBackup1.Visible = true;
                    pnlBackup2.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// The write wizard's search button toggles on its caption. A stop re-enables
        /// lsvRestoreMuxes only when the search left at least one mux to pick, and a caption other
        /// than Stop or Search does nothing.
        /// </summary>
        private void btnStop1_Click(System.Object sender, System.EventArgs e)
        {
            if (btnStop1.Text == "Stop")
            {
                btnStop1.Text = "Search";
                m_bStop = true;
                if (lsvRestoreMuxes.Items.Count > 0)
                {
                    lsvRestoreMuxes.Enabled = true;
                }
            }
            else if (btnStop1.Text == "Search")
            {
                btnStop1.Text = "Stop";
                StartWriteWizard();
            }

        }

        private void btnBack1_Click(System.Object sender, System.EventArgs e)
        {
            // Going back restarts the write wizard through StartWriteWizard.
            StartWriteWizard();
        }
        #region StopWriteBackup
        /// <summary>
        /// Pause/Continue for the restore step: the caption says what the next press does, and
        /// m_bPause holds the current state.
        /// </summary>
        private void btnStop4_Click(System.Object sender, System.EventArgs e)
        {
            if (btnStop4.Text == "Pause")
            {
                btnStop4.Text = "Continue";
                m_bPause = true;
            }
            else
            {
                btnStop4.Text = "Pause";
                m_bPause = false;
            }
        }
        #endregion

        private void btnClearBack1_Click(System.Object sender, System.EventArgs e)
        {
            // Returns to the clear wizard's backup tab with both backup panels visible and the
            // transmitter list emptied.
            pnlBackup1.Top = 0;
            pnlBackup1.Left = 0;
            lsvTransmitters.Items.Clear();
            pnlBackup1.Parent = this.tabClearBackup;
            pnlBackup1.Visible = true;
            pnlBackup2.Visible = true;
            tbcClearWizard.SelectedTab = tabClearBackup;
        }

        /// <summary>
        /// Sends a command that removes one transmitter from the mux at m_iAddress. It returns 0 on
        /// success; 1 when the user declines, no reply comes, a stop was requested, or an exception
        /// is caught before a result is set; and 2 when CheckCommPort fails. strTransmitterID needs
        /// at least eight characters, since a shorter string makes Substring throw into the catch.
        /// </summary>
        public System.Int32 ClearTransmitter(string strTransmitterID)
        {
            int i, iRet = 1;
            int x, k;
            byte bytAddress = 0;
            byte bytID1 = 0;
            byte bytID2 = 0;
            byte bytID3 = 0;
            byte bytID4 = 0;
            string[] strArray = new string[4];

            try
            {
                iRet = 1;
                // As in ClearChannels, the prompt defaults to No, so pressing Enter declines.
                if (MessageBox.Show(this, "This will clear the specified transmitter from your mux.  All door alarms from the transmitter will not report.  Do not continue unless you have backed up your mux.  Do you wish to continue?", VersionInfo.m_strProgramTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {

                    this.Cursor = System.Windows.Forms.Cursors.AppStarting;
                    i = CheckCommPort();
                    if (i == 0)
                    {
                        bytAddress = (byte)m_iAddress;
                        // Each pair gets the &H prefix so Conversion.Val reads it as hexadecimal:
                        // an ID of 0A1B2C3D gives bytes 10, 27, 44 and 61.
                        strArray[0] = "&H" + strTransmitterID.Substring(0, 2);
                        strArray[1] = "&H" + strTransmitterID.Substring(2, 2);
                        strArray[2] = "&H" + strTransmitterID.Substring(4, 2);
                        strArray[3] = "&H" + strTransmitterID.Substring(6, 2);
                        bytID1 = (byte)(Conversion.Val(strArray[0]));
                        bytID2 = (byte)(Conversion.Val(strArray[1]));
                        bytID3 = (byte)(Conversion.Val(strArray[2]));
                        bytID4 = (byte)(Conversion.Val(strArray[3]));

                        // The frame has the same layout as the channel clear: two copies of
                        // character 22, the address, the fixed bytes 6, 138 and 21, then the four
                        // ID bytes and the checksum byte.
                        m_bytCkSum = 0;
                        m_strSend = "";
                        m_strSend += Strings.Chr(22);
                        m_strSend += Strings.Chr(22);
                        BuildMessage(bytAddress);
                        BuildMessage((byte)6);
                        BuildMessage((byte)138);
                        BuildMessage((byte)21);
                        BuildMessage(bytID1);
                        BuildMessage(bytID2);
                        BuildMessage(bytID3);
                        BuildMessage(bytID4);
                        // Same two's complement checksum as in ClearChannels: a low byte of 200
                        // gives 56, since 200 + 56 = 256.
                        m_bytCkSum = (short)(~(m_bytCkSum & 255) + 1);
                        m_bytCkSum &= 255;
                        BuildMessage((byte)m_bytCkSum);
                        m_strDeviceInput = "";
                        k = 0;
                        // Stop and pause are cleared before sending, so a flag left from an
                        // earlier run does not mark this clear as failed.
                        m_bStop = false;
                        m_bPause = false;
                        // This loop does not check m_bStop, so it ends only on a reply or after
                        // DEVICE_RETRY_COUNT + 1 sends. A stop raised during the sends still turns
                        // a reply into failure below.
                        while ((m_strDeviceInput == ""))
                        {
                            SendMessage();
                            // Gives up after DEVICE_RETRY_COUNT resends with no reply.
                            if (m_strDeviceInput == "" && k == DEVICE_RETRY_COUNT)
                            {
                                m_cAuditFile.Log("Comm Error during Clear Transmitter");
                                break;
                            }

                            k++;
                        }
                        if ((m_strDeviceInput == "") || (m_bStop))
                        {
                            m_cAuditFile.Log("Unsuccessful Clear Transmitter - " + strTransmitterID);
                            iRet = 1;
                        }
                        else
                        {
                            // Rows whose third column equals the upper-cased last eight characters
                            // of the ID are removed; the comparison is exact, so the list must
                            // hold IDs in upper case.
                            for (x = 0; x < lsvTransmitters.Items.Count; x++)
                            {
                                if (lsvTransmitters.Items[x].SubItems[2].Text == Strings.UCase(Strings.Right(strTransmitterID, 8)))
                                {
                                    // remove from listview
                                    lsvTransmitters.Items.RemoveAt(lsvTransmitters.Items[x].Index);
                                }
                            }
                            m_cAuditFile.Log("Successful Clear Transmitter - " + strTransmitterID);
                            iRet = 0;
                        }
                    }
                    else
                    {
                        iRet = 2;
                    }
                }
                else
                {
                    iRet = 1;
                }
                // Unless an exception is thrown, the cursor is restored and the port closed on
                // every path, including a declined prompt and a failed port check.
                this.Cursor = System.Windows.Forms.Cursors.Default;
                axMSComm1.PortOpen = false;
            }
            catch (System.Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                axMSComm1.PortOpen = false;
                if (ex.StackTrace.IndexOf("AxMSComm") == -1)
                {
                    MessageBox.Show("0x14: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
                }

            }
            return iRet;
        }

        /// <summary>
        /// While a run is in progress this raises a stop and records m_iClear 2. Otherwise it opens
        /// frmClearTrans centred over this form, disables this form and returns at once, because
        /// setting Visible does not wait for the form to close. m_iClear is therefore 0 while that
        /// form is still open.
        /// </summary>
        private void HandleClearTransmitter()
        {
            try
            {
                if (m_bInProgress)
                {
                    m_bStop = true;
                    m_bPause = false;
                    m_iClear = 2;
                }
                else
                {
                    frmClearTrans frmTrans = new frmClearTrans(this);
                    this.Enabled = false;
                    frmTrans.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                    // Centring example: with this form 800 wide at Left 100 and the dialog 400
                    // wide, Left becomes 100 + (800 - 400) / 2 = 300; Top is worked out the same
                    // way from the heights.
                    frmTrans.Left = this.Left + (this.Width - frmTrans.Width) / 2;
                    frmTrans.Top = this.Top + (this.Height - frmTrans.Height) / 2;
                    frmTrans.Owner = this;
                    frmTrans.Visible = true;

                    m_iClear = 0;
                }
            }
            catch (System.Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("0x14: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
            }

        }

        private void btnClearTransmitter1_Click(System.Object sender, System.EventArgs e)
        {
            HandleClearTransmitter();
        }

        private void lstBackup_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // Any selection change enables the backup button, including one that leaves nothing
            // selected.
            btnBackup2.Enabled = true;
        }

        private void lsvBackup2_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Backs up each checked mux of lsvBackup2 in list order, one BackupDevices call at a time
        /// on the UI thread. Back, Next and the list are disabled for the run, and this method does
        /// not enable them again.
        /// </summary>
        private void btnBackup2_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                m_iBackupWizardState = 2;
                int i = 0;
                // The checked count is read once. Each row takes its address from the first
                // column, read by Conversion.Val and cast to byte, and its unit name and part
                // number from the next two columns.
                int x = lsvBackup2.CheckedItems.Count;
                if (x != 0)
                {
                    btnBackupNext2.Enabled = false;
                    btnBackupBack2.Enabled = false;
                    lsvBackup2.Enabled = false;
                    for (i = 0; i < x; i++)
                    {
                        byte strAddress = (byte)Conversion.Val(lsvBackup2.CheckedItems[i].SubItems[0].Text);
                        string strUnitName = lsvBackup2.CheckedItems[i].SubItems[1].Text;
                        string strPartNum = lsvBackup2.CheckedItems[i].SubItems[2].Text;
                        BackupDevices(strAddress, m_strPartNum, strUnitName, strPartNum);


                    }

                }
                else
                {
                    lblBackupMessage2.Text = "Please select a mux to backup.";
                }

            }
            catch (System.Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("0x16: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
            }


        }
        #region Events
        #endregion
    }

}
