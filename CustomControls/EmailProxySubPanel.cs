/*
 * Collects proxy settings: a check box turns the proxy on, and its CheckedChanged handler enables
 * or disables the address and port fields and their labels through EnableProxyFields. The port box
 * is checked on Validating, and the three properties read and write the controls directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CustomControls
{
	public class EmailProxySubPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox requiresCheckBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label proxyInfoLabel;
		private System.Windows.Forms.TextBox portNumberText;
		private System.Windows.Forms.TextBox addressText;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public EmailProxySubPanel()
		{
			InitializeComponent();

			proxyInfoLabel.Text = "If your system accesses the Internet through a proxy server, " +
				"check your Internet Explorer settings or ask your network administrator for the address and port settings.";
			// The check box starts unchecked and CheckedChanged has not fired, so this call is
			// what starts the fields disabled.
			EnableProxyFields(requiresCheckBox.Checked);
		}

		#region component designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.proxyInfoLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.requiresCheckBox = new System.Windows.Forms.CheckBox();
			this.portNumberText = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.addressText = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.proxyInfoLabel);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.requiresCheckBox);
			this.groupBox1.Controls.Add(this.portNumberText);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.addressText);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(256, 222);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Internet Proxy Settings";
			// 
			// proxyInfoLabel
			// 
			this.proxyInfoLabel.BackColor = System.Drawing.SystemColors.Info;
			this.proxyInfoLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.proxyInfoLabel.ForeColor = System.Drawing.SystemColors.InfoText;
			this.proxyInfoLabel.Location = new System.Drawing.Point(16, 24);
			this.proxyInfoLabel.Name = "proxyInfoLabel";
			this.proxyInfoLabel.Size = new System.Drawing.Size(224, 80);
			this.proxyInfoLabel.TabIndex = 18;
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(16, 200);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 16);
			this.label5.TabIndex = 17;
			this.label5.Text = "(Often 8080)";
			// 
			// requiresCheckBox
			// 
			this.requiresCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.requiresCheckBox.Location = new System.Drawing.Point(16, 116);
			this.requiresCheckBox.Name = "requiresCheckBox";
			this.requiresCheckBox.Size = new System.Drawing.Size(216, 24);
			this.requiresCheckBox.TabIndex = 14;
			this.requiresCheckBox.Text = "Use a proxy server for sending email via the Brightline Software web server.";
			this.requiresCheckBox.CheckedChanged += new System.EventHandler(this.requiresCheckBox_CheckedChanged);
			// 
			// portNumberText
			// 
			this.portNumberText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.portNumberText.Location = new System.Drawing.Point(120, 184);
			this.portNumberText.Name = "portNumberText";
			this.portNumberText.Size = new System.Drawing.Size(120, 20);
			this.portNumberText.TabIndex = 13;
			this.portNumberText.Text = "";
			this.portNumberText.Validating += new System.ComponentModel.CancelEventHandler(this.portNumberText_Validating);
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(16, 184);
			this.label3.Name = "label3";
			this.label3.TabIndex = 16;
			this.label3.Text = "Port number:";
			// 
			// addressText
			// 
			this.addressText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.addressText.Location = new System.Drawing.Point(120, 152);
			this.addressText.Name = "addressText";
			this.addressText.Size = new System.Drawing.Size(120, 20);
			this.addressText.TabIndex = 12;
			this.addressText.Text = "";
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Location = new System.Drawing.Point(16, 152);
			this.label4.Name = "label4";
			this.label4.TabIndex = 15;
			this.label4.Text = "Address:         http://";
			// 
			// EmailProxySubPanel
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "EmailProxySubPanel";
			this.Size = new System.Drawing.Size(256, 224);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		public string Address
		{
			get
			{
				return addressText.Text;
			}
			set
			{
				addressText.Text = value;
			}
		}

		public int PortNumber
		{
			get
			{
				// Convert.ToInt32 throws FormatException on empty or non-numeric text.
				return Convert.ToInt32(portNumberText.Text);
			}
			set
			{
				portNumberText.Text = Convert.ToString(value);
			}
		}

		public bool RequiresProxy
		{
			get
			{
				return requiresCheckBox.Checked;
			}
			set
			{
				requiresCheckBox.Checked = value;
			}
		}

		private void EnableProxyFields(bool enabled) {
			portNumberText.Enabled = enabled;
			addressText.Enabled = enabled;
			label4.Enabled = enabled;
			label3.Enabled = enabled;
			label5.Enabled = enabled;
		}

		private void requiresCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			EnableProxyFields( requiresCheckBox.Checked );
		}

		private void portNumberText_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			// Starts at -1 so that text Parse rejects lands in the same check as zero or
			// negatives; e.g. "abc" and "0" both show the message and cancel, keeping focus in the
			// box, while "25" passes.
			int port = -1;

			try {
				port = Int32.Parse( portNumberText.Text );
			} catch (Exception) {}

			if (port <= 0) {
				MessageBox.Show(this.portNumberText, "The port must be a number larger than zero", 
					"Invalid Port Number", MessageBoxButtons.OK, MessageBoxIcon.Information);
				e.Cancel = true;
			}
		}
	}
}
