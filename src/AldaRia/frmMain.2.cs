using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

using AldaRia;
using libSelrotra;

namespace AldaRia
{
	/// <summary>
	/// Selrotra Wireless Device Tool<br/>
	/// <br/>
	/// This version of the tool works with the AX-WM8 family of wireless muxes and wireless hubs.
	/// </summary>
	public partial class frmMain : System.Windows.Forms.Form
	{
		private void _initPaths()
		{
			Directory.CreateDirectory(VersionInfo.docsPath());
			m_cAuditFile.SetFolder(VersionInfo.docsPath());
		}
		
		private void _clearCommPort()
		{
			// Runs the message loop until the control's input buffer is empty. This drops stale
			// bytes so the next reply is not mixed with an earlier one.
			do
			{
				Application.DoEvents();
			} while (axMSComm1.Input != null);
		}
		
		public void auditLine(string s)
		{
			m_cAuditFile.Log(s);
		}
		
		private bool AutoDetectFalcon()
		{
			bool functionReturnValue = false;
			
			// Tries COM1 to COM8 in turn. The first port that answers ":0000" with exactly 14
			// characters is left open, and the method returns true.
			for (short iCount = 1; iCount <= 8; iCount++)
			{
				try
				{
					if (axMSComm1.PortOpen)
					{
						axMSComm1.PortOpen = false;
					}
					
					axMSComm1.CommPort = iCount;
					//9600 baud, e-parity, 7 data bits, and 1 stop bu
					axMSComm1.Settings = "9600,E,7,1";
					
					axMSComm1.InputLen = 0; //Setting the InputLen property to 0 causes the Input property to ignore all commas in the bu
					
					try
					{
						//try to open the comm port
						axMSComm1.PortOpen = true;
					}
					catch
					{
						//failed, continue with another port
						continue;
					}
					
					axMSComm1.Output = ":0000" + Strings.Chr(13);
					// Waits a fixed 100 ms and then takes whatever has arrived. A slower device is
					// treated as absent.
					System.Threading.Thread.Sleep(100);
					m_strDeviceInput = "";
					m_strDeviceInput = m_strDeviceInput + axMSComm1.Input;
					if (m_strDeviceInput.Length == 14)
					{
						//Responded!
						functionReturnValue = true;
						break;
					}
					else
					{
						_clearCommPort();
					}
				}
				catch (Exception e)
				{
					//Modified 02/12/07
					if (e.StackTrace.IndexOf("AxMSComm") == -1)
					{
						MessageBox.Show("0x02: There was an error: " + e.Message, VersionInfo.m_strProgramTitle);
					}
				}
			}
			
			return functionReturnValue;
		}
		
		/// <summary>
		/// Reloads one stored setting into v. isModified becomes true if the value differs from
		/// what was held before, and an earlier true is never reset.
		/// </summary>
		private void _getAndCheckModifiedSetting(ref string v, string section, string name, ref bool isModified)
		{
			string prev = v;
			v = _loadSetting(section, name);
			isModified = isModified || v != prev;
		}

