/*
 * These handlers drive the main form's wizards: the Add Channel Registrations wizard, the menu
 * commands that switch between wizards, the hover-image swaps on the menu buttons, and numeric or
 * text sorting of list view columns. Each menu handler hides every other wizard's tab control,
 * shows its own, and records which wizard is active in m_iFunction. Adding a transmitter depends
 * on state set in an earlier order: m_iAddress comes from the mux picked in step 1, and
 * m_astrChannelIDs is filled by memGetAllChannels. btnAddTransmitterNow_Click then checks the
 * channel table, writes the record and updates the table. The static m_bStop flag is shared by the
 * Stop and Cancel buttons and by the loops that talk to the mux, which poll it to end early.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using libSelrotra;

namespace AldaRia
{
	public partial class frmMain : System.Windows.Forms.Form
	{

		#region Variables
		
		private static System.Windows.Forms.Timer Timer1 = new System.Windows.Forms.Timer();
		
		/// <summary>
		/// Set by the Stop and Cancel buttons; the add write loop and the channel read loop poll it
		/// to end early, and memGetAllChannels resets it before and after reading.
		/// </summary>
		private static bool	m_bStop			 = false;
		private static bool m_bPause		 = false;
		/// <summary>
		/// True only while memGetAllChannels is reading channels; it is cleared when that read
		/// ends, even after an exception, and by the item-check error handler.
		/// </summary>
		private static bool m_bInProgress	 = false;
		private static bool m_bBackupComplete= false;
		private static bool m_bClearComplete = true;
		private static bool m_bSelectAll	 = false;
		
		private static int	m_iClear	 = 0;

		private const int	NUM_ADDRESSES		= 32;	// highest mux address searched
		private const int	NUM_DEVICES			= 300;	// channels per mux
		/// <summary>
		/// In memGetAllChannels, reaching this count logs and shows the communication warning once,
		/// but the read keeps retrying until a full reply arrives or the user stops.
		/// </summary>
		private const int	DEVICE_RETRY_COUNT	= 3;
		private const int	GMSN_LENGTH			= 47;	// shortest identification reply
		private const string KEY				= "Application";

		/// <summary>
		/// One channel record after the channel number, in the order SendWriteDevice sends it.
		/// </summary>
		private struct DeviceInfo
		{
			public byte bytChannelStatus;
			/// <summary>
			/// The add wizard fills this field and the next three from the eight-character
			/// transmitter ID, one byte per character pair, so "A1B2C3D4" gives A1, B2, C3 and D4;
			/// every other field is set to 0.
			/// </summary>
			public byte bytDeviceID;
			public byte bytTransIDHigh;
			public byte bytTransIDMid;
			public byte bytTransIDLo;
			public byte bytProdTypeID;
			public byte bytStatus1;
			public byte bytStatus0;
			public byte bytOldDevStatus1;
			public byte bytOldDevStatus0;
			public byte bytCiftHi;
			public byte bytCiftLo;
			public byte bytLowBattHi;
			public byte bytLowBattLo;
		}

		/// <summary>
		/// Filled by btnAddTransmitterNow_Click before the write loop, so it must be complete
		/// before SendWriteDevice is first called.
		/// </summary>
		private DeviceInfo	m_stcDeviceInfo;
		private short		m_bytCkSum;
		private string		m_strSend			= "";
		/// <summary>
		/// Reply text of the last device read; memGetAllChannels empties it before each channel and
		/// accepts a reply only when it is exactly 23 characters long.
		/// </summary>
		private string		m_strDeviceInput	= "";

		/// <summary>
		/// Active wizard as set by the menu handlers: 1 backup, 2 restore, 3 clear, 4 diagnostics,
		/// 5 add.
		/// </summary>
		private int	m_iFunction;
		/// <summary>
		/// Mux address chosen in step 1 of the add wizard, taken from the first column of the
		/// checked list item; every write in step 2 goes to it.
		/// </summary>
		private int	m_iAddress;
		private int	m_iWriteWizardState;
		private int	m_iClearWizardState;
		private int	m_iAddWizardState;
		private int	m_iBackupWizardState;
		private int	m_iTransIDLen;
		private int	m_iWaitTime;

		private string	m_strPort;
		private string	m_strBaud;
		private string	m_strParity;
		private string	m_strDataBits;
		private string	m_strStopBits;
		private string	m_strWaitTime;
		private string	m_strPartNum			= "";
		private string	m_strBackupFileName		= "";
		private string	m_strRestoreFileName	= "";
		private string	m_strPrintFile			= "RX900UT.wdp";

		/// <summary>
		/// One shared holder for a button's normal image while its hover image shows, so it
		/// remembers only one button at a time.
		/// </summary>
		private PictureBox	m_picTemp		= new PictureBox();
		private AuditFile	m_cAuditFile	= new AuditFile();
		private ComPort		axMSComm1		= new ComPort();
		
		#endregion
		#region Constructor, Dispose, & Main

		public frmMain()
		{
			InitializeComponent();
			_initPaths();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[STAThread]
		static void Main()
		{
			frmMain frm = new frmMain();
			// The window is created here, so that Load runs when Run shows the form: under Mono a
			// form disabled in a Load raised while its window is created (pingComPorts on the
			// first start) never takes input again once it is enabled.
			IntPtr handle = frm.Handle;
			Application.Run(frm);
		}
		
		#region Add Wizard

		/// <summary>
		/// Validates the channel and the ID, consults the channel table, writes the record to the
		/// mux at m_iAddress, and only after a successful write logs it and records it in the
		/// table.
		/// </summary>
		private void btnAddTransmitterNow_Click(object sender, System.EventArgs e)
		{
			int	iLoop;
			
			int	iChannelAddr;

			byte	bytChanHi;
			byte	bytChanLo;

			string strTransmitterID = "";
			string strMessage = "";
			string[] strTransID = new string[4];

			if (txtAddTransChan.Text.Length == 0)
			{
				MessageBox.Show(this,"Please enter a Channel Number.",VersionInfo.m_strProgramTitle,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			else
			{
				iChannelAddr = (int) Conversion.Val(txtAddTransChan.Text);
				// The typed channel is 1-based and must lie between 1 and NUM_DEVICES; it is then
				// kept zero-based, so channel 300 becomes index 299.
				if ((iChannelAddr < 1) || (iChannelAddr > NUM_DEVICES))
				{
					MessageBox.Show(this,"The channel number is invalid.  Please enter a channel number between 1 and " +  NUM_DEVICES + ".",VersionInfo.m_strProgramTitle,MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return;
				}
				else
				{
					iChannelAddr = iChannelAddr - 1;
				}												
			}
			
			strTransmitterID = txtAddTransID.Text;

			// The table answers this without touching the mux; the overwrite prompt defaults to
			// No.
			if (memCheckChannel(iChannelAddr) == true)
			{
				strMessage = "A transmitter already exists for this channel.  Do you wish to overwrite the information?";
				
				if (MessageBox.Show(this,strMessage,VersionInfo.m_strProgramTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2) == DialogResult.No)
				{
					return;
				}
			}
			
			// A true result means the ID was rejected, and the warning has already been shown.
			if (CheckTransmitterID() == true)
			{
				return;
			}
			// This comparison ignores case and covers every channel, including the one chosen
			// here.
			if (memCheckForTransmitter(strTransmitterID) == true)
			{
				return;
			}

			// The zero-based index is split into two bytes; for example, channel 300 is index 299
			// = 0x012B, which gives hi 0x01 and lo 0x2B.
			bytChanHi = (byte) ((iChannelAddr & 0xFF00) >> 8);
			bytChanLo = (byte) (iChannelAddr & 0x00FF);
			
			
			// Validation guarantees at least eight hex characters, and only the first eight become
			// ID bytes.
			strTransID[0] = "0x" + txtAddTransID.Text.Substring(0,2);
			strTransID[1] = "0x" + txtAddTransID.Text.Substring(2,2);	
			strTransID[2] = "0x" + txtAddTransID.Text.Substring(4,2);	
			strTransID[3] = "0x" + txtAddTransID.Text.Substring(6,2);
			
			m_stcDeviceInfo.bytChannelStatus	= (byte) 0;
			m_stcDeviceInfo.bytDeviceID 		= (byte) System.Convert.ToInt32(strTransID[0],16);
			m_stcDeviceInfo.bytTransIDHigh 		= (byte) System.Convert.ToInt32(strTransID[1],16);
			m_stcDeviceInfo.bytTransIDMid 		= (byte) System.Convert.ToInt32(strTransID[2],16);
			m_stcDeviceInfo.bytTransIDLo 		= (byte) System.Convert.ToInt32(strTransID[3],16);
			m_stcDeviceInfo.bytProdTypeID		= (byte) 0;
			m_stcDeviceInfo.bytStatus1			= (byte) 0;
			m_stcDeviceInfo.bytStatus0			= (byte) 0;
			m_stcDeviceInfo.bytOldDevStatus1	= (byte) 0;
			m_stcDeviceInfo.bytOldDevStatus0	= (byte) 0;
			m_stcDeviceInfo.bytCiftHi			= (byte) 0;
			m_stcDeviceInfo.bytCiftLo			= (byte) 0;
			m_stcDeviceInfo.bytLowBattHi		= (byte) 0;
			m_stcDeviceInfo.bytLowBattLo		= (byte) 0;
	
			// Starting at 1 makes the loop send at least once.
			iLoop = 1;
			
			// Repeats the write until SendWriteDevice returns 0; m_bStop is the only other way out
			// of this loop, and then nothing was written.
			while (iLoop != 0)
			{
				iLoop = SendWriteDevice((byte) m_iAddress, bytChanHi, bytChanLo);
				if (m_bStop == true)
				{
					break;
				}
			}
			// A nonzero value here means Stop ended the loop before any write succeeded, so
			// nothing is logged or recorded.
			if (iLoop != 0)
			{
				return;
			}
			
			// The log line takes the mux's third column and the channel number in 1-based form.
			m_cAuditFile.Log("Channel Added: " + lsvAddTransmitter.CheckedItems[0].SubItems[2].Text + " " + (iChannelAddr + 1) + " " + txtAddTransID.Text);
			
			// The 1-based number is rebuilt from the bytes: (0x01 << 8) + 0x2B + 1 = 300.
			iChannelAddr = ((bytChanHi << 8) & 0xFF00) + bytChanLo + 1;
			
			lblAddMessage2.Text = "Channel registration successfully written: Mux # " + m_iAddress + " Channel #" + iChannelAddr;
			
			txtAddTransChan.Text = "";
			txtAddTransID.Text = "";
			btnAddTransmitterNow.Enabled = false;
			// The table is updated only after the write succeeded, using the zero-based index
			// again.
			memAddTransmitter(strTransmitterID,iChannelAddr - 1);
		}


		/// <summary>
		/// Returns true when the ID is rejected, after warning the user. The checks run in order:
		/// length below 8, then any space, then non-hex characters among the first eight.
		/// </summary>
		private bool CheckTransmitterID()
		{
			int	iLoop;
			
			bool blnReturn = false;
			
			if (txtAddTransID.Text.Length < 8)
			{
				MessageBox.Show(this, "An invalid Transmitter ID was entered." 
									+"  The transmitter ID must be 8 characters long,"
									+" and must not contain any spaces.",VersionInfo.m_strProgramTitle
									,MessageBoxButtons.OK, MessageBoxIcon.Warning);
				blnReturn = true;
			}
			else if (txtAddTransID.Text.IndexOf(" ") > -1)
			{
				MessageBox.Show(this, "An invalid Transmitter ID was entered." 
									+"  The transmitter ID must be 8 characters long,"
									+" and must not contain any spaces.",VersionInfo.m_strProgramTitle
									,MessageBoxButtons.OK, MessageBoxIcon.Warning);
				blnReturn = true;
			}
			else
			{
				// Rejects anything but the hex digits 0 to 9, A to F and a to f in the first eight
				// characters.
				for (iLoop =0;iLoop<8;iLoop++)
				{				
					if (!System.Uri.IsHexDigit(txtAddTransID.Text[iLoop]))
					{

						MessageBox.Show(this, "An invalid Transmitter ID was entered.  "
											+ "Please check the ID you have entered.",VersionInfo.m_strProgramTitle 
											,MessageBoxButtons.OK, MessageBoxIcon.Warning);
						blnReturn = true;
						break; 
					}
				}
			}
			return blnReturn;
		}
		
		
		/* Search for Mux Form */

	
		private void btnAddNext1_Click(object sender, System.EventArgs e)
		{
			// Clearing m_bStop here keeps an earlier Stop from ending the next step's write loop
			// at once.
			m_bStop = false;
			m_iAddress = (int) Conversion.Val(lsvAddTransmitter.CheckedItems[0].SubItems[0].Text);
			tbcAddWizard.SelectedTab = tabAddTrans2;	
		}

		
		/* lsvAddTransmitter_ItemCheck */
		
		private void lsvAddTransmitter_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			try
			{
				// Red marks a mux whose firmware is too old, and undoing the new check state keeps
				// it from being selected.
				if (lsvAddTransmitter.Items[e.Index].ForeColor.Name == "Red")
				{
					lblAddMessage1.Text = "This Wireless Mux does not have the correct firmware version.  It must have version 1.35 or later.";
					e.NewValue = CheckState.Unchecked;
				}
				else if (((lsvAddTransmitter.CheckedItems.Count == 0) && (e.NewValue == CheckState.Checked)) || ((lsvAddTransmitter.CheckedItems.Count > 1) && (e.NewValue == CheckState.Unchecked)))
				{
					m_iAddWizardState = 2;
					btnAddNext1.Enabled = true;
					lblAddMessage1.Text = "Click on the Next button to continue.";
				}
				else if ((lsvAddTransmitter.CheckedItems.Count == 1) && (e.NewValue == CheckState.Unchecked))
				{
					// This unchecks the only checked item, so nothing would remain selected and
					// Next is disabled.
					m_iAddWizardState = 1;
					btnAddNext1.Enabled = false;
					lblAddMessage1.Text = "Please Select a Wireless Device.";
				}
			}
			catch (Exception ex)
			{
				m_bInProgress = false;
				m_bStop = false;
				this.Cursor = Cursors.Default;
				MessageBox.Show("0x1E: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
			}
		}
		
		
		/* btnExitRX900_Click */
		
		private void btnExitRX900_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}


		/* txtAddTransChan_Change */
		
		private void txtAddTransChan_TextChanged(object sender, System.EventArgs e)
		{
		}

		
		/* txtAddTransChan_KeyPress */
		
		private void txtAddTransChan_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Blocks every character from 'A' to 'z', which covers the letters and the six symbols
			// between 'Z' and 'a'; digits and other keys still pass.
			if ((e.KeyChar >= 'A') && (e.KeyChar <= 'z'))
			{
				e.Handled = true;
			}
		}


		
		/* btnAddStopSearch1_Click */
		
		private void btnAddStopSearch1_Click(object sender, System.EventArgs e)
		{
			// The button's caption holds the search state: Stop means a search is running.
			if (btnAddStopSearch1.Text == "Stop")
			{
				btnAddStopSearch1.Text = "Search";
				m_bStop = true;
				lblAddMessage1.Text = "Search stopped by user.  Please select device(s) to clear.";
			}
			else
			{
				btnAddStopSearch1.Text = "Stop";
				SearchForDevicesToAdd();
			}		
		}

		
		/* btnAddCancel2_Click */

		private void btnAddCancel2_Click(object sender, System.EventArgs e)
		{
			// Setting m_bStop ends any write loop still repeating before the wizard is hidden.
			m_bStop = true;
			tbcAddWizard.Hide();
			pnlMainMenu.Visible = true;
		}

		
		/* btnAddBack2_Click */
		
		private void btnAddBack2_Click(object sender, System.EventArgs e)
		{
			lblBackupPanelStep1.Text = "Add Channel Registrations - Step 2 of 3";
			pnlBackup1.Top = 0;
			pnlBackup1.Left = 0;
			// pnlBackup1 is one panel shared by several wizards, so each wizard moves it into its
			// own tab before showing it.
			pnlBackup1.Parent = tabAddTrans2;
			pnlBackup1.Visible = true;
			pnlBackup2.Visible = false;
            tbcAddWizard.SelectedTab = tabAddTrans2;
		}


		/* Channel table of the mux being added to */

		/// <summary>
		/// The transmitter registered on each zero-based channel, as its four ID bytes in eight hex
		/// characters; null where the channel is empty.
		/// </summary>
		private string[] m_astrChannelIDs = new string[NUM_DEVICES];

		/// <summary>
		/// Reads every channel of the mux into m_astrChannelIDs. Returns false when the port fails
		/// or the user stops.
		/// </summary>
		private bool memGetAllChannels(byte bytAddress)
		{
			int iChannel;
			int iRetries;
			bool bRead = false;
			// The current prompt is kept so it can be restored at the end, unless a communication
			// failure replaces it with a warning.
			string strPrompt = lblAddMessage2.Text;

			try
			{
				// Next on the backup step sets m_bStop to end the backup, so it is reset here.
				m_bStop = false;
				// Channels are read only when CheckCommPort returns 0; otherwise bRead stays
				// false.
				if (CheckCommPort() == 0)
				{
					m_bInProgress = true;
					this.Cursor = Cursors.AppStarting;
					// Channels are numbered 1 to NUM_DEVICES for display and requested by
					// zero-based index.
					for (iChannel = 1; iChannel <= NUM_DEVICES && !m_bStop; iChannel++)
					{
						lblAddMessage2.Text = "Reading Wireless Mux # " + bytAddress + " Channel #" + iChannel;
						m_strDeviceInput = "";
						iRetries = 0;
						while (m_strDeviceInput.Length != 23 && !m_bStop)
						{
							SendReadDevice(bytAddress, iChannel - 1);
							// This fires only when the retry count equals DEVICE_RETRY_COUNT
							// exactly, so the warning is logged once per channel.
							if (iRetries == DEVICE_RETRY_COUNT)
							{
								m_cAuditFile.Log("Comm Error during Add");
								strPrompt = "There is a problem communicating with the device.  Please check all connections.";
								lblAddMessage2.Text = strPrompt;
							}
							iRetries++;
						}
						if (m_bStop)
							break;
						// ID bytes FF FF FF mark an empty channel.
						byte[] bDevice = StrUtils.bytesFromString(m_strDeviceInput);
						// The entry is cleared first so that no ID left from an earlier read
						// survives an empty channel.
						m_astrChannelIDs[iChannel - 1] = null;
						if (bDevice[10] != 0xFF || bDevice[11] != 0xFF || bDevice[12] != 0xFF)
							m_astrChannelIDs[iChannel - 1] = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", bDevice[9], bDevice[10], bDevice[11], bDevice[12]);
					}
					// True only when every channel was read without a stop.
					bRead = !m_bStop;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("0x20: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
			}
			// These lines run even after an exception, so the cursor and the flags are always
			// reset; after an exception bRead stays false.
			lblAddMessage2.Text = strPrompt;
			this.Cursor = Cursors.Default;
			m_bInProgress = false;
			m_bStop = false;
			return bRead;
		}

		/// <summary>
		/// The index must be zero-based and below NUM_DEVICES; the result is true when the table
		/// holds an ID for that channel.
		/// </summary>
		private bool memCheckChannel(int iChannelAddr)
		{
			return m_astrChannelIDs[iChannelAddr] != null;
		}

		/// <summary>
		/// True, after telling the user where, when the transmitter is already on a channel.
		/// </summary>
		private bool memCheckForTransmitter(string strTransmitterID)
		{
			for (int i = 0; i < NUM_DEVICES; i++)
			{
				// String.Compare orders null before any string, so empty channels never match a
				// non-null ID.
				if (String.Compare(m_astrChannelIDs[i], strTransmitterID, true) == 0)
				{
					MessageBox.Show(this, "This transmitter is already registered on channel " + (i + 1) + ".", VersionInfo.m_strProgramTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return true;
				}
			}
			return false;
		}

		private void memAddTransmitter(string strTransmitterID, int iChannelAddr)
		{
			// Stored upper case to match the hex format that memGetAllChannels writes.
			m_astrChannelIDs[iChannelAddr] = strTransmitterID.ToUpper();
		}
		#endregion
		#region MousEnter/MouseLeave
		
		/* btnReadDevices_MouseEnter */
		
		private void btnReadDevices_MouseEnter(object sender, System.EventArgs e)
		{
			// The button's current image is saved before the hover image from the hidden picture
			// box is shown.
			m_picTemp.Image = btnReadDevices.Image;
			btnReadDevices.Image = picBackup1.Image;
		}

		
		/* btnReadDevices_MouseLeave */
		
		private void btnReadDevices_MouseLeave(object sender, System.EventArgs e)
		{
			// Restores whatever image the matching MouseEnter saved.
			btnReadDevices.Image = m_picTemp.Image;
		}
		
		
		/* btnWriteAllDevices_MouseEnter */
		
		private void btnWriteAllDevices_MouseEnter(object sender, System.EventArgs e)
		{
			m_picTemp.Image = btnWriteAllDevices.Image;
			btnWriteAllDevices.Image = picRestore1.Image;
		}

		
		/* btnWriteAllDevices_MouseLeave */
		
		private void btnWriteAllDevices_MouseLeave(object sender, System.EventArgs e)
		{
			btnWriteAllDevices.Image = m_picTemp.Image;
		}

		
		/* btnExitRX900_MouseEnter */
		
		private void btnExitRX900_MouseEnter(object sender, System.EventArgs e)
		{
			m_picTemp.Image = btnExitRX900.Image;
			btnExitRX900.Image = picExit1.Image;
		}

		
		/* btnExitRX900_MouseLeave */
		
		private void btnExitRX900_MouseLeave(object sender, System.EventArgs e)
		{
			btnExitRX900.Image = m_picTemp.Image;
		}

		
		/* btnAddTransmitter_MouseEnter */
		
		private void btnAddTransmitter_MouseEnter(object sender, System.EventArgs e)
		{
			m_picTemp.Image = btnAddTransmitter.Image;
			btnAddTransmitter.Image = picAdd1.Image;
		}

		/* btnAddTransmitter_MouseLeave */
		
		private void btnAddTransmitter_MouseLeave(object sender, System.EventArgs e)
		{
			btnAddTransmitter.Image = m_picTemp.Image;
		}
		
		/* btnClearDevices_MouseEnter */
		
		private void btnClearDevices_MouseEnter(object sender, System.EventArgs e)
		{
			m_picTemp.Image = btnClearDevices.Image;
			btnClearDevices.Image = picRemove1.Image;
		}

		
		/* btnClearDevices_MouseLeave */
		
		private void btnClearDevices_MouseLeave(object sender, System.EventArgs e)
		{
			btnClearDevices.Image = m_picTemp.Image;
		}
		
		
		/* btnDiagnostics_MouseEnter */
		
		private void btnDiagnostics_MouseEnter(object sender, System.EventArgs e)
		{
			m_picTemp.Image = btnDiagnostics.Image;
			btnDiagnostics.Image = picDiagnostics1.Image;
		}

		
		/* btnDiagnostics_MouseLeave */
		
		private void btnDiagnostics_MouseLeave(object sender, System.EventArgs e)
		{
			btnDiagnostics.Image = m_picTemp.Image;
		}
		
		#endregion
		#region Main Menu Commands
		
		/* mnuRemove_Click */



		private void mnuRemove_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Marks the clear wizard active and resets its buttons; the caption reads Stop
				// because the search starts at the end of this handler.
				m_iFunction = 3;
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
				
				tbcClearWizard.Top = 0;
				tbcClearWizard.Left = 0;
				lsvTransmitters.Items.Clear();
				
				tbcClearWizard.Visible = true;
				tbcClearWizard.SelectedTab = tabClearSelectMux;	
				
				pnlMainMenu.Visible = false;
				
				lblBackupMessage11.Text = "It is recommended that you backup any mux before you clear it.  Click the Begin Backup button if you have not backed up this mux.";
				pnlBackup1.Top = 0;
				pnlBackup1.Left = 0;
				// The shared backup panel moves into the clear wizard's backup tab.
				pnlBackup1.Parent = tabClearBackup;
				pnlBackup1.Visible = true;
				pnlBackup2.Visible = false;
				lsvBackup2.Enabled = false;
				
				pnlClearProgress1.Visible = false;
				pnlClearProgress2.Visible = false;
				lblClearMessage2.Text = "Click on the Search button to search for all of the available devices on this mux.";
				
				
				tbcWriteWizard.Hide();
				tbcAddWizard.Hide();
				tbcClearWizard.Show();
				tabDiagnostics.Hide();
				tbcBackupWizard.Hide();

				// The device search begins at once, with no extra click.
				SearchForDevicesToClear();
			}
			catch (Exception ex)
			{
				MessageBox.Show("0x13: There was an error: " + ex.Message, VersionInfo.m_strProgramTitle);
			}
		}

		
		/* mnuExit_Click */		
		
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}


		/* mnuBackup_Click */

		private void mnuBackup_Click(object sender, System.EventArgs e)
		{
			tbcBackupWizard.Top				= 0;
			tbcBackupWizard.Left			= 0;
			// The shared pnlBackup2 moves into the backup wizard's tab.
			pnlBackup2.Parent 				= tabBackupMuxes;
			btnBackupNext2.Visible			= false;
			btnBackupBack2.Visible			= false;
			btnBackup2.Visible 				= false;
			btnBackupStop2.Enabled			= true;
			btnBackupStop2.Visible			= true;
			btnBackupStop2.Text				= "Stop";
			btnBackupPrint.Visible			= false;
			btnBackupPrint.Enabled			= false;
			m_bPause						= false;
			m_iFunction						= 1;
			m_iBackupWizardState				= 1;
			lsvBackup2.Enabled				= false;
			pnlBackupInfo2.Visible			= false;
			lblBackupMessage2.ForeColor		= Color.Black;
			pnlMainMenu.Visible				= false;
			lsvBackup1.Visible				= false;
			lsvBackup2.Visible				= true;
			
			tbcWriteWizard.Hide();
			tbcAddWizard.Hide();
			tbcClearWizard.Hide();
			tabDiagnostics.Hide();
			tbcBackupWizard.Show();
			
			// The backup search starts as soon as the wizard is shown.
			SearchForDevicesToBackup();

		}
		
		/* mnuRestore_Click */		
		
		private void mnuRestore_Click(object sender, System.EventArgs e)
		{
			// Marks the restore wizard active; its controls are reset before StartWriteWizard
			// runs.
			m_iFunction						= 2;
			
			lblRestoreFile1.Text			= "";			
			lblRestoreDevice1.Text			= "";
			btnStop1.Text					= "Stop";
			
			pgbRestore3.Value				= 0;
			pgbRestore3.Visible 			= false;
			
			lblRestoreProgress3.Text		= "% Complete";
			lblRestoreProgress3.Visible 	= false;

			lblRestoreProgress.Visible		= false;
			lblRestoreFile2.Text			= "";
			lblDevice.Text					= "";
			lblRestoreMessage4.Text			= "Click on the Begin Restore button to download the file to the device.";

			lsvBackup2.Enabled				= false;
			m_bBackupComplete				= false;
			pnlMainMenu.Visible				= false;

			tbcWriteWizard.Show();
			tbcAddWizard.Hide();
			tbcClearWizard.Hide();
			tabDiagnostics.Hide();
			tbcBackupWizard.Hide();
			
			StartWriteWizard();	
		}


		
		/* mnuAdd_Click */		
		
		private void mnuAdd_Click(object sender, System.EventArgs e)
		{
			// Marks the add wizard active; the caption reads Stop because SearchForDevicesToAdd
			// starts at the end of this handler.
			m_iFunction					= 5;
			m_iAddWizardState				= 1;
			m_bBackupComplete				= false;
			btnAddStopSearch1.Text			= "Stop";
			btnBackupBack1.Enabled			= true;
			btnBackupNext1.Visible			= true;
			btnBackup2.Enabled 				= false;
			btnBackupBack2.Enabled			= false;
			btnBackupNext2.Enabled			= false;
			
			tbcAddWizard.Top				= 0;
			tbcAddWizard.Left				= 0;
			lsvAddTransmitter.Items.Clear();
			tbcAddWizard.Visible 			= true;
			tbcAddWizard.SelectedTab 		= tabAddTrans1;	
			
			pnlMainMenu.Visible 			= false;
			
			txtAddTransChan.Text		= "";
			txtAddTransID.Text			= "";
			
			lblBackupMessage11.Text		= "It is recommended that you backup any mux before you clear it.  Click the Begin Backup button if you have not backed up this mux.";
			pnlBackup1.Top					= 0;
			pnlBackup1.Left					= 0;
			pnlBackup1.Parent = tabClearBackup;
			pnlBackup1.Visible 			= true;
			pnlBackup2.Visible				= false;
			lsvBackup2.Enabled 				= false;
			pnlAddProgress1.Visible = false;
			
			tbcWriteWizard.Hide();
			tbcAddWizard.Show();
			tbcClearWizard.Hide();
			
			tabDiagnostics.Hide();
			tbcBackupWizard.Hide();
			
			SearchForDevicesToAdd();
		}

		
		/* mnuDiagnostices_Click */		
		
		private void mnuDiagnostices_Click(object sender, System.EventArgs e)
		{
			lsvDiagnostics.Items.Clear();
			pnlMainMenu.Visible 			= false;
			// Only the diagnostics list is cleared here; no search starts.
			m_iFunction				= 4;
			
			tabDiagnostics.Top			= 0;
			tabDiagnostics.Left			= 0;
			lblDiagnosticsMessage.ForeColor = Color.Black;
			
			tbcWriteWizard.Hide();
			tbcAddWizard.Hide();
			tbcClearWizard.Hide();
			tabDiagnostics.Show();
			tbcBackupWizard.Hide();

		}

		
		/* mnuHelpOnTheWeb_Click */
		
		private void mnuHelpOnTheWeb_Click(object sender, System.EventArgs e)
		{
			// Process.Start opens the support address through the shell.
			Process.Start(VersionInfo.m_strLinkSupport);
		}

		
		/* mnuSupportContactInfo_Click */
		
		private void mnuSupportContactInfo_Click(object sender, System.EventArgs e)
		{
			// The main form is disabled while the support window shows modelessly, and nothing
			// here re-enables it. The window is centred over the main form, so an 800-wide form
			// with a 400-wide window places it 200 pixels in from the left.
			frmTechnicalSupport frmSupport = new frmTechnicalSupport(this);
			this.Enabled = false;
			frmSupport.StartPosition = FormStartPosition.Manual;
			frmSupport.Left = this.Left + (this.Width - frmSupport.Width)/2;
			frmSupport.Top  = this.Top + (this.Height - frmSupport.Height)/2;
			frmSupport.Owner = this;
			frmSupport.Visible = true;
		}
		
		
		// _onTRL8080 is common handler for backup/restore. 
		// if isBackup = true, then it's backup
		// false is restore.
		private void _onTRL8080 (bool isBackup)
		{
			// ShowDialog blocks until the window closes, after which the using block disposes it.
			using (frmTRL8080 frmXRL8080 = new frmTRL8080()) {
			frmXRL8080.SetBackup(isBackup);
				frmXRL8080.ShowDialog();
			}
		}
		private void onTRL8080Backup(object sender, System.EventArgs e)
		{
			_onTRL8080(true);
		}
		private void onTRL8080Restore(object sender, System.EventArgs e)
		{
			_onTRL8080(false);
		}
		#endregion
		#endregion
		#region ListView Sorting

		/* ListViewItemComparer */

		private class ListViewItemComparer : IComparer
		{
			/// <summary>
			/// Index of the subitem column that is compared; the parameterless constructor uses
			/// column 0.
			/// </summary>
			private int col;

			public ListViewItemComparer()
			{
				col = 0;
			}

			public ListViewItemComparer(int column)
			{
				col = column;
			}

			public int Compare(object x, object y)
			{
				ListViewItem itemX = (ListViewItem) x;
				ListViewItem itemY = (ListViewItem) y;

				// Column 1 is compared by the numeric value from Conversion.Val, so "10" sorts
				// after "9". Other columns use String.Compare on their text.
				if (col == 1)
				{
					if (Conversion.Val(itemX.SubItems[col].Text) < Conversion.Val(itemY.SubItems[col].Text))
					{
						return -1;
					}
					if (Conversion.Val(itemX.SubItems[col].Text) > Conversion.Val(itemY.SubItems[col].Text))
					{
						return 1;
					}
					return 0;
				}
				else
				{
					return String.Compare(itemX.SubItems[col].Text, itemY.SubItems[col].Text);
				}
			}
		}
		#endregion
	}
}
