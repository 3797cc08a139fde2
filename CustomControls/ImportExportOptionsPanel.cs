/*
 * A user control with three buttons: import bookmarks from a .pmark email attachment, import from
 * an XML file, or export the whole database to XML. Each button picks a file, passes the path to
 * an ImportExportWaiter, runs its Import or Export on a background thread, and hands that thread
 * to BusyForm.Monitor with an argument of 60. The two XML buttons first check Registration and
 * stop if the trial has expired. For imports, the BusyForm's finished event is forwarded as
 * ImportFinished; exports raise nothing.
 */
using System;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace CustomControls
{
	/// <summary>
	/// Options Panel for UserForm.
	/// Allows the user to import and export packages.
	/// </summary>
	public class ImportExportOptionsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised only for imports, after the BusyForm reports finished; the export button never
		/// subscribes to it.
		/// </summary>
		public event ButtonPushed ImportFinished;

		#region Component Designer generated code
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button importFromEmail;
		private System.Windows.Forms.Button importFromXml;
		private System.Windows.Forms.Button exportToXml;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;

		private System.ComponentModel.Container components = null;

		MiveLinDomain.Model model;

		/// <summary>
		/// Create this panel with its label and controls.
		/// </summary>
		public ImportExportOptionsPanel(MiveLinDomain.Model model)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.model = model;

			label1.Text = "Packages of bookmarks can be imported from email attachments";
			label1.Text += " sent to you by your friends. You can double-click";
			label1.Text += " on the attachment file with the .pmark extension, or";
			label1.Text += " use the Import from Email Attachment button below";
			label1.Text += " to select the attachment file.";
			label1.Text += "\r\n\r\n";
			label1.Text += "The entire Peer>Mark database can be exported to make backup copies";
			label1.Text += " or to transfer your data to another computer.";
			label1.Text += "\r\nUse the Import from XML button to load exported data files.";
			label1.Text += " The import command will safely merge data from the file";
			label1.Text += " into your Peer>Mark database.";
		}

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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.importFromEmail = new System.Windows.Forms.Button();
			this.importFromXml = new System.Windows.Forms.Button();
			this.exportToXml = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Info;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 160);
			this.label1.TabIndex = 1;
			// 
			// importFromEmail
			// 
			this.importFromEmail.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.importFromEmail.Location = new System.Drawing.Point(56, 208);
			this.importFromEmail.Name = "importFromEmail";
			this.importFromEmail.Size = new System.Drawing.Size(184, 23);
			this.importFromEmail.TabIndex = 2;
			this.importFromEmail.Text = "Import from Email Attachment";
			this.importFromEmail.Click += new System.EventHandler(this.importFromEmail_Click);
			// 
			// importFromXml
			// 
			this.importFromXml.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.importFromXml.Location = new System.Drawing.Point(56, 248);
			this.importFromXml.Name = "importFromXml";
			this.importFromXml.Size = new System.Drawing.Size(184, 23);
			this.importFromXml.TabIndex = 3;
			this.importFromXml.Text = "Import from XML File";
			this.importFromXml.Click += new System.EventHandler(this.importFromXml_Click);
			// 
			// exportToXml
			// 
			this.exportToXml.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.exportToXml.Location = new System.Drawing.Point(56, 288);
			this.exportToXml.Name = "exportToXml";
			this.exportToXml.Size = new System.Drawing.Size(184, 23);
			this.exportToXml.TabIndex = 4;
			this.exportToXml.Text = "Export to XML File";
			this.exportToXml.Click += new System.EventHandler(this.exportToXml_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "xml";
			this.openFileDialog1.Filter = "Export files (*.xml)|*.xml|Email attachments (*.pmark)|*.pmark|All files|*.*";
			this.openFileDialog1.RestoreDirectory = true;
			this.openFileDialog1.Title = "Peer>Mark Import File";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.DefaultExt = "xml";
			this.saveFileDialog1.Filter = "Export files (*.xml)|*.xml";
			this.saveFileDialog1.Title = "Peer>Mark Export File";
			// 
			// ImportExportOptionsPanel
			// 
			this.Controls.Add(this.exportToXml);
			this.Controls.Add(this.importFromXml);
			this.Controls.Add(this.importFromEmail);
			this.Controls.Add(this.label1);
			this.Name = "ImportExportOptionsPanel";
			this.Size = new System.Drawing.Size(300, 400);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private void importFromEmail_Click(object sender, System.EventArgs e)
		{
			// FilterIndex is 1-based, so 2 preselects the *.pmark filter; the XML import button
			// sets 1 for *.xml. Both buttons share one dialog, so each must set its own index.
			openFileDialog1.FilterIndex = 2;
			// Set on every click so browsing always starts in the user's personal documents
			// folder.
			openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Cancelling the dialog ends the handler with no thread and no busy form.
			if (openFileDialog1.ShowDialog(this)==DialogResult.OK)
			{
				ImportExportWaiter waiter = new ImportExportWaiter(openFileDialog1.FileName);
				Thread doit = new Thread(new ThreadStart(waiter.Import));
				// A background thread does not keep the process alive if the application exits
				// during an import.
				doit.IsBackground = true;
				// The thread is already running when the busy form is created and handed the
				// thread.
				doit.Start();
				BusyForm busyForm = new BusyForm("Importing packages from Email.");
				// Subscribed before Monitor is called so the form's finished event is forwarded as
				// ImportFinished.
				busyForm.finished += new ButtonPushed(busyForm_finished_import);
				busyForm.Monitor(doit, 60);
			}
		}

		private void importFromXml_Click(object sender, System.EventArgs e)
		{
			Registration reg = new Registration();
			// Only an expired trial is blocked, and only for the XML buttons; email attachment
			// import has no such check.
			if (reg.Status==Registration.STATUS_TRIALEXPIRED)
			{
				MessageBox.Show(this,"The import / export functions are not available in the trial version.","Trial Version",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (openFileDialog1.ShowDialog(this)==DialogResult.OK)
			{
				ImportExportWaiter waiter = new ImportExportWaiter(openFileDialog1.FileName);
				Thread doit = new Thread(new ThreadStart(waiter.Import));
				doit.IsBackground = true;
				doit.Start();
				BusyForm busyForm = new BusyForm("Importing bookmarks from file.");
				busyForm.finished += new ButtonPushed(busyForm_finished_import);
				busyForm.Monitor(doit, 60);
			}
		}

		private void exportToXml_Click(object sender, System.EventArgs e)
		{
			Registration reg = new Registration();
			if (reg.Status==Registration.STATUS_TRIALEXPIRED)
			{
				MessageBox.Show(this,"The import / export functions are not available in the trial version.","Trial Version",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}
			saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// The waiter's Export creates the chosen file with a StreamWriter, overwriting any
			// file already at that path.
			if (saveFileDialog1.ShowDialog(this)==DialogResult.OK)
			{
				ImportExportWaiter waiter = new ImportExportWaiter(saveFileDialog1.FileName);
				Thread doit = new Thread(new ThreadStart(waiter.Export));
				doit.IsBackground = true;
				doit.Start();
				BusyForm busyForm = new BusyForm("Exporting bookmarks to file.");
				// No finished handler is attached here, so completing an export raises no event
				// from this panel.
				busyForm.Monitor(doit, 60);
			}
		}

		private void busyForm_finished_import(object sender, EventArgs args)
		{
			// Forwards the BusyForm's sender and args unchanged; ignored when nobody has
			// subscribed.
			if (ImportFinished!=null)
				ImportFinished(sender,args);
		}
	}
}
