/*
 * Edits the name and notes of a selection of packages at once. Setting Packages fills both fields
 * with the common value or a placeholder. Leaving a field writes its text to every package whose
 * value differs, then raises one change event listing just those packages. Enter in the name field
 * moves focus to notes instead of being typed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using MiveLinDomain;

namespace CustomControls
{
	/// <summary>
	/// Shows the shared name and notes of the packages in Packages and writes edits back to each
	/// Package. Each edit raises its change event once, listing only the packages whose value
	/// differed.
	/// </summary>
	public class PackagePanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Text equal to this is treated as untouched by both Validated handlers.
		/// </summary>
		private const string MULTIPLE_VALUES="Various values";
		private const string NO_SELECTION="No packages are selected";

		public event PackagesDetailChangedDelegate PackageNameChanged;
		public event PackagesDetailChangedDelegate PackageMessageChanged;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.TextBox notesText;

		IList packages=new ArrayList();

		public PackagePanel()
		{
			InitializeComponent();
			// Runs the setter on the empty list, so both fields start disabled with the
			// no-selection text.
			Packages=packages;
		}

		/// <summary>
		/// One distinct value is shown as is, several show MULTIPLE_VALUES; an empty list clears
		/// and disables both fields.
		/// </summary>
		public IList Packages
		{
			get { return packages; }
			set
			{
				packages=value;
				nameText.Enabled=notesText.Enabled=packages.Count > 0;
				// SortedList keys act as a set of distinct values; names and notes must not be
				// null, as SortedList rejects null keys.
				SortedList names=new SortedList();
				SortedList notes=new SortedList();
				foreach(Package package in packages)
				{
					names[package.Name]=1;
					notes[package.Notes]=1;
				}
				// Example: names "A" and "B" give two keys and show MULTIPLE_VALUES; notes that
				// are all "x" give one key and show "x".
				nameText.Text=packages.Count == 0 ? NO_SELECTION : names.Count == 1 ? (string)names.GetKeyList()[0] : MULTIPLE_VALUES;
				notesText.Text=notes.Count == 1 ? (string)notes.GetKeyList()[0] : packages.Count == 0 ? "" : MULTIPLE_VALUES;
			}
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.nameText = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.notesText = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.Text = "Name:";
			this.nameText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.nameText.Location = new System.Drawing.Point(8, 24);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(216, 20);
			this.nameText.TabIndex = 0;
			this.nameText.Validated += new System.EventHandler(this.nameText_Validated);
			this.nameText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nameText_KeyPress);
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.Text = "Notes:";
			this.notesText.AcceptsReturn = true;
			this.notesText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.notesText.Location = new System.Drawing.Point(8, 72);
			this.notesText.Name = "notesText";
			this.notesText.Multiline = true;
			this.notesText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.notesText.Size = new System.Drawing.Size(216, 96);
			this.notesText.TabIndex = 1;
			this.notesText.Validated += new System.EventHandler(this.notesText_Validated);
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.Controls.Add(this.notesText);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.nameText);
			this.Controls.Add(this.label1);
			this.Name = "PackagePanel";
			this.Size = new System.Drawing.Size(240, 184);
			this.ResumeLayout(false);
		}
		#endregion

		private void nameText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// move focus to next control on enter
			if(e.KeyChar == '\r')
			{
				notesText.Focus();
				// Handled stops further processing of the Enter key after focus has moved.
				e.Handled=true;
			}
		}

		private void nameText_Validated(object sender, System.EventArgs e)
		{
			// MULTIPLE_VALUES and empty text leave the names as they are.
			if(nameText.Text.Equals(MULTIPLE_VALUES) || nameText.Text.Equals(""))
			{ return; }
			IList changed=new ArrayList();
			foreach(Package package in packages)
			{
				// Packages already holding the text are neither set nor listed, so re-confirming a
				// shared name raises no event.
				if(!nameText.Text.Equals(package.Name))
				{
					package.Name=nameText.Text;
					changed.Add(package);
				}
			}
			if(PackageNameChanged != null && changed.Count > 0)
			{ PackageNameChanged(this, new PackagesChangedEventArgs(changed)); }
		}

		private void notesText_Validated(object sender, System.EventArgs e)
		{
			// Empty notes are written, so notes can be cleared.
			if(notesText.Text.Equals(MULTIPLE_VALUES))
			{ return; }
			IList changed=new ArrayList();
			foreach(Package package in packages)
			{
				if(!notesText.Text.Equals(package.Notes))
				{
					package.Notes=notesText.Text;
					changed.Add(package);
				}
			}
			if(PackageMessageChanged != null && changed.Count > 0)
			{ PackageMessageChanged(this, new PackagesChangedEventArgs(changed)); }
		}
	}
}
