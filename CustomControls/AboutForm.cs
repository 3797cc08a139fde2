/*
 * Builds a fixed About dialog showing a logo, the assembly version and a trial notice taken from
 * Registration.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// The program's name, logo, version and trial state.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox logo;
		private System.Windows.Forms.Label aboutLabel;
		private System.Windows.Forms.Button okButton;

		public AboutForm()
		{
			InitializeComponent();

			string logoFile = Path.Combine(Util.PathTool.GetPath("images", "images"), "peer_logo_64px.gif");
			// A missing image file leaves the picture box empty instead of throwing.
			if (File.Exists(logoFile))
				logo.Image = Image.FromFile(logoFile);
			// Constructing Registration reads the first-run date from the registry and writes
			// today's date there if none exists, so opening this dialog can start the trial.
			Registration reg = new Registration();
			aboutLabel.Text = "Peer>Mark bookmark organizer\r\nVersion " + GetType().Assembly.GetName().Version
				+ "\r\n\r\n" + (reg.Status == Registration.STATUS_TRIALEXPIRED ? "The trial period has ended." : "Trial version");
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.logo = new System.Windows.Forms.PictureBox();
			this.aboutLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.logo.Location = new System.Drawing.Point(8, 8);
			this.logo.Size = new System.Drawing.Size(64, 64);
			this.aboutLabel.Location = new System.Drawing.Point(80, 8);
			this.aboutLabel.Size = new System.Drawing.Size(216, 80);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(221, 96);
			this.okButton.Text = "OK";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(304, 128);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.okButton, this.aboutLabel, this.logo });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About Peer>Mark";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
