/*
 * Shows when the trial ends or has ended, computed from Registration's first-run date plus
 * TRIAL_DAYS, and passes the trimmed key to LicenceServer when Register is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// Shows the trial state and takes a registration key, which the licence server checks.
	/// </summary>
	public class RegistrationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox keyText;
		private System.Windows.Forms.Button registerButton;
		private System.Windows.Forms.Button closeButton;

		public RegistrationForm()
		{
			InitializeComponent();

			Registration reg = new Registration();
			// Status reports expired once now reaches this moment, which is midnight of the
			// first-run day plus 30 days, so the end day itself already counts as ended.
			DateTime end = reg.FirstRunDate.AddDays(Registration.TRIAL_DAYS);
			if (reg.Status == Registration.STATUS_TRIALEXPIRED)
				statusLabel.Text = "The trial period of Peer>Mark ended on " + end.ToShortDateString() + ".";
			else
				statusLabel.Text = "This is a trial version of Peer>Mark. The trial period ends on " + end.ToShortDateString() + ".";
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.statusLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.keyText = new System.Windows.Forms.TextBox();
			this.registerButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.statusLabel.BackColor = System.Drawing.SystemColors.Info;
			this.statusLabel.Location = new System.Drawing.Point(8, 8);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(296, 48);
			this.label1.Location = new System.Drawing.Point(8, 72);
			this.label1.Size = new System.Drawing.Size(104, 20);
			this.label1.Text = "Registration key:";
			this.keyText.Location = new System.Drawing.Point(112, 72);
			this.keyText.Name = "keyText";
			this.keyText.Size = new System.Drawing.Size(192, 20);
			this.keyText.TabIndex = 0;
			this.registerButton.Location = new System.Drawing.Point(144, 112);
			this.registerButton.Name = "registerButton";
			this.registerButton.TabIndex = 1;
			this.registerButton.Text = "Register";
			this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(229, 112);
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			this.AcceptButton = this.registerButton;
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(312, 144);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.closeButton, this.registerButton, this.keyText, this.label1, this.statusLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Peer>Mark Registration";
			this.ResumeLayout(false);
		}
		#endregion

		private void registerButton_Click(object sender, System.EventArgs e)
		{
			// Only a rejection changes the form; an accepted key leaves the label as it is and
			// keeps the dialog open.
			if (!LicenceServer.Accepts(keyText.Text.Trim()))
				statusLabel.Text = "The registration key was not accepted.";
		}
	}
}
