using  System;
using  System.Windows.Forms;

namespace AldaRia  {
/// <summary>
/// Asks for a transmitter ID and clears it from the selected mux through frmMain.ClearTransmitter.
/// </summary>
public class frmClearTrans : Form  {
	private frmMain	_owner;
	Label	label1;
	TextBox	txtTransID;
	Label	lblMessage;
	Button	btnClear;
	Button	btnClose;

	public frmClearTrans(frmMain owner)  {
		_owner = owner;
		InitializeComponent();
	}


	void onClear(object sender, EventArgs e)  {
		string	strID = txtTransID.Text;

		// ClearTransmitter reads the ID as four hex pairs, the form the transmitter list shows.
		if (strID.Length < 8)  {
			MessageBox.Show(this, "Please enter the 8-character Transmitter ID as it is shown in the list.", VersionInfo.m_strProgramTitle);
			return;
		}
		switch (_owner.ClearTransmitter(strID))  {
			case 0:
				lblMessage.Text = "Transmitter " + strID + " was cleared.";
				break;
			case 2:
				lblMessage.Text = "Communications Port error.";
				break;
			default:
				lblMessage.Text = "Transmitter " + strID + " was not cleared.";
				break;
		}
	}

	void onClose(object sender, EventArgs e)  {
		Close();
	}

	void onClosed(object sender, FormClosedEventArgs e)  {
		_owner.Enabled = true;
	}


	#region  Windows Form Designer generated code
	private void InitializeComponent() {
		this.label1 = new System.Windows.Forms.Label();
		this.txtTransID = new System.Windows.Forms.TextBox();
		this.lblMessage = new System.Windows.Forms.Label();
		this.btnClear = new System.Windows.Forms.Button();
		this.btnClose = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(12, 15);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(90, 20);
		this.label1.TabIndex = 0;
		this.label1.Text = "Transmitter ID:";
		// 
		// txtTransID
		// 
		this.txtTransID.Location = new System.Drawing.Point(108, 12);
		this.txtTransID.MaxLength = 8;
		this.txtTransID.Name = "txtTransID";
		this.txtTransID.Size = new System.Drawing.Size(80, 20);
		this.txtTransID.TabIndex = 1;
		// 
		// lblMessage
		// 
		this.lblMessage.Location = new System.Drawing.Point(12, 44);
		this.lblMessage.Name = "lblMessage";
		this.lblMessage.Size = new System.Drawing.Size(260, 20);
		this.lblMessage.TabIndex = 2;
		// 
		// btnClear
		// 
		this.btnClear.Location = new System.Drawing.Point(66, 72);
		this.btnClear.Name = "btnClear";
		this.btnClear.Size = new System.Drawing.Size(120, 23);
		this.btnClear.TabIndex = 3;
		this.btnClear.Text = "Clear Transmitter";
		this.btnClear.Click += new System.EventHandler(this.onClear);
		// 
		// btnClose
		// 
		this.btnClose.Location = new System.Drawing.Point(197, 72);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 4;
		this.btnClose.Text = "Close";
		this.btnClose.Click += new System.EventHandler(this.onClose);
		// 
		// frmClearTrans
		// 
		this.AcceptButton = this.btnClear;
		this.CancelButton = this.btnClose;
		this.ClientSize = new System.Drawing.Size(284, 107);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.txtTransID);
		this.Controls.Add(this.lblMessage);
		this.Controls.Add(this.btnClear);
		this.Controls.Add(this.btnClose);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "frmClearTrans";
		this.ShowInTaskbar = false;
		this.Text = "Clear Transmitter";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.onClosed);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion
}
}
