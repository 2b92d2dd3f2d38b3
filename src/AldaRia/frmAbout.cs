using  System;
using  System.Windows.Forms;

namespace AldaRia  {
/// <summary>
/// Help > About: the program's title, version and maker.
/// </summary>
public class frmAbout : Form  {
	private frmMain	_owner;
	PictureBox	picLogo;
	Label	lblAbout;
	Button	btnOK;

	public frmAbout(frmMain owner)  {
		_owner = owner;
		InitializeComponent();
		picLogo.Image = Properties.Resources.PTI_2012;
		lblAbout.Text = VersionInfo.m_strProgramTitle + "\n"
			+ "Version " + VersionInfo.m_strVersionNum + "\n"
			+ VersionInfo.m_strCopyright + "\n\n"
			+ VersionInfo.m_strCompany + "\n"
			+ VersionInfo.m_strAddress + "\n"
			+ VersionInfo.m_strPhone;
	}


	void onOK(object sender, EventArgs e)  {
		Close();
	}

	void onClosed(object sender, FormClosedEventArgs e)  {
		_owner.Enabled = true;
	}


	#region  Windows Form Designer generated code
	private void InitializeComponent() {
		this.picLogo = new System.Windows.Forms.PictureBox();
		this.lblAbout = new System.Windows.Forms.Label();
		this.btnOK = new System.Windows.Forms.Button();
		((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
		this.SuspendLayout();
		// 
		// picLogo
		// 
		this.picLogo.Location = new System.Drawing.Point(12, 12);
		this.picLogo.Name = "picLogo";
		this.picLogo.Size = new System.Drawing.Size(96, 96);
		this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		this.picLogo.TabStop = false;
		// 
		// lblAbout
		// 
		this.lblAbout.Location = new System.Drawing.Point(120, 12);
		this.lblAbout.Name = "lblAbout";
		this.lblAbout.Size = new System.Drawing.Size(300, 110);
		this.lblAbout.TabIndex = 0;
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(345, 130);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 1;
		this.btnOK.Text = "OK";
		this.btnOK.Click += new System.EventHandler(this.onOK);
		// 
		// frmAbout
		// 
		this.AcceptButton = this.btnOK;
		this.ClientSize = new System.Drawing.Size(432, 165);
		this.Controls.Add(this.picLogo);
		this.Controls.Add(this.lblAbout);
		this.Controls.Add(this.btnOK);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "frmAbout";
		this.ShowInTaskbar = false;
		this.Text = "About";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.onClosed);
		((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
		this.ResumeLayout(false);
	}
	#endregion
}
}
