/*
 * Shows the email configuration page: sender name and address boxes, two radio buttons choosing
 * how mail is sent, and a subPanel area holding one of two sub-panels. The proxy sub-panel is
 * shown while the first button is checked, and the server sub-panel while the second is. Both
 * sub-panels are created once in the constructor and kept until Dispose, so values in the hidden
 * one stay readable. The properties pass straight through to the text boxes, check boxes and
 * sub-panel properties.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CustomControls
{
	public class ConfigureEmailPanel : System.Windows.Forms.UserControl
	{
		private EmailServerSubPanel emailServerSubPanel;
		private EmailProxySubPanel emailProxySubPanel;
		
		private System.Windows.Forms.TextBox senderEmailText;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox senderNameText;
		private System.Windows.Forms.Label label6;
		
		private System.Windows.Forms.RadioButton usePeerEmailServerRadioButton;
		private System.Windows.Forms.RadioButton useISPEmailServerRadioButton;
		private System.Windows.Forms.LinkLabel peerServerHelpLinkLabel;
		private System.Windows.Forms.LinkLabel ISPServerHelpLinkLabel;
		private System.Windows.Forms.Panel subPanel;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor
		/// </summary>
		public ConfigureEmailPanel()
		{
			InitializeComponent();

			// Replaces the bare file name set in InitializeComponent with the path from PathTool,
			// the same path both link handlers pass to Help.ShowHelp.
			helpProvider1.HelpNamespace = Util.PathTool.GetPath("helpfile", "help_mark.chm");

			emailServerSubPanel = new EmailServerSubPanel();
			emailProxySubPanel = new EmailProxySubPanel();

			// The sub-panels exist only after InitializeComponent, and the designer checks the
			// first radio button before wiring CheckedChanged, so the matching proxy panel has to
			// be placed here by hand.
			subPanel.Controls.Clear();
			subPanel.Controls.Add(emailProxySubPanel);
		}

		#region component designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// The sub-panel not shown in subPanel is no child control, so it is disposed here.
				emailServerSubPanel.Dispose();
				emailProxySubPanel.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.senderEmailText = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.senderNameText = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.usePeerEmailServerRadioButton = new System.Windows.Forms.RadioButton();
			this.useISPEmailServerRadioButton = new System.Windows.Forms.RadioButton();
			this.peerServerHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.ISPServerHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.subPanel = new System.Windows.Forms.Panel();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// senderEmailText
			// 
			this.senderEmailText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.senderEmailText.Location = new System.Drawing.Point(120, 56);
			this.senderEmailText.Name = "senderEmailText";
			this.senderEmailText.Size = new System.Drawing.Size(156, 20);
			this.senderEmailText.TabIndex = 13;
			this.senderEmailText.Text = "";
			// 
			// label7
			// 
			this.label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label7.Location = new System.Drawing.Point(16, 56);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(96, 23);
			this.label7.TabIndex = 14;
			this.label7.Text = "Sender email:";
			// 
			// senderNameText
			// 
			this.senderNameText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.senderNameText.Location = new System.Drawing.Point(120, 24);
			this.senderNameText.Name = "senderNameText";
			this.senderNameText.Size = new System.Drawing.Size(156, 20);
			this.senderNameText.TabIndex = 11;
			this.senderNameText.Text = "";
			// 
			// label6
			// 
			this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label6.Location = new System.Drawing.Point(16, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(96, 23);
			this.label6.TabIndex = 12;
			this.label6.Text = "Sender name:";
			// 
			// usePeerEmailServerRadioButton
			// 
			this.usePeerEmailServerRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.usePeerEmailServerRadioButton.Checked = true;
			this.usePeerEmailServerRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.usePeerEmailServerRadioButton.Location = new System.Drawing.Point(16, 96);
			this.usePeerEmailServerRadioButton.Name = "usePeerEmailServerRadioButton";
			this.usePeerEmailServerRadioButton.Size = new System.Drawing.Size(192, 24);
			this.usePeerEmailServerRadioButton.TabIndex = 15;
			this.usePeerEmailServerRadioButton.TabStop = true;
			this.usePeerEmailServerRadioButton.Text = "Use Brightline Software email server";
			this.usePeerEmailServerRadioButton.CheckedChanged += new System.EventHandler(this.usePeerEmailServerRadioButton_CheckedChanged);
			// 
			// useISPEmailServerRadioButton
			// 
			this.useISPEmailServerRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.useISPEmailServerRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.useISPEmailServerRadioButton.Location = new System.Drawing.Point(16, 120);
			this.useISPEmailServerRadioButton.Name = "useISPEmailServerRadioButton";
			this.useISPEmailServerRadioButton.Size = new System.Drawing.Size(192, 24);
			this.useISPEmailServerRadioButton.TabIndex = 16;
			this.useISPEmailServerRadioButton.Text = "Use personal ISP email server";
			this.useISPEmailServerRadioButton.CheckedChanged += new System.EventHandler(this.useISPEmailServerRadioButton_CheckedChanged);
			// 
			// peerServerHelpLinkLabel
			// 
			this.peerServerHelpLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.peerServerHelpLinkLabel.Location = new System.Drawing.Point(208, 96);
			this.peerServerHelpLinkLabel.Name = "peerServerHelpLinkLabel";
			this.peerServerHelpLinkLabel.Size = new System.Drawing.Size(80, 23);
			this.peerServerHelpLinkLabel.TabIndex = 17;
			this.peerServerHelpLinkLabel.TabStop = true;
			this.peerServerHelpLinkLabel.Text = "More info...";
			this.peerServerHelpLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.peerServerHelpLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.peerServerHelpLinkLabel_LinkClicked);
			// 
			// ISPServerHelpLinkLabel
			// 
			this.ISPServerHelpLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ISPServerHelpLinkLabel.Location = new System.Drawing.Point(208, 120);
			this.ISPServerHelpLinkLabel.Name = "ISPServerHelpLinkLabel";
			this.ISPServerHelpLinkLabel.Size = new System.Drawing.Size(80, 23);
			this.ISPServerHelpLinkLabel.TabIndex = 18;
			this.ISPServerHelpLinkLabel.TabStop = true;
			this.ISPServerHelpLinkLabel.Text = "More info...";
			this.ISPServerHelpLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ISPServerHelpLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ISPServerHelpLinkLabel_LinkClicked);
			// 
			// subPanel
			// 
			this.subPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.subPanel.Location = new System.Drawing.Point(16, 160);
			this.subPanel.Name = "subPanel";
			this.subPanel.Size = new System.Drawing.Size(264, 224);
			this.subPanel.TabIndex = 19;
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "help_mark.chm";
			// 
			// ConfigureEmailPanel
			// 
			this.Controls.Add(this.subPanel);
			this.Controls.Add(this.ISPServerHelpLinkLabel);
			this.Controls.Add(this.peerServerHelpLinkLabel);
			this.Controls.Add(this.useISPEmailServerRadioButton);
			this.Controls.Add(this.usePeerEmailServerRadioButton);
			this.Controls.Add(this.senderEmailText);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.senderNameText);
			this.Controls.Add(this.label6);
			this.helpProvider1.SetHelpKeyword(this, "EmailConfiguration.html");
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
			this.Name = "ConfigureEmailPanel";
			this.helpProvider1.SetShowHelp(this, true);
			this.Size = new System.Drawing.Size(300, 400);
			this.ResumeLayout(false);

		}
		#endregion
		#region properties
		/// <summary>
		/// Reads the server sub-panel even while it is hidden, so it returns the last typed or set
		/// value whichever radio button is checked.
		/// </summary>
		public string Host
		{
			get
			{
				return emailServerSubPanel.hostText.Text;
			}
			set
			{
				emailServerSubPanel.hostText.Text = value;
			}
		}

		public string Port
		{
			get
			{
				return emailServerSubPanel.portText.Text;
			}
			set
			{
				emailServerSubPanel.portText.Text = value;
			}
		}

		public string SenderEmail
		{
			get
			{
				return senderEmailText.Text;
			}
			set
			{
				senderEmailText.Text = value;
			}
		}

		public string SenderName
		{
			get
			{
				return senderNameText.Text;
			}
			set
			{
				senderNameText.Text = value;
			}
		}

		public bool RequiresAuthentication
		{
			get
			{
				return emailServerSubPanel.requiresCheckBox.Checked;
			}
			set
			{
				emailServerSubPanel.requiresCheckBox.Checked = value;
			}
		}

		public string AccountPassword
		{
			get
			{
				return emailServerSubPanel.accountPasswordText.Text;
			}
			set
			{
				emailServerSubPanel.accountPasswordText.Text = value;
			}
		}

		public string AccountName
		{
			get
			{
				return emailServerSubPanel.accountNameText.Text;
			}
			set
			{
				emailServerSubPanel.accountNameText.Text = value;
			}
		}

		public string ProxyAddress
		{
			get
			{
				return emailProxySubPanel.Address;
			}
			set
			{
				emailProxySubPanel.Address = value;
			}
		}

		/// <summary>
		/// A port box that is empty or not numeric makes this throw instead of returning a default.
		/// </summary>
		public int ProxyPortNumber
		{
			get
			{
				return emailProxySubPanel.PortNumber;
			}
			set
			{
				emailProxySubPanel.PortNumber = value;
			}
		}

		public bool RequiresProxy
		{
			get
			{
				return emailProxySubPanel.RequiresProxy;
			}
			set
			{
				emailProxySubPanel.RequiresProxy = value;
			}
		}

		public bool UsePeerEmailServer
		{
			get
			{
				return usePeerEmailServerRadioButton.Checked;
			}
			set
			{
				// Both buttons are set because unchecking the first alone would leave neither
				// checked; e.g. false leaves the second checked and the server sub-panel shown.
				usePeerEmailServerRadioButton.Checked = value;
				useISPEmailServerRadioButton.Checked = !value;
			}
		}
		#endregion

		#region control event handlers
		private void usePeerEmailServerRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			// Runs on unchecking as well as checking and ignores Checked; clearing first keeps at
			// most one sub-panel in subPanel.
			subPanel.Controls.Clear();
			subPanel.Controls.Add(emailProxySubPanel);
		}

		private void useISPEmailServerRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			subPanel.Controls.Clear();
			subPanel.Controls.Add(emailServerSubPanel);
		}
		#endregion

		private void ISPServerHelpLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Opens the same topic as the other link and as F1 on the panel.
			Help.ShowHelp(this, Util.PathTool.GetPath("helpfile", "help_mark.chm"), HelpNavigator.Topic, "EmailConfiguration.html");
		}

		private void peerServerHelpLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Help.ShowHelp(this, Util.PathTool.GetPath("helpfile", "help_mark.chm"), HelpNavigator.Topic, "EmailConfiguration.html");
		}
	}
}
