/*
 * A user control grouping SMTP host, port and optional account fields. The account name, password
 * and their labels follow the authentication checkbox: they are set at construction and again on
 * every CheckedChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// Settings of the user's own SMTP server, read and written by ConfigureEmailPanel through its
	/// fields. The account fields are enabled only while authentication is ticked.
	/// </summary>
	public class EmailServerSubPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Internal so code in the same assembly can read and fill the values directly; the port is
		/// plain text with no number check here.
		/// </summary>
		internal System.Windows.Forms.TextBox hostText;
		internal System.Windows.Forms.TextBox portText;
		internal System.Windows.Forms.CheckBox requiresCheckBox;
		internal System.Windows.Forms.TextBox accountNameText;
		internal System.Windows.Forms.TextBox accountPasswordText;

		public EmailServerSubPanel()
		{
			InitializeComponent();
			// The designer code sets no Checked value, so the checkbox starts unchecked and the
			// account fields begin disabled.
			EnableAccountFields(requiresCheckBox.Checked);
		}

		#region component designer generated code
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.hostText = new System.Windows.Forms.TextBox();
			this.portText = new System.Windows.Forms.TextBox();
			this.requiresCheckBox = new System.Windows.Forms.CheckBox();
			this.accountNameText = new System.Windows.Forms.TextBox();
			this.accountPasswordText = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Size = new System.Drawing.Size(96, 20);
			this.label1.Text = "SMTP host:";
			this.hostText.Location = new System.Drawing.Point(120, 24);
			this.hostText.Size = new System.Drawing.Size(120, 20);
			this.hostText.TabIndex = 1;
			this.label2.Location = new System.Drawing.Point(16, 56);
			this.label2.Size = new System.Drawing.Size(96, 20);
			this.label2.Text = "Port number:";
			this.portText.Location = new System.Drawing.Point(120, 56);
			this.portText.Size = new System.Drawing.Size(120, 20);
			this.portText.TabIndex = 2;
			this.requiresCheckBox.Location = new System.Drawing.Point(16, 88);
			this.requiresCheckBox.Size = new System.Drawing.Size(224, 24);
			this.requiresCheckBox.TabIndex = 3;
			this.requiresCheckBox.Text = "Server requires authentication";
			this.requiresCheckBox.CheckedChanged += new System.EventHandler(this.requiresCheckBox_CheckedChanged);
			this.label3.Location = new System.Drawing.Point(16, 120);
			this.label3.Size = new System.Drawing.Size(96, 20);
			this.label3.Text = "Account name:";
			this.accountNameText.Location = new System.Drawing.Point(120, 120);
			this.accountNameText.Size = new System.Drawing.Size(120, 20);
			this.accountNameText.TabIndex = 4;
			this.label4.Location = new System.Drawing.Point(16, 152);
			this.label4.Size = new System.Drawing.Size(96, 20);
			this.label4.Text = "Password:";
			this.accountPasswordText.Location = new System.Drawing.Point(120, 152);
			this.accountPasswordText.Size = new System.Drawing.Size(120, 20);
			this.accountPasswordText.TabIndex = 5;
			this.accountPasswordText.PasswordChar = '*';
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.label1, this.hostText, this.label2, this.portText, this.requiresCheckBox,
				this.label3, this.accountNameText, this.label4, this.accountPasswordText});
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Size = new System.Drawing.Size(256, 222);
			this.groupBox1.Text = "Email Server Settings";
			this.Controls.Add(this.groupBox1);
			this.Name = "EmailServerSubPanel";
			this.Size = new System.Drawing.Size(256, 224);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void EnableAccountFields(bool enabled)
		{
			accountNameText.Enabled = enabled;
			accountPasswordText.Enabled = enabled;
			label3.Enabled = enabled;
			label4.Enabled = enabled;
		}

		private void requiresCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableAccountFields(requiresCheckBox.Checked);
		}
	}
}