		/// <summary>
		/// Returns 0 when the port is usable and 1 when it is not. Every call reloads the comm
		/// settings and clears pending input, so each command starts with an empty buffer.
		/// </summary>
		private int CheckCommPort()
		{
			int functionReturnValue = 0;
			//0 is success, 1 is failure
			try
			{
				const string s = ",";
				
				bool changed = false;
				_getAndCheckModifiedSetting(ref m_strPort, "Comm", "Port", ref changed);
				_getAndCheckModifiedSetting(ref m_strBaud, "Comm", "Baud", ref changed);
				_getAndCheckModifiedSetting(ref m_strParity, "Comm", "Parity", ref changed);
				_getAndCheckModifiedSetting(ref m_strDataBits, "Comm", "DataBits", ref changed);
				_getAndCheckModifiedSetting(ref m_strStopBits, "Comm", "StopBits", ref changed);
				_getAndCheckModifiedSetting(ref m_strWaitTime, "Comm", "WaitTime", ref changed);

				// Settings only take effect when the port is opened, so a changed setting forces
				// the port to close and reopen with the new values.
				if (changed)
				{
					//need to close the comm port to force the settings to be
					//used next time the port is opened.
					if (axMSComm1.PortOpen)
						axMSComm1.PortOpen = false;
				}
				
				if (!axMSComm1.PortOpen)
				{
					axMSComm1.CommPort = (short) Conversion.Val(m_strPort);
					//set the com port
					axMSComm1.Settings = m_strBaud + s + m_strParity.Substring(0, 1) + s + m_strDataBits + s + m_strStopBits;
					//set the com port settings
					axMSComm1.InputLen = 0;
					//Setting the InputLen property to 0 causes the Input property to ignore all commas in the bu
					try
					{
						//try to open the comm port
						axMSComm1.PortOpen = true;
					}
					catch
					{
						//this should only happen when trying to use a serial port
						//that does not exist.  If the port is in use by another
						//program, we want to catch it right here
						//set the stop flag
						m_bStop = true;
						functionReturnValue = 1;
						MessageBox.Show(this, "The selected comm port is in use, or is not a valid comm port.  Please select another comm port.", VersionInfo.m_strProgramTitle);
					}
					
					// The wait time is read only when the port is opened, so it is not updated
					// while the port stays open.
					m_iWaitTime = (int) Conversion.Val(m_strWaitTime);
				}
				
				_clearCommPort();
			}
			catch (Exception exc)
			{
				//set the stop flag
				m_bStop = true;
				functionReturnValue = 1;
				//Modified 02/12/07
				if (exc.StackTrace.IndexOf("AxMSComm") == -1)
				{
					MessageBox.Show("0x02: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
				}
			}
			return functionReturnValue;
		}

		/// <summary>
		/// Appends one byte to the outgoing frame and adds it to the running checksum. Callers must
		/// reset m_strSend and m_bytCkSum before the first call and must add the sync bytes
		/// directly, so that those bytes stay out of the sum.
		/// </summary>
		private void BuildMessage(byte bytChar)
		{
			try
			{
				m_strSend = m_strSend + Strings.Chr(bytChar);
				//the send string
				m_bytCkSum += bytChar;
				//the check sum
			}
			catch (Exception exc)
			{
				MessageBox.Show("0x03: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		private void btnChkConn_Click(object sender, System.EventArgs e)
		{
			int i;
			string strTemp = "";
			try
			{
				lblDiagnosticsMessage.ForeColor = System.Drawing.Color.Black;
				//Reset stop flag
				m_bStop = false;
				if (CheckCommPort() == 0)
				{
					lblDiagnosticsMessage.Text = "Checking Connection";
					//check the current comm port
					m_bytCkSum = 0;
					//Clear the send buffer
					m_strSend = "";
					//Clear the checksum
					m_strSend = m_strSend + Strings.Chr(0x16);
					m_strSend = m_strSend + Strings.Chr(0x16);
					BuildMessage((byte) nudAddress.Value);
					BuildMessage(0x1);
					BuildMessage(0x80);
					// Two's-complement negation of the byte sum: the checksum is chosen so that
					// address, length, command and checksum add up to 0 modulo 256. Example: 5 +
					// 0x01 + 0x80 = 0x86, so the checksum is 0x7A. The two 0x16 sync bytes are
					// added to m_strSend directly and are not part of the sum.
					m_bytCkSum = (short) (~(m_bytCkSum & 0xFF) + 1);
					// Masks to one byte so that the cast to byte below keeps the value. Without
					// the mask, a zero sum gives ~0 + 1 = 0x100, which is then cut to 0 by this
					// line.
					m_bytCkSum = (short) (m_bytCkSum & 0xFF);
					BuildMessage((byte) m_bytCkSum);
					//now reset the string that listens for the device input
					m_strDeviceInput = "";
					//check for failed connection
					i = 0;
					while (m_strDeviceInput == "")
					{
						SendMessage();
						if (m_bStop || i == 3)
							break;
						i += 1;
					}
					// Only 6- and 10-character replies are treated as possible acknowledgements.
					// An empty reply, after the first try and three retries, or a reply of any
					// other length falls through to "did not respond".
					if (m_strDeviceInput.Length == 6 || m_strDeviceInput.Length == 10)
					{
						// A valid reply must start with two 0x16 sync bytes and then echo the
						// queried address. The fourth byte must be 1 or 5. Any other 6- or
						// 10-character reply counts as no response.
						if (Conversion.Hex(Strings.Asc(m_strDeviceInput[0])) == "16" && Conversion.Hex(Strings.Asc(m_strDeviceInput[1])) == "16" && (decimal) Conversion.Int(Strings.Asc(m_strDeviceInput[2])) == nudAddress.Value && (Conversion.Hex(Strings.Asc(m_strDeviceInput[3])) == "1" || Conversion.Hex(Strings.Asc(m_strDeviceInput[3])) == "5"))
							strTemp = "Device responded - good connection";
						else
							strTemp = "Device did not respond.";
					}
					else
					{
						strTemp = "Device did not respond.";
					}
					lblDiagnosticsMessage.Text = "Connection Checked";
					
					lsvDiagnostics.Items.Insert(0, nudAddress.Value.ToString());
					lsvDiagnostics.Items[0].SubItems.Add(strTemp);
				
					axMSComm1.PortOpen = false;
				}
			}
			catch (Exception exc)
			{
				//Modified 02/12/07
				if (exc.StackTrace.IndexOf("AxMSComm") == -1)
				{
					MessageBox.Show("0x04: There was an error: " + exc.Message, "Contoso Backup Utility");
				}
			}
		}
		
		/// <summary>
		/// Writes the stored channel record in m_stcDeviceInfo to the given channel. Returns 0 once
		/// any reply arrives, or 1 on a port failure or when stopped with no reply. An exception
		/// also returns 0.
		/// </summary>
		int SendWriteDevice(byte bytAddress, byte bytChannelHigh, byte bytChannelLow)
		{
			int functionReturnValue = 0;
			//0 is success, 1 is failure
			int i;
			try
			{
				if (CheckCommPort() == 0)
				{
					//check the current comm port
					m_bytCkSum = 0;
					//Clear the send buffer
					m_strSend = "";
					//Clear the checksum
					m_strSend = m_strSend + Strings.Chr(0x16);
					m_strSend = m_strSend + Strings.Chr(0x16);
					BuildMessage(bytAddress);
					BuildMessage(0x12);
					BuildMessage(0x8A);
					BuildMessage(0x11);
					BuildMessage(bytChannelHigh);
					BuildMessage(bytChannelLow);
					BuildMessage(m_stcDeviceInfo.bytChannelStatus);
					BuildMessage(m_stcDeviceInfo.bytDeviceID);
					BuildMessage(m_stcDeviceInfo.bytTransIDHigh);
					BuildMessage(m_stcDeviceInfo.bytTransIDMid);
					BuildMessage(m_stcDeviceInfo.bytTransIDLo);
					BuildMessage(m_stcDeviceInfo.bytProdTypeID);
					BuildMessage(m_stcDeviceInfo.bytStatus1);
					BuildMessage(m_stcDeviceInfo.bytStatus0);
					BuildMessage(m_stcDeviceInfo.bytOldDevStatus1);
					BuildMessage(m_stcDeviceInfo.bytOldDevStatus0);
					BuildMessage(m_stcDeviceInfo.bytCiftHi);
					BuildMessage(m_stcDeviceInfo.bytCiftLo);
					BuildMessage(m_stcDeviceInfo.bytLowBattHi);
					BuildMessage(m_stcDeviceInfo.bytLowBattLo);
					m_bytCkSum = (short) (~(m_bytCkSum & 0xFF) + 1);
					m_bytCkSum = (short) (m_bytCkSum & 0xFF);
					BuildMessage((byte) m_bytCkSum);
					//now reset the string that listens for the device input
					m_strDeviceInput = "";
					i = 0;
					// Resends until a reply arrives or Stop is pressed. Reaching
					// DEVICE_RETRY_COUNT only shows a warning and does not end the loop. A failure
					// is returned only when the loop ends with no input.
					while (m_strDeviceInput == "")
					{
						SendMessage();
						if (m_bStop)
							break;
						if (i == DEVICE_RETRY_COUNT)
						{
							m_cAuditFile.Log("Comm Error during Restore");
							lblRestoreMessage4.ForeColor = System.Drawing.Color.Red;
							lblRestoreMessage4.Text = "There is a problem communicating with the device.  Please check all connections.";
						}
						i++;
					}
					lblRestoreMessage4.ForeColor = System.Drawing.Color.Black;
					if (m_strDeviceInput == "")
						functionReturnValue = 1;
				}
				else
				{
					functionReturnValue = 1;
				}
			}
			catch (Exception exc)
			{
				//Modified 02/12/07
				if (exc.StackTrace.IndexOf("AxMSComm") == -1)
				{
					MessageBox.Show("0x05: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
				}
			}
			return functionReturnValue;
		}
		
		/// <summary>
		/// Sends one channel-read request without waiting or retrying. The caller checks
		/// m_strDeviceInput for the reply.
		/// </summary>
		private void SendReadDevice(byte bytAddress, int iChannelNum)
		{
			try
			{
				if (CheckCommPort() == 0)
				{
					//check the current comm port
					m_bytCkSum = 0;
					//Clear the send buffer
					m_strSend = "";
					//Clear the checksum
					byte bytChannelHigh = (byte) ((iChannelNum & 0xFF00) >> 8);
					byte bytChannelLow = (byte) (iChannelNum & 0xFF);
					m_strSend = m_strSend + Strings.Chr(0x16);
					m_strSend = m_strSend + Strings.Chr(0x16);
					BuildMessage(bytAddress);
					BuildMessage(0x4);
					BuildMessage(0x8A);
					BuildMessage(0x10);
					BuildMessage(bytChannelHigh);
					BuildMessage(bytChannelLow);
					m_bytCkSum = (short) (~(m_bytCkSum & 0xFF) + 1);
					m_bytCkSum = (short) (m_bytCkSum & 0xFF);
					BuildMessage((byte) m_bytCkSum);
					SendMessage();
				}
			}
			catch (Exception exc)
			{
				//Modified 02/12/07
				if (exc.StackTrace.IndexOf("AxMSComm") == -1)
				{
					MessageBox.Show("0x06: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
				}
			}
		}
		
		//Sub routines
		private void SearchForDevicesToBackup()
		{
			int i, j, k;
			string strPart = "";
			string strSerial = "";
			string strMfg = "";
			string strVersion = "";
			try
			{
				this.Cursor = System.Windows.Forms.Cursors.AppStarting;
				//hour glass
				pnlBackup1.Visible = false;
				pnlBackup2.Top = 0;
				pnlBackup2.Left = 0;
				lsvBackup2.Items.Clear();
				pnlBackup2.Visible = true;
				//Reset stop flag
				m_bStop = false;
				lblBackupFile.Text = "";
				lblBackupDevice.Text = "";
				pnlBackupProgress1.Visible = false;

				mnuSetup.Enabled = false;
				mnuActions.Enabled = false;
				
				pgbBackup.Minimum = 0;
				pgbBackup.Maximum = NUM_ADDRESSES;
				
				//check the current comm port
				if (CheckCommPort() == 0)
				{
					j = 0;
					//show the progress bar frame
					pnlBackupProgress1.Visible = true;
					
					//Show the device address numbers for all devices that have wireless muxes installed
					for (i = 1; i <= NUM_ADDRESSES; i++)
					{
						pgbBackup.Value = i;
						// Integer percentage of addresses scanned. Example: with 32 addresses,
						// address 8 shows 25%.
						k = (i * 100) / NUM_ADDRESSES;
						lblBackupProgress.Text = k + "% Complete"; 
						
						if (m_bStop)
							break;
						lblBackupMessage2.Text = "Searching for Wireless Muxes - Please Wait.  Reading Device # " + i;
						
						// Address 22 is never queried.
						if (i != 22)
						{
							// 22 is an unknown device and should not be used.
							switch (IsWirelessDevice((byte) i, ref strPart, ref strSerial, ref strMfg, ref strVersion))
							{
								case 0:
									//Device was no responsive
									break;
								case 1:
									//Device is responsive and is a wireless mux
									lsvBackup2.Items.Add(i.ToString());
									lsvBackup2.Items[j].SubItems.Add("Wireless Mux");
									lsvBackup2.Items[j].SubItems.Add(strSerial);
									lsvBackup2.Items[j].SubItems.Add(strVersion);
									lsvBackup2.Items[j].ForeColor = System.Drawing.Color.Black;
									j++;
									break;
								case 2:
									//Device is responsive and is a wireless mux but is down rev from 1.35
									lsvBackup2.Items.Add(i.ToString());
									lsvBackup2.Items[j].SubItems.Add("Wireless Mux");
									lsvBackup2.Items[j].SubItems.Add(strSerial);
									lsvBackup2.Items[j].SubItems.Add(strVersion);
									lsvBackup2.Items[j].ForeColor = System.Drawing.Color.Red;
									j++;
									break;
							}
						}
					}
					
					//Let the user select the wireless mux or hubs that need to be backed up
					if (lsvBackup2.Items.Count != 0)
					{
						btnBackup2.Top = 184;
						btnBackup2.Left = 120;
						btnBackup2.Visible = true;
						btnBackup2.Enabled = false;
						lsvBackup2.Enabled = true;
						lblBackupMessage2.Text = "Select Wireless Muxes to backup, then click on the Backup button.";
					}
					else
					{
						lblBackupMessage2.ForeColor = System.Drawing.Color.Red;
						lblBackupMessage2.Text = "No Wireless Muxes were found.  Please make sure the mux is connected to the computer and is powered up.";
					}
					
					this.Cursor = System.Windows.Forms.Cursors.Default;
					//normal cursor
				}
				else
				{
					this.Cursor = System.Windows.Forms.Cursors.Default;
					//normal cursor
					lblBackupMessage2.Text = "Communications Port error.";
				}
				mnuSetup.Enabled = true;
				mnuActions.Enabled = true;
			}
			catch (Exception exc)
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
				//normal cursor
				MessageBox.Show("0x07: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		private void SearchForDevicesToClear()
		{
			int i, j, k;
			string strPart = "";
			string strSerial = "";
			string strMfg = "";
			string strVersion = "";

			try
			{
				m_bInProgress = true;
				//Reset stop flag
				m_bStop = false;
				this.Cursor = System.Windows.Forms.Cursors.AppStarting;
				//hour glass
				lsvClearMuxes.Items.Clear();
				btnClearNext1.Enabled = false;
				btnClearBack1.Enabled = false;
				btnCancelClear1.Enabled = true;
				btnClearStopSearch.Enabled = true;
				lsvClearMuxes.Enabled = false;
				pnlClearProgress1.Visible = false;
				lblClearMessage1.ForeColor = System.Drawing.Color.Black;

				mnuSetup.Enabled = false;
				mnuActions.Enabled = false;
				
				pgbClear1.Minimum = 0;
				pgbClear1.Maximum = NUM_ADDRESSES;

				j = 0;
				//check the current comm port
				if (CheckCommPort() == 0)
				{
					//show the progress bar frame
					pnlClearProgress1.Visible = true;
					
					//Show the device address numbers for all devices that have wireless muxes installed
					for (i = 1; i <= NUM_ADDRESSES; i++)
					{
						pgbClear1.Value = i;
						k = (i * 100) / NUM_ADDRESSES;
						lblClearProgressComplete1.Text = k + "% Complete";
						if (m_bStop)
							break;
						lblClearMessage1.Text = "Searching for Wireless Muxes - Please Wait.  Reading Device # " + i;
						if (i != 22)
						{
							// 22 is an unknown device and should not be used.
							switch (IsWirelessDevice((byte) i, ref strPart, ref strSerial, ref strMfg, ref strVersion))
							{
								case 0:
									//Device was not responsive
									break;
								case 1:
									//Device is responsive and is a wireless mux
									lsvClearMuxes.Items.Add(i.ToString());
									lsvClearMuxes.Items[j].SubItems.Add("Wireless Mux");
									lsvClearMuxes.Items[j].SubItems.Add(strSerial);
									lsvClearMuxes.Items[j].SubItems.Add(strVersion);
									lsvClearMuxes.Items[j].ForeColor = System.Drawing.Color.Black;
									j++;
									break;
								case 2:
									//Device is responsive and is a wireless mux but is down rev from 1.35
									lsvClearMuxes.Items.Add(i.ToString());
									lsvClearMuxes.Items[j].SubItems.Add("Wireless Mux");
									lsvClearMuxes.Items[j].SubItems.Add(strSerial);
									lsvClearMuxes.Items[j].SubItems.Add(strVersion);
									lsvClearMuxes.Items[j].ForeColor = System.Drawing.Color.Red;
									j++;
									break;
							}
						}
					}
					
					//Let the user select the wireless mux or hubs that need to be cleared
					if (lsvClearMuxes.Items.Count != 0)
					{
						btnClearNext1.Enabled = false;
						btnClearBack1.Enabled = false;
						btnCancelClear1.Enabled = true;
						lsvClearMuxes.Enabled = true;
						lblClearMessage1.Text = "Select Wireless Muxes to clear, then click on the Next button.";
					}
					else
					{
						lblClearMessage1.ForeColor = System.Drawing.Color.Red;
						lblClearMessage1.Text = "No Wireless Muxes were found.  Please make sure the mux is connected to the computer and is powered up.";
					}
					
				}
				else
				{
					lblClearMessage1.Text = "Communications Port error.";
				}
				this.Cursor = System.Windows.Forms.Cursors.Default;
				//normal cursor
				btnClearStopSearch.Text = "Search";
				m_bInProgress = false;
				m_bStop = false;
				mnuSetup.Enabled = true;
				mnuActions.Enabled = true;
			}
			catch (Exception exc)
			{
				m_bInProgress = false;
				m_bStop = false;
				this.Cursor = System.Windows.Forms.Cursors.Default;
				//normal cursor
				MessageBox.Show("0x1A: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}

		private void BackupDevices(byte bytAddress, string strPart, string strDeviceType, string strSerialNum)
		{
			int i;
			int j;
			int k;
			int l;
			int m;
			int n;
			string strCheck = "";
			string strDevChk = "";
			string strPartial = "";
			string strTransID = "";
			string strTemp = "";
			try
			{
				// The .DORLERA and .wdp writers are not closed if an exception is thrown, and in that
				// case the menus also stay disabled.
				m_cAuditFile.Log("Backup Begun");
				m_bInProgress = true;
				m_bBackupComplete = false;

				btnBackup2.Visible = false;
				btnBackupStop2.Enabled = true;
				btnBackupStop2.Visible = true;
				btnBackupStop2.Text = "Pause";
				
				pnlBackup1.Visible = false;
				pnlBackup2.Top = 0;
				pnlBackup2.Left = 0;
				pnlBackup2.Visible = true;
				lsvBackup2.Visible = false;
				lsvBackup1.Visible = true;
				lsvBackup1.Items.Clear();
				mnuSetup.Enabled = false;
				mnuActions.Enabled = false;
				
				n = 0;
				this.Cursor = System.Windows.Forms.Cursors.AppStarting;
				//hour glass

				//Reset stop flag
				m_bStop = false;
				m_bPause = false;
				DateTime dt = DateTime.Now;
				m_strBackupFileName = strDeviceType + " " + strSerialNum + " - " + dt.ToString("MM-dd-yy HHmmss") + ".DORLERA";
				lblBackupLocation.Text = VersionInfo.docsPath();
				lblBackupFile.Text = m_strBackupFileName;
				lblBackupDevice.Text = strDeviceType + " - " + strSerialNum;
				pnlBackupInfo2.Visible = true;
				if (!Directory.Exists(VersionInfo.docsPath()))
				{
					Directory.CreateDirectory(VersionInfo.docsPath());
				}
				
				//Prep the .DORLERA file for writing
				string dorleraPath = StrUtils.joinPath(VersionInfo.docsPath(), m_strBackupFileName);
				// The first line of the .DORLERA file names the device. Each following line holds the
				// record for one channel.
				StreamWriter dorlera = new StreamWriter(dorleraPath, false, Encoding.UTF8, 1024);
				m_cAuditFile.Log("Created File: "+dorleraPath);
				dorlera.WriteLine(strDeviceType + " " + strSerialNum);
				
				//Create a .wdp file for print-outs
				string wdpPath = StrUtils.joinPath(VersionInfo.docsPath(), m_strPrintFile);
				System.IO.StreamWriter wdpWrite = new System.IO.StreamWriter(wdpPath);
				wdpWrite.WriteLine("Device Backup " + dt.ToString("MM-dd-yy hh:mm:ss tt"));
				wdpWrite.WriteLine("");
				wdpWrite.WriteLine(wdpPath);
				wdpWrite.WriteLine("");
				wdpWrite.WriteLine(strDeviceType + " Serial Num: " + strSerialNum);
				wdpWrite.WriteLine("");
				wdpWrite.WriteLine("Addr  Chan  Trans ID");
				
				pgbBackup.Visible = true;
				lblBackupProgress.Visible = true;
				lblProgress.Visible = true;
				pgbBackup.Minimum = 0;
				pgbBackup.Maximum = NUM_DEVICES;
				
				//Loop through each channel # in the mux of hub
				for (i = 1; i <= NUM_DEVICES; i++)
				{
					pgbBackup.Value = i;
					j = (i * 100) / NUM_DEVICES;
					lblBackupProgress.Text = j + "% Complete";
					
					//Check to see if the user has clicked on Stop and exit if it has
					if (m_bStop)
						break;
					// Keeps the UI responsive while paused. Stop ends the pause, and the m_bStop
					// check after the read loop then ends the backup.
					while (m_bPause)
					{
						lblBackupMessage2.Text = "Backup Paused by user.  Please click on the Continue button to continue the backup.  Click on the Return to Main Menu button to exit.";
						Application.DoEvents();
						//Check to see if the user has clicked on Stop and exit the loop if it has
						if (m_bStop)
							break;
					}
					
					
					lblBackupMessage2.Text = "Backing up Wireless Mux # " + System.Convert.ToString(bytAddress) + " Channel #" + System.Convert.ToString(i);
					//Clear channel bu
					m_strDeviceInput = "";
					l = 0;
					// Keeps resending the read until exactly 23 characters arrive. After
					// DEVICE_RETRY_COUNT tries the error is shown, but the loop still continues,
					// so it only ends when a full reply arrives or when Stop sets m_bStop.
					while (m_strDeviceInput.Length != 23)
					{
						// Channel numbers are zero-based on the device, while the loop counts from
						// 1 for display.
						SendReadDevice(bytAddress, (i - 1));
						if (m_bStop)
							break;
						if (l == DEVICE_RETRY_COUNT)
						{
							//Comm Error during backup
							lblBackupMessage2.ForeColor = System.Drawing.Color.Red;
							m_cAuditFile.Log("Comm Error during Backup");
							lblBackupMessage2.Text = "There is a problem communicating with the device.  Please check all connections.";
						}
						l++;
					}
					lblBackupMessage2.ForeColor = System.Drawing.Color.Black;
					strTransID = "";
					strTemp = "";
					strPartial = "";
					strCheck = "";
					strDevChk = "";
					m = 0;
					byte[] bDevice = StrUtils.bytesFromString(m_strDeviceInput);
					foreach (char c in m_strDeviceInput)
					{
						// Reply characters at indexes 6 to 21 (16 bytes) form one channel record
						// in the .DORLERA file. Each byte is written as a decimal number followed by a
						// space.
						if (m > 5 && m < 22)
						{
							// Indexes 10 to 12 are the three transmitter-ID bytes. They are taken
							// from the byte array instead of the char value, so the bytes are
							// written exactly as StrUtils.bytesFromString converts them.
							if (m >= 10 && m <= 12)
							{
								strTemp += bDevice[m];
							}
							else
							{
								strTemp = strTemp + Conversion.Int(Strings.Asc(c));
							}
							strTemp = strTemp + " ";
						}
						if (m == 9)
						{
							//get device number
							strDevChk = strDevChk + Conversion.Int(Strings.Asc(c));
						}
						// Each ID byte becomes two hex digits, padded with a leading zero.
						// Example: bytes 0x0A, 0xB3, 0x05 give "0AB305".
						if (m >= 10 && m <= 12)
						{
							//get trans id(String)
							strCheck = Conversion.Hex(bDevice[m]);
							if (strCheck.Length == 1)
								strTransID = strTransID + "0";
							strTransID = strTransID + strCheck;
						}
						
						m++;
					}
					//added check so links don't include physical inputs set to F's
					if (strTransID != "FFFFFF" && strTransID != "")
					{
						strPartial = i.ToString();
						lsvBackup1.Items.Add(bytAddress.ToString());
						lsvBackup1.Items[n].SubItems.Add("" + i);
						// The listed ID is the device number from index 9 as a two-digit decimal,
						// followed by the six hex ID digits. Example: device 3 with ID 0AB305
						// gives "030AB305".
						lsvBackup1.Items[n].SubItems.Add(strDevChk.PadLeft(2, '0') + strTransID);
						n++;
						wdpWrite.Write(bytAddress.ToString());
						// Pads the address column to 7 characters and the channel column to 5, so
						// they line up under the "Addr  Chan  Trans ID" header.
						for (k = 0; k < (7-bytAddress.ToString().Length); k++)
						{
							wdpWrite.Write(" ");
						}
						wdpWrite.Write(strPartial);
						for (k = 0; k < (5-strPartial.Length); k++)
						{
							wdpWrite.Write(" ");
						}
						wdpWrite.WriteLine(strDevChk.PadLeft(2, '0') + strTransID);
					}
					dorlera.WriteLine(strTemp);//write to the .DORLERA file
				}
				//Loop again
				//Close the output file
				dorlera.Close();
				wdpWrite.Close();
				btnReadDevices.Enabled = true;
				this.Cursor = System.Windows.Forms.Cursors.Default;
				//normal cursor
				if (m_bStop)
				{
					m_cAuditFile.Log("!!!Backup Aborted by User!!!");
					lblBackupMessage2.Text = "Backup Aborted.";
					// A stopped backup removes the partial .DORLERA file so that no incomplete file is
					// left for a restore. The .wdp print file is kept.
					if (m_bInProgress)
					{
						string fPath = StrUtils.joinPath(VersionInfo.docsPath(), m_strBackupFileName);
						File.Delete(fPath);
					}
				}
				else
				{
					//Enable the show the operator the "next" button, which sends him to the next screen
					btnBackupPrint.Top = 184;
					btnBackupPrint.Left = 120;
					btnBackupPrint.Visible = true;
					btnBackupPrint.Enabled = true;
					m_bBackupComplete = true;
					btnBackupStop2.Enabled = false;
					m_cAuditFile.Log("Backup Completed");
					lblBackupMessage2.Text = "Backup Complete.";
					lblBackupProgress.Text= "100% Complete";
				}
				// When this backup runs as part of a restore, clear or add wizard, this advances
				// that wizard's state so it can continue after the backup.
				switch (m_iFunction)
				{
					case 2://restore
						m_iWriteWizardState = 4;
						btnBackupNext2.Enabled = true;
						btnBackupBack2.Enabled = true;
						break;
					case 3://clear
						m_iClearWizardState = 3;
						btnBackupNext2.Enabled = true;
						btnBackupBack2.Enabled = true;
						break;
					case 5://add
						btnBackupNext2.Enabled = true;
						btnBackupBack2.Enabled = true;
						m_iAddWizardState = 3;
						break;
				}
				m_bInProgress = false;
				m_bStop = false;
				btnReadDevices.Enabled = true;
				btnChkConn.Enabled = true;
				btnCheckSingle.Enabled = true;
				btnClearDevices.Enabled = true;
				btnStop.Enabled = false;
				mnuSetup.Enabled = true;
				mnuActions.Enabled = true;
				if (axMSComm1.PortOpen)
					axMSComm1.PortOpen = false;
			}
			catch (Exception exc)
			{
				m_cAuditFile.Log("Exception during Backup " + exc.Message);
				this.Cursor = System.Windows.Forms.Cursors.Default;
				//normal cursor
				MessageBox.Show("0x08: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
			}
		}
		
		private void btnReadDevices_Click(object sender, System.EventArgs e)
		{
			tbcBackupWizard.Top = 0;
			tbcBackupWizard.Left = 0;
			//Reset the wizard for another new backup
			pnlBackup2.Parent = tabBackupMuxes;
			btnBackupNext2.Visible = false;
			btnBackupBack2.Visible = false;
			btnBackup2.Visible = false;
			btnBackupStop2.Enabled = true;
			btnBackupStop2.Visible = true;
			btnBackupStop2.Text = "Stop";
			btnBackupPrint.Visible = false;
			btnBackupPrint.Enabled = false;
			m_bPause = false;
			m_iFunction = 1;
			m_iBackupWizardState = 1;
			lsvBackup2.Enabled = false;
			
			//Check the operator's device
			pnlBackupInfo2.Visible = false;
			lblBackupMessage2.ForeColor = System.Drawing.Color.Black;
			pnlMainMenu.Visible = false;
			lsvBackup1.Visible = false;
			lsvBackup2.Visible = true;
			tbcBackupWizard.Show();
			this.SearchForDevicesToBackup();
		}
		
		private void btnCheckSingle_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (CheckCommPort() == 0)
				{
					int i;
					byte bytAdd;
					byte bytChanHi;
					byte bytChanLo;
					
					//check the current comm port
					string strTemp = "";
					string strDecimal = "";
					m_bytCkSum = 0; //Clear the send buffer
					m_strSend = ""; //Clear the checksum
					bytAdd = (byte) nudAddress.Value;
					// Same big-endian split as SendReadDevice. Values above 65535 cannot be sent.
					bytChanHi = (byte)(((int)nudChannel.Value & 0xFF00) >> 8);
					bytChanLo = (byte) ((int)nudChannel.Value & 0xFF);
					m_strSend = m_strSend + Strings.Chr(0x16);
					m_strSend = m_strSend + Strings.Chr(0x16);
					BuildMessage(bytAdd);
					BuildMessage(0x4);
					BuildMessage(0x8A);
					BuildMessage(0x10);
					BuildMessage(bytChanHi);
					BuildMessage(bytChanLo);
					m_bytCkSum = (short) (~(m_bytCkSum & 0xFF) + 1);
					m_bytCkSum = (short) (m_bytCkSum & 0xFF);
					BuildMessage((byte) m_bytCkSum);
					//now reset the string that listens for the device input
					m_strDeviceInput = "";
					i = 0;
					// A stop left over from an earlier search must not cut the retries short.
					m_bStop = false;
					while (m_strDeviceInput == "")
					{
						SendMessage();
						if (m_bStop || i == DEVICE_RETRY_COUNT)
							break;
						i++;
					}
					if (m_strDeviceInput != "")
					{
						foreach (char j in m_strDeviceInput)
						{
							strTemp = strTemp + Conversion.Hex(Strings.Asc(j));
							strTemp = strTemp + " ";
							strDecimal = strDecimal + Conversion.Int(Strings.Asc(j));
							strDecimal = strDecimal + " ";
						}
						
						lsvDiagnostics.Items.Insert(0, strTemp);
						// Inserted after the hex line so that the decimal line appears above it.
						lsvDiagnostics.Items.Insert(0, strDecimal);
					}
					else
					{
						lsvDiagnostics.Items.Insert(0, "Device did not respond.");
					}
				}
			}
			catch (Exception exc)
			{
				//Modified 02/12/07
				if (exc.StackTrace.IndexOf("AxMSComm") == -1)
				{
					MessageBox.Show("0x09: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
				}
			}
		}
		
		private void button1_Click(object sender, System.EventArgs e)
		{
			lsvDiagnostics.Items.Clear();
		}
		
		private void btnStop_Click(object sender, System.EventArgs e)
		{
			m_bStop = true;
		}
		
		private void btnWriteDevices_Click(object sender, System.EventArgs e)
		{
			m_iFunction = 2;
			//Reset the wizard for another new Restore
			lblRestoreFile1.Text = "";
			lblRestoreDevice1.Text = "";
			btnStop1.Text = "Stop";
			pgbRestore3.Value = 0;
			pgbRestore3.Visible = false;
			lblRestoreProgress3.Text = "% Complete";
			lblRestoreProgress3.Visible = false;
			lblRestoreProgress.Visible = false;
			lblRestoreFile2.Text = "";
			lblDevice.Text = "";
			lblRestoreMessage4.Text = "Click on the Begin Restore button to download the file to the device.";
			
			lsvBackup2.Enabled = false;
			m_bBackupComplete = false;
			pnlMainMenu.Visible = false;
			StartWriteWizard();
		}

		public int IsWirelessDevice(byte bytAddress, ref string strPart, ref string strSerial, ref string strMfg, ref string strVersion)
		{
			int i;
			int functionReturnValue = 0;
			//0 = No Mux, No response
			//1 = Mux has a Version above 1.35
			//2 = Mux has a Version below 1.35
			try
			{
				if (CheckCommPort() == 0)
				{
					//check the current comm port
					m_bytCkSum = 0; //Clear the send buffer
					m_strSend = ""; //Clear the checksum
					m_strSend = m_strSend + Strings.Chr(0x16);
					m_strSend = m_strSend + Strings.Chr(0x16);
					BuildMessage(bytAddress);
					BuildMessage(0x1);
					BuildMessage(0x89);
					//Checksum is calculated one's inverse plus 1
					m_bytCkSum = (short) (~(m_bytCkSum & 0xFF) + 1);
					m_bytCkSum = (short) (m_bytCkSum & 0xFF);
					BuildMessage((byte) m_bytCkSum);
					//now reset the string that listens for the device input
					m_strDeviceInput = "";
					i = 0;
					// Retries up to three times until the identification reply is at least
					// GMSN_LENGTH characters long. A short reply after the last try is still
					// parsed, and Strings.Mid then returns shorter strings or empty strings.
					while (m_strDeviceInput == "" || m_strDeviceInput.Length < GMSN_LENGTH)
					{
						SendMessage();
						if (m_bStop || i == 3)
							break;
						i++;
					}
					// Strings.Mid is 1-based. The part number is taken from characters 6 to 20,
					// the version from 21 to 25, and the serial number from 38 to 45. The mfg
					// field, characters 41 to 46, overlaps the serial number.
					strPart = Strings.Mid(m_strDeviceInput, 6, 15);
					strSerial = Strings.Mid(m_strDeviceInput, 38, 8);
					strMfg = Strings.Mid(m_strDeviceInput, 41, 6);
					strVersion = Strings.Mid(m_strDeviceInput, 21, 5);
					m_strPartNum = strPart;
					// Only devices whose part number contains "AX-WM" count as wireless muxes.
					// Version 1.35 splits them into code 1 (1.35 or above) and code 2 (below
					// 1.35). Any other responder returns 0.
					if (strPart.IndexOf("AX-WM") >= 0 && Conversion.Val(strVersion) >= 1.35)
					{
						DateTime dt = DateTime.Now;
						m_strBackupFileName = strPart + strSerial + " - " + dt.ToString("MM-dd-yy HHmmss") + ".DORLERA";
						functionReturnValue = 1;
					}
					else if (strPart.IndexOf("AX-WM") >= 0 && Conversion.Val(strVersion) < 1.35)
					{
						functionReturnValue = 2;
					}
				}
				else
				{
					// A comm-port failure returns 0, the same code as no response.
					functionReturnValue = 0;
				}
			}
			catch (Exception exc)
			{
				//Modified 02/12/07
				if (exc.StackTrace.IndexOf("AxMSComm") == -1)
				{
					MessageBox.Show("0x0B: There was an error: " + exc.Message, VersionInfo.m_strProgramTitle);
				}
			}
			
			return functionReturnValue;
		}
		
		private void btnCancel2_Click(object sender, System.EventArgs e)
		{
			m_bStop = true;
			tbcWriteWizard.Hide();
			pnlMainMenu.Visible = true;
		}
	}
}
