using  System;
using  System.Windows.Forms;

namespace AldaRia  {
/// <summary>
/// Shows and edits the "Comm" settings that CheckCommPort reads; a change is used at the next
/// port open.
/// </summary>
public class frmCommSettings : Form  {
	private frmMain	_owner;
	private static readonly string[]	_keys = { "Baud", "Parity", "DataBits", "StopBits", "WaitTime" };
	private Control[]	_fields;
	Label	label1;
	Label	label2;
	Label	label3;
	Label	label4;
	Label	label5;
	TextBox	txtBaud;
	ComboBox	cmbParity;
	TextBox	txtDataBits;
	TextBox	txtStopBits;
	TextBox	txtWaitTime;
	Button	btnOK;
	Button	btnCancel;

	public frmCommSettings(frmMain owner)  {
		_owner = owner;
		InitializeComponent();
		_fields = new Control[] { txtBaud, cmbParity, txtDataBits, txtStopBits, txtWaitTime };
		for (int i = 0;  i < _keys.Length;  i++)  {
			_fields[i].Text = WinReg.GetValue("Comm", _keys[i]);
		}
	}


	void onOK(object sender, EventArgs e)  {
		for (int i = 0;  i < _keys.Length;  i++)  {
			if (_fields[i].Text.Trim().Length == 0)  {
				MessageBox.Show(this, "Please enter a value for " + _keys[i] + ".", VersionInfo.m_strProgramTitle);
				_fields[i].Focus();
				return;
			}
		}
		for (int i = 0;  i < _keys.Length;  i++)  {
			WinReg.SetValue("Comm", _keys[i], _fields[i].Text.Trim());
		}
		Close();
	}

	void onCancel(object sender, EventArgs e)  {
		Close();
	}

	void onClosed(object sender, FormClosedEventArgs e)  {
		_owner.Enabled = true;
	}


	#region  Windows Form Designer generated code
	private void InitializeComponent() {
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.label3 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.label5 = new System.Windows.Forms.Label();
		this.txtBaud = new System.Windows.Forms.TextBox();
		this.cmbParity = new System.Windows.Forms.ComboBox();
		this.txtDataBits = new System.Windows.Forms.TextBox();
		this.txtStopBits = new System.Windows.Forms.TextBox();
		this.txtWaitTime = new System.Windows.Forms.TextBox();
		this.btnOK = new System.Windows.Forms.Button();
		this.btnCancel = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(12, 15);
		this.label1.Size = new System.Drawing.Size(100, 20);
		this.label1.Text = "Baud:";
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(12, 43);
		this.label2.Size = new System.Drawing.Size(100, 20);
		this.label2.Text = "Parity:";
		// 
		// label3
		// 
		this.label3.Location = new System.Drawing.Point(12, 71);
		this.label3.Size = new System.Drawing.Size(100, 20);
		this.label3.Text = "Data Bits:";
		// 
		// label4
		// 
		this.label4.Location = new System.Drawing.Point(12, 99);
		this.label4.Size = new System.Drawing.Size(100, 20);
		this.label4.Text = "Stop Bits:";
		// 
		// label5
		// 
		this.label5.Location = new System.Drawing.Point(12, 127);
		this.label5.Size = new System.Drawing.Size(100, 20);
		this.label5.Text = "Wait Time (ms):";
		// 
		// txtBaud
		// 
		this.txtBaud.Location = new System.Drawing.Point(118, 12);
		this.txtBaud.Name = "txtBaud";
		this.txtBaud.Size = new System.Drawing.Size(100, 20);
		this.txtBaud.TabIndex = 0;
		// 
		// cmbParity
		// 
		this.cmbParity.Items.AddRange(new object[] {"None", "Even", "Odd", "Mark", "Space"});
		this.cmbParity.Location = new System.Drawing.Point(118, 40);
		this.cmbParity.Name = "cmbParity";
		this.cmbParity.Size = new System.Drawing.Size(100, 21);
		this.cmbParity.TabIndex = 1;
		// 
		// txtDataBits
		// 
		this.txtDataBits.Location = new System.Drawing.Point(118, 68);
		this.txtDataBits.Name = "txtDataBits";
		this.txtDataBits.Size = new System.Drawing.Size(100, 20);
		this.txtDataBits.TabIndex = 2;
		// 
		// txtStopBits
		// 
		this.txtStopBits.Location = new System.Drawing.Point(118, 96);
		this.txtStopBits.Name = "txtStopBits";
		this.txtStopBits.Size = new System.Drawing.Size(100, 20);
		this.txtStopBits.TabIndex = 3;
		// 
		// txtWaitTime
		// 
		this.txtWaitTime.Location = new System.Drawing.Point(118, 124);
		this.txtWaitTime.Name = "txtWaitTime";
		this.txtWaitTime.Size = new System.Drawing.Size(100, 20);
		this.txtWaitTime.TabIndex = 4;
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(62, 160);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 5;
		this.btnOK.Text = "OK";
		this.btnOK.Click += new System.EventHandler(this.onOK);
		// 
		// btnCancel
		// 
		this.btnCancel.Location = new System.Drawing.Point(143, 160);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 6;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.Click += new System.EventHandler(this.onCancel);
		// 
		// frmCommSettings
		// 
		this.AcceptButton = this.btnOK;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new System.Drawing.Size(232, 195);
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.label1, this.label2, this.label3, this.label4, this.label5,
			this.txtBaud, this.cmbParity, this.txtDataBits, this.txtStopBits, this.txtWaitTime,
			this.btnOK, this.btnCancel});
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "frmCommSettings";
		this.ShowInTaskbar = false;
		this.Text = "Com Settings";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.onClosed);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion
}
}
