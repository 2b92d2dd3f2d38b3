/*
 * Runs a dialog that copies a TRL8080's map table to a file (backup) or writes a file's table back
 * to the device (restore) over a serial port. On load it fills the port list and starts a
 * background thread that pings each untagged port, then tags and selects a port that answers. OK
 * disables the buttons and connects the shared _es object to the chosen port on the UI thread. If
 * the device answers a ping, a worker thread does the transfer and re-enables the buttons when it
 * ends. A timer polls _es for progress counters. Status updates from other threads go through
 * _message, _percent and _enable, which re-post themselves onto the UI thread.
 */
using  System;
using  System.Drawing;
using  System.ComponentModel;
using  System.IO;
using  System.Threading;
using  System.Windows.Forms;

using libSelrotra;
using  libUtils;

namespace AldaRia  {
public class frmTRL8080 : Form  {
	/// <summary>
	/// The port-detection thread, kept so a new scan or closing the form can abort it.
	/// </summary>
	private Thread	_detectThread	= null;

	/// <summary>
	/// Read on Load for the title, button text and default filename, so SetBackup must be called
	/// before the form is shown.
	/// </summary>
	private bool	_isBackup = true;
	/// <summary>
	/// Last progress value shown, clamped to 100; -1 means the bar is hidden.
	/// </summary>
	private int	_iPercent = -1;
	Label	label2;
	Button	btnBrowse;
	TextBox	txtFilename;
	Button	btnScan;
	Button	btnCancel;
	Button	btnOK;
	Label	label3;
	ComboBox	cmbPorts;
	PictureBox	pictureBox1;
	PictureBox	pictureBox2;
	LabelWithSeparator	labelWithSeparator1;
	LabelWithSeparator	labelWithSeparator2;
	LabelWithSeparator	labelWithSeparator3;
	LabelWithSeparator	labelWithSeparator4;
	Label	lblProgress;
	System.Windows.Forms.Timer	timer1;
	ProgressBar	barProgress;
	LinkLabel	lnkHelp;

	public frmTRL8080()  {
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
	}

	
	public void  SetBackup(bool isBackup)  {
		_isBackup = isBackup;
	}
	
	
	private void _onInitDialog()  {
		string	strFunctionality = _isBackup ? "Backup" : "Restore";
		
		Text = VersionInfo.m_strProgramTitle + " - SelroTra TRL8080 " + strFunctionality;
		btnOK.Text = strFunctionality;

		if (_isBackup)  {
			_initFilename();
		} else {
			// In restore mode OK stays disabled until onBrowse picks a file that exists.
			btnOK.Enabled = false;
		}
		
		_message("");
		_percent(-1);
		timer1.Start();
		_detectPortsAsync();
	}
	
	
	private void _initFilename()  {
		string	strFolder = VersionInfo.docsPath();
		// Month-day-year with 24-hour time down to seconds, so backups made in different seconds
		// get distinct names.
		string	strFilename = "SelroTra - " + DateTime.Now.ToString("MM-dd-yy HHmmss") + ".TRL8080";
		string	strPath = StrUtils.joinPath(strFolder, strFilename);

		txtFilename.Text = strPath;
	}
	
	
	/// <summary>
	/// Scan is left out, so a new port scan stays possible while OK, Done and Browse are disabled.
	/// </summary>
	private void _enable(bool e)  {
		if (InvokeRequired)  {
			BeginInvoke(new _AnonymousVoidDelegate( delegate() {  _enable(e);  } ));
			return;
		}

		btnOK.Enabled = e;
		btnCancel.Enabled = e;
		btnBrowse.Enabled = e;
	}
	

	private void _percent(int iPercent)  {
		if (InvokeRequired)  {
			BeginInvoke(new _AnonymousVoidDelegate( delegate() {  _percent(iPercent);  } ));
			return;
		}

		_iPercent = iPercent;
		// Only the upper end is clamped; a negative value hides the bar instead of being shown.
		// For example, the timer's 45 of 180 gives 25.
		if (_iPercent >= 100)  {
			_iPercent = 100;
		}
		
		bool bVisible = iPercent >= 0;
		barProgress.Visible = bVisible;
		if (bVisible)  {
			barProgress.Value = _iPercent;
		}
	}
	
	
	private void _message(string s)  {
		if (InvokeRequired)  {
			BeginInvoke(new _AnonymousVoidDelegate( delegate() {  _message(s);  } ));
			return;
		}

		// An empty string hides the status label rather than showing a blank box.
		bool bVisible = s.Length > 0;
		lblProgress.Visible = bVisible;
		if (bVisible)  {
			lblProgress.Text = s;
		}
	}
	

