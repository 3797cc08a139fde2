using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace CustomControls
{
	/// <summary>
	/// Options Panel for UserForm.
	/// Allows the user to import Microsoft Favorites.
	/// </summary>
	public class ImportFavoritesOptionsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised when the import button is clicked; the import itself is left to the subscriber.
		/// </summary>
		public event ButtonPushed ImportButtonPushed;

		#region Component Designer generated code
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button importButton;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Create this panel with its label and controls.
		/// </summary>
		public ImportFavoritesOptionsPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			label1.Text = "All of your web bookmarks stored in Microsoft Favorites can be quickly imported into Peer>Mark.";
			label1.Text += " The bookmarks will be merged with existing bookmarks, so this command can be repeated as often as you desire to bring in new bookmarks saved as Favorites.";
			// Folder names become tags, so imported favorites are grouped by the folder they came
			// from.
			label1.Text += "\r\nThe Peer>Mark tag will be set to the bookmark's folder name.";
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
			this.importButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Info;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 136);
			this.label1.TabIndex = 0;
			// 
			// importButton
			// 
			this.importButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.importButton.Location = new System.Drawing.Point(96, 184);
			this.importButton.Name = "importButton";
			this.importButton.Size = new System.Drawing.Size(104, 23);
			this.importButton.TabIndex = 1;
			this.importButton.Text = "Import Favorites";
			this.importButton.Click += new System.EventHandler(this.importButton_Click);
			// 
			// ImportFavoritesOptionsPanel
			// 
			this.Controls.Add(this.importButton);
			this.Controls.Add(this.label1);
			this.Name = "ImportFavoritesOptionsPanel";
			this.Size = new System.Drawing.Size(300, 400);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private void importButton_Click(object sender, System.EventArgs e)
		{
			// Raised with the button as sender.
			if (ImportButtonPushed!=null)
				ImportButtonPushed(sender,e);
		}
	}
}
