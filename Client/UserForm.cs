/*
 * The constructor copies the stored history days and the EmailServer settings into the option
 * panels, and OK copies the panels back, blanking account and proxy fields whose box is unchecked.
 * The History, Import/Export and Favorites pages act at once through their events, clearing
 * history or importing and then refreshing the Controller, so Cancel does not undo them.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Util;                                         // Importer
using CustomControls;
using MiveLinDomain;

namespace Client
{
	/// <summary>
	/// The options: unrated history, import and export, Microsoft Favorites and email. OK stores
	/// the history days and the email settings; Cancel leaves them as they were.
	/// </summary>
	public class UserForm : System.Windows.Forms.Form
	{
		private Model model;
		private Controller controller;
		private EmailServer emailServer;

		private System.Windows.Forms.TabControl tabControl;
		private HistoryOptionsPanel historyPanel;
		private ImportExportOptionsPanel importExportPanel;
		private ImportFavoritesOptionsPanel favoritesPanel;
		private ConfigureEmailPanel emailPanel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public UserForm(Model model, Controller controller)
		{
			this.model = model;
			this.controller = controller;
			this.emailServer = new EmailServer(model);
			InitializeComponent();

			historyPanel.DaysOfHistory = PropertyPeer.GetInteger(model.Connection, "history.days", 1);
			emailPanel.SenderName = emailServer.SenderName;
			emailPanel.SenderEmail = emailServer.SenderEmail;
			emailPanel.UsePeerEmailServer = emailServer.UsePeerEmailServer;
			emailPanel.Host = emailServer.ServerHost;
			emailPanel.Port = emailServer.ServerPort.ToString();
			// The boxes are derived: a non-empty account name means authentication is on, and OK
			// stores an empty name when the box is off, so the setting survives a round trip.
			emailPanel.RequiresAuthentication = emailServer.AccountName.Length > 0;
			emailPanel.AccountName = emailServer.AccountName;
			emailPanel.AccountPassword = emailServer.AccountPassword;
			emailPanel.RequiresProxy = emailServer.ProxyAddress.Length > 0;
			emailPanel.ProxyAddress = emailServer.ProxyAddress;
			emailPanel.ProxyPortNumber = emailServer.ProxyPortNumber;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.historyPanel = new CustomControls.HistoryOptionsPanel();
			this.importExportPanel = new CustomControls.ImportExportOptionsPanel(this.model);
			this.favoritesPanel = new CustomControls.ImportFavoritesOptionsPanel();
			this.emailPanel = new CustomControls.ConfigureEmailPanel();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.historyPanel.Name = "historyPanel";
			this.historyPanel.ClearHistoryButtonPushed += new ButtonPushed(this.historyPanel_ClearHistoryButtonPushed);
			this.importExportPanel.Name = "importExportPanel";
			this.importExportPanel.ImportFinished += new ButtonPushed(this.importExportPanel_ImportFinished);
			this.favoritesPanel.Name = "favoritesPanel";
			this.favoritesPanel.ImportButtonPushed += new ButtonPushed(this.favoritesPanel_ImportButtonPushed);
			this.emailPanel.Name = "emailPanel";
			this.tabControl.Location = new System.Drawing.Point(8, 8);
			this.tabControl.Size = new System.Drawing.Size(316, 432);
			AddPage("History", this.historyPanel);
			AddPage("Import/Export", this.importExportPanel);
			AddPage("Favorites", this.favoritesPanel);
			AddPage("Email", this.emailPanel);
			this.okButton.Location = new System.Drawing.Point(168, 448);
			this.okButton.Name = "okButton";
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(249, 448);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Text = "Cancel";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(332, 480);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.cancelButton, this.okButton, this.tabControl });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Peer>Mark Options";
			this.ResumeLayout(false);
		}

		private void AddPage(string text, System.Windows.Forms.Control panel)
		{
			System.Windows.Forms.TabPage page = new System.Windows.Forms.TabPage(text);
			panel.Dock = System.Windows.Forms.DockStyle.Fill;
			page.Controls.Add(panel);
			this.tabControl.TabPages.Add(page);
		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			PropertyPeer.SetInteger(model.Connection, "history.days", historyPanel.DaysOfHistory);
			emailServer.SenderName = emailPanel.SenderName;
			emailServer.SenderEmail = emailPanel.SenderEmail;
			emailServer.UsePeerEmailServer = emailPanel.UsePeerEmailServer;
			emailServer.ServerHost = emailPanel.Host;
			// A port that is not a whole number, such as "25a", makes Convert.ToInt32 throw, so
			// the assignments after it are skipped and DialogResult stays unset.
			emailServer.ServerPort = Convert.ToInt32(emailPanel.Port);
			emailServer.AccountName = emailPanel.RequiresAuthentication ? emailPanel.AccountName : "";
			emailServer.AccountPassword = emailPanel.RequiresAuthentication ? emailPanel.AccountPassword : "";
			emailServer.ProxyAddress = emailPanel.RequiresProxy ? emailPanel.ProxyAddress : "";
			// The proxy port is copied whether or not the proxy box is checked.
			emailServer.ProxyPortNumber = emailPanel.ProxyPortNumber;
			this.DialogResult = DialogResult.OK;
		}

		private void historyPanel_ClearHistoryButtonPushed(object sender, EventArgs args)
		{
			// Cleared at once, not on OK.
			controller.ClearHistory();
		}

		private void importExportPanel_ImportFinished(object sender, EventArgs args)
		{
			controller.UpdateAll();
		}

		/// <summary>
		/// The favorites go through an export file, which the Importer merges.
		/// </summary>
		private void favoritesPanel_ImportButtonPushed(object sender, EventArgs args)
		{
			// GetTempFileName creates an empty file; the extractor writes the favorites into it,
			// the Importer reads them back, and the file is deleted afterwards.
			string file = Path.GetTempFileName();
			new MSExtractor().Extract(new StreamWriter(file));
			StreamReader stream = new StreamReader(file);
			new Importer(model).Import(stream);
			stream.Close();
			File.Delete(file);
			controller.UpdateAll();
		}
	}
}