	private void _message(string fmt, params object[] parms)  {
		_message(string.Format(fmt, parms));
	}
	
	
	private string _sFunctionality()  {
		if (!_isBackup)  {
			return "Restore";
		} else {
			return "Backup";
		}
	}
	
	
	private void _runBackup()  {
		try  {
			string	strFilename = txtFilename.Text;
			// The table is read from the device before the file is written, so a failed read
			// leaves no file.
			MapFA2EN	fmap = _es.readMapTableFromTRL8080();

			MiscUtils.saveTable(strFilename, fmap, fmap.csvHeader());
			_es.disconnect();
			_percent(100);
			_message("Backup complete.");
			// Re-enabling Done also lets the form close again, since onFormClosing refuses while
			// it is disabled.
			_enable(true);
		} catch (Exception e)  {
			_runFailed(e);
		}
	}
	
	
	private void _runRestore()  {
		try  {
			MapFA2EN	fmap = new MapFA2EN();
			// The file is loaded before anything is sent, so an unreadable file fails without
			// touching the device.
			MiscUtils.loadTable(txtFilename.Text, fmap);

			_es.writeMapTableToTRL8080(fmap);
			_es.disconnect();

			_percent(100);
			_message("Restore complete.");
			_enable(true);
		} catch (Exception e)  {
			_runFailed(e);
		}
	}
	
	
	/// <summary>
	/// A backup or restore thread that throws ends here: the port is let go, the error shown and
	/// the buttons enabled again.
	/// </summary>
	private void _runFailed(Exception e)  {
		_es.disconnect();
		_message("{0} failed: {1}", _sFunctionality(), e.Message);
		_enable(true);
	}
	
	
	private void _runProcess()  {
		// Only the text before any bracketed tag is the port name. For "COM3  [TRL8080]" that is
		// "COM3"; "<<Not Found>>" passes through whole and fails the ping below.
		string[]	astr_ = _comboLineStrings(cmbPorts.Text);
		string		strPortName = astr_[0];
		
		_es.initialize(strPortName);
		_es.connect();
		
		// This connect and ping run on the UI thread; only the transfer itself moves to a worker.
		if (!_es.pingTRL8080())  {
			_message("Device not found at: \"{0}\"", strPortName);
			_es.disconnect();
			_enable(true);
			return;
		}
		
		if (_isBackup)  {
			_percent(0);
			_message("Backup starting...");

			Thread	thread = new Thread(this._runBackup);
			thread.Start();
		} else {
			_percent(0);
			_message("Restore starting...\r\n* Please do not disconnect or turn off power to the unit.");

			Thread	thread = new Thread(this._runRestore);
			thread.Start();
		}
	}
	
	
	/// <summary>
	/// Splits at the first '['. "COM3  [TRL8080]" gives {"COM3", "[TRL8080]"}, and text with no '['
	/// gives {text, ""}.
	/// </summary>
	private string[] _comboLineStrings(string s)  {
		int		iBase = s.IndexOf('[');
		int		iKeep = (iBase >= 0)  ?  iBase  :  s.Length;
		string		strA = s.Substring(0, iKeep).Trim();
		string		strB = s.Substring(iKeep).Trim();
		string[]	a = { strA, strB };
		
		return a;
	}
	
	
	/// <summary>
	/// Runs on the detection thread, so the pings keep the window responsive; each change to the
	/// combo box is made on the UI thread.
	/// </summary>
	private void _refreshPortDropdown()  {
		// When several ports answer, the last one found is the one selected.
		int	iPortToSelect = -1;
		int	cPorts = cmbPorts.Items.Count;
		
		for(int iPort = 0;  iPort < cPorts;  iPort++)  {
			string	sPortName = (string)cmbPorts.Items[iPort];
			string[]	astr_ = _comboLineStrings(sPortName);
			
			// Entries that already carry a bracketed tag are not pinged.
			if (astr_[1].Length == 0)  {
				SelrotraIO	es = new SelrotraIO(astr_[0]);
				
				if (es.pingTRL8080())  {
					astr_[1] = "[TRL8080]";
					iPortToSelect = iPort;
				}
			}
			
			//
			//  Change UI combo box string
			//
			string	strNewPort = astr_[0] + "  " + astr_[1];
			strNewPort = strNewPort.Trim();
			// Invoke waits for the UI thread, so the delegate reads iPort before the loop advances
			// it.
			Invoke(new _AnonymousVoidDelegate( delegate() {  cmbPorts.Items[iPort] = strNewPort;  } ));
		}
		
		string	strSelect = "";
		if (iPortToSelect >= 0)  {
			// Read after the rewrite above, so the selected text includes the "[TRL8080]" tag.
			strSelect = (string)cmbPorts.Items[iPortToSelect];
			_message("Found TRL8080 at {0}", strSelect);
		} else {
			strSelect = "<<Not Found>>";
			_message("TRL8080 not found");
		}
		
		Invoke(new _AnonymousVoidDelegate( delegate() {  cmbPorts.Text = strSelect;  } ));
	}
	
	
	private void _detectPortsAsync()  {
		// A scan still running would read the list while it is refilled, so it is ended first.
		if (_detectThread != null)  {
			_detectThread.Abort();
		}
		cmbPorts.Items.Clear();
		
		foreach(string sPortName in SelrotraPort.queryPorts(" [claimed elsewhere]"))  {
			cmbPorts.Items.Add(sPortName);
		}
		
		// Placeholder shown until the detection thread sets the final text.
		cmbPorts.Text = "<<Detecting TRL8080...>>";
		_message("Detecting TRL8080...");
		_percent(-1);

		_detectThread = new Thread(this._refreshPortDropdown);
		_detectThread.Start();
	}
	
	
	void onDone(object sender, EventArgs e)  {
		// Closing goes through onFormClosing, which can still refuse while a transfer runs.
		_detectThread.Abort();
		this.Close();
	}

