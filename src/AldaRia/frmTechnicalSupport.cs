using  System;
using  System.Windows.Forms;

namespace AldaRia  {
/// <summary>
/// Help > Support Contact Information: who to call or visit for support.
/// </summary>
public class frmTechnicalSupport : Form  {
	private frmMain	_owner;
	Label	lblSupport;
	Button	btnOK;

	public frmTechnicalSupport(frmMain owner)  {
		_owner = owner;
		InitializeComponent();
		lblSupport.Text = "For technical support contact:\n\n"
			+ VersionInfo.m_strCompany + "\n"
			+ VersionInfo.m_strAddress + "\n"
			+ "Phone: " + VersionInfo.m_strPhone + "\n"
			+ VersionInfo.m_strLinkSupport;
	}


	void onOK(object sender, EventArgs e)  {
		Close();
	}

	void onClosed(object sender, FormClosedEventArgs e)  {
		_owner.Enabled = true;
	}


	#region  Windows Form Designer generated code
	private void InitializeComponent() {
		this.lblSupport = new System.Windows.Forms.Label();
		this.btnOK = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// lblSupport
		// 
		this.lblSupport.Location = new System.Drawing.Point(12, 12);
		this.lblSupport.Name = "lblSupport";
		this.lblSupport.Size = new System.Drawing.Size(300, 100);
		this.lblSupport.TabIndex = 0;
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(237, 118);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 1;
		this.btnOK.Text = "OK";
		this.btnOK.Click += new System.EventHandler(this.onOK);
		// 
		// frmTechnicalSupport
		// 
		this.AcceptButton = this.btnOK;
		this.ClientSize = new System.Drawing.Size(324, 153);
		this.Controls.Add(this.lblSupport);
		this.Controls.Add(this.btnOK);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "frmTechnicalSupport";
		this.ShowInTaskbar = false;
		this.Text = "Support Contact Information";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.onClosed);
		this.ResumeLayout(false);
	}
	#endregion
}
}