	void onLoad(object sender, EventArgs e)  {
		_onInitDialog();
	}
	
	void onBrowse(object sender, EventArgs e)  {
		string		strTitle = _isBackup ? "Backup To..." : "Restore From...";
		string		strFolder = VersionInfo.docsPath();
		string		strLast = txtFilename.Text;
		string		strExt = ".TRL8080";
		string		path = FormUtils.selectFilename(strTitle, strFolder, strLast, strExt);
		bool		bRestorePathExists = File.Exists(path);
		
		if (!_isBackup)  {
			_message("Please ensure the SelroTra has been cleared of data prior to Restore.");
			// A restore can start only from a file that exists; backup mode leaves OK as it was.
			btnOK.Enabled = bRestorePathExists;
		}
		
		txtFilename.Text = path;
	}

	void onOK(object sender, EventArgs e)  {
		_enable(false);
		_runProcess();
	}
	
	void timer1_Tick(object sender, EventArgs e)  {
		string	strProp1 = _es.getProp("tally_progress");
		string	strProp2 = _es.getProp("total_progress");
		int		iA = 0;
		int		iB = 0;
		
		// A counter that fails to parse stays 0, and a total of 0 leaves the bar unchanged.
		int.TryParse(strProp1, out iA);
		int.TryParse(strProp2, out iB);
		if (iB > 0)  {
			_percent((int)(iA * 100.0 / iB));
		}
	}
	
	void btnScan_Click(object sender, EventArgs e)  {
		_detectPortsAsync();
	}

	void onInstructions(object sender, EventArgs e)  {
		string	strAppPath = VersionInfo.appPath();
		string	strHelpPath = StrUtils.joinPath(strAppPath, "trl8080.rtf");
		
		// Quoted so a path with spaces reaches WordPad as one argument.
		strHelpPath = "\"" + strHelpPath + "\"";
		System.Diagnostics.Process.Start("wordpad.exe", strHelpPath);
	}
	
	void onFormClosing(object sender, FormClosingEventArgs e)  {
		// Done is disabled from OK until the transfer ends or the ping fails, so closing is
		// refused for that whole span.
		e.Cancel = !btnCancel.Enabled;
		if (!e.Cancel)  {
			_detectThread.Abort();
		}
	}


	protected override void Dispose( bool disposing )  {
		if( disposing )  {
			if( components != null )  {
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}
	
	#region  Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTRL8080));
		this.label2 = new System.Windows.Forms.Label();
		this.btnBrowse = new System.Windows.Forms.Button();
		this.txtFilename = new System.Windows.Forms.TextBox();
		this.btnScan = new System.Windows.Forms.Button();
		this.btnCancel = new System.Windows.Forms.Button();
		this.btnOK = new System.Windows.Forms.Button();
		this.label3 = new System.Windows.Forms.Label();
		this.cmbPorts = new System.Windows.Forms.ComboBox();
		this.pictureBox1 = new System.Windows.Forms.PictureBox();
		this.pictureBox2 = new System.Windows.Forms.PictureBox();
		this.lblProgress = new System.Windows.Forms.Label();
		this.timer1 = new System.Windows.Forms.Timer(this.components);
		this.barProgress = new System.Windows.Forms.ProgressBar();
		this.lnkHelp = new System.Windows.Forms.LinkLabel();
		this.labelWithSeparator4 = new libUtils.LabelWithSeparator();
		this.labelWithSeparator2 = new libUtils.LabelWithSeparator();
		this.labelWithSeparator1 = new libUtils.LabelWithSeparator();
		this.labelWithSeparator3 = new libUtils.LabelWithSeparator();
		((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
		this.SuspendLayout();
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(45, 38);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(93, 20);
		this.label2.TabIndex = 8;
		this.label2.Text = "Serial Data Port:";
		// 
		// btnBrowse
		// 
		this.btnBrowse.Location = new System.Drawing.Point(364, 111);
		this.btnBrowse.Name = "btnBrowse";
		this.btnBrowse.Size = new System.Drawing.Size(80, 23);
		this.btnBrowse.TabIndex = 4;
		this.btnBrowse.Text = "Browse...";
		this.btnBrowse.UseVisualStyleBackColor = true;
		this.btnBrowse.Click += new System.EventHandler(this.onBrowse);
		// 
		// txtFilename
		// 
		this.txtFilename.AllowDrop = true;
		this.txtFilename.Location = new System.Drawing.Point(142, 113);
		this.txtFilename.Name = "txtFilename";
		this.txtFilename.Size = new System.Drawing.Size(218, 20);
		this.txtFilename.TabIndex = 3;
		// 
		// btnScan
		// 
		this.btnScan.Location = new System.Drawing.Point(364, 35);
		this.btnScan.Name = "btnScan";
		this.btnScan.Size = new System.Drawing.Size(80, 23);
		this.btnScan.TabIndex = 2;
		this.btnScan.Text = "Scan Ports";
		this.btnScan.UseVisualStyleBackColor = true;
		this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
		// 
		// btnCancel
		// 
		this.btnCancel.Location = new System.Drawing.Point(364, 251);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(80, 23);
		this.btnCancel.TabIndex = 0;
		this.btnCancel.Text = "Done";
		this.btnCancel.UseVisualStyleBackColor = true;
		this.btnCancel.Click += new System.EventHandler(this.onDone);
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(193, 251);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(80, 23);
		this.btnOK.TabIndex = 5;
		this.btnOK.Text = "[loaded]";
		this.btnOK.UseVisualStyleBackColor = true;
		this.btnOK.Click += new System.EventHandler(this.onOK);
		// 
		// label3
		// 
		this.label3.Location = new System.Drawing.Point(48, 113);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(89, 20);
		this.label3.TabIndex = 10;
		this.label3.Text = "Filename:";
		// 
		// cmbPorts
		// 
		this.cmbPorts.FormattingEnabled = true;
		this.cmbPorts.Location = new System.Drawing.Point(142, 36);
		this.cmbPorts.Name = "cmbPorts";
		this.cmbPorts.Size = new System.Drawing.Size(218, 21);
		this.cmbPorts.TabIndex = 12;
		// 
		// pictureBox1
		// 
		this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.pictureBox1.Location = new System.Drawing.Point(204, 100);
		this.pictureBox1.Name = "pictureBox1";
		this.pictureBox1.Size = new System.Drawing.Size(200, 1);
		this.pictureBox1.TabIndex = 14;
		this.pictureBox1.TabStop = false;
		// 
		// pictureBox2
		// 
		this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.pictureBox2.Location = new System.Drawing.Point(221, 28);
		this.pictureBox2.Name = "pictureBox2";
		this.pictureBox2.Size = new System.Drawing.Size(200, 1);
		this.pictureBox2.TabIndex = 15;
		this.pictureBox2.TabStop = false;
		// 
		// lblProgress
		// 
		this.lblProgress.AutoEllipsis = true;
		this.lblProgress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.lblProgress.Location = new System.Drawing.Point(51, 187);
		this.lblProgress.Name = "lblProgress";
		this.lblProgress.Size = new System.Drawing.Size(353, 37);
		this.lblProgress.TabIndex = 11;
		// 
		// timer1
		// 
		this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
		// 
		// barProgress
		// 
		this.barProgress.Location = new System.Drawing.Point(51, 165);
		this.barProgress.Name = "barProgress";
		this.barProgress.Size = new System.Drawing.Size(353, 20);
		this.barProgress.TabIndex = 22;
		// 
		// lnkHelp
		// 
		this.lnkHelp.Location = new System.Drawing.Point(142, 66);
		this.lnkHelp.Name = "lnkHelp";
		this.lnkHelp.Size = new System.Drawing.Size(302, 23);
		this.lnkHelp.TabIndex = 23;
		this.lnkHelp.TabStop = true;
		this.lnkHelp.Text = "Document: Cabling and connection instructions...";
		this.lnkHelp.Click += new System.EventHandler(this.onInstructions);
		// 
		// labelWithSeparator4
		// 
		this.labelWithSeparator4.Location = new System.Drawing.Point(8, 139);
		this.labelWithSeparator4.Name = "labelWithSeparator4";
		this.labelWithSeparator4.Size = new System.Drawing.Size(436, 23);
		this.labelWithSeparator4.TabIndex = 21;
		this.labelWithSeparator4.Text = "Status:";
		this.labelWithSeparator4.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
		// 
		// labelWithSeparator2
		// 
		this.labelWithSeparator2.Location = new System.Drawing.Point(8, 82);
		this.labelWithSeparator2.Name = "labelWithSeparator2";
		this.labelWithSeparator2.Size = new System.Drawing.Size(436, 23);
		this.labelWithSeparator2.TabIndex = 19;
		this.labelWithSeparator2.Text = "Backup / Restore File:";
		this.labelWithSeparator2.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
		// 
		// labelWithSeparator1
		// 
		this.labelWithSeparator1.Location = new System.Drawing.Point(8, 12);
		this.labelWithSeparator1.Name = "labelWithSeparator1";
		this.labelWithSeparator1.Size = new System.Drawing.Size(436, 23);
		this.labelWithSeparator1.TabIndex = 18;
		this.labelWithSeparator1.Text = "TRL8080 communication:";
		this.labelWithSeparator1.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
		// 
		// labelWithSeparator3
		// 
		this.labelWithSeparator3.Location = new System.Drawing.Point(8, 235);
		this.labelWithSeparator3.Name = "labelWithSeparator3";
		this.labelWithSeparator3.Size = new System.Drawing.Size(436, 23);
		this.labelWithSeparator3.TabIndex = 20;
		this.labelWithSeparator3.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
		// 
		// frmTRL8080
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(458, 286);
		this.Controls.Add(this.lnkHelp);
		this.Controls.Add(this.barProgress);
		this.Controls.Add(this.labelWithSeparator4);
		this.Controls.Add(this.labelWithSeparator2);
		this.Controls.Add(this.labelWithSeparator1);
		this.Controls.Add(this.pictureBox2);
		this.Controls.Add(this.pictureBox1);
		this.Controls.Add(this.cmbPorts);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnScan);
		this.Controls.Add(this.txtFilename);
		this.Controls.Add(this.btnBrowse);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.lblProgress);
		this.Controls.Add(this.labelWithSeparator3);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "frmTRL8080";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "[loaded]";
		this.Load += new System.EventHandler(this.onLoad);
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onFormClosing);
		((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion
	
	#region  Private Instances
	/// <summary>
	/// Holds timer1, so disposing it here stops and releases the timer.
	/// </summary>
	private IContainer    components = null;
	
	/// <summary>
	/// Shared by the UI thread, the timer and the worker threads; detection pings use their own
	/// SelrotraIO per port instead.
	/// </summary>
	private SelrotraIO	_es = new SelrotraIO();

	/// <summary>
	/// Parameterless delegate that wraps the anonymous methods passed to Invoke and BeginInvoke.
	/// </summary>
	private delegate void _AnonymousVoidDelegate();
	#endregion
}
}
