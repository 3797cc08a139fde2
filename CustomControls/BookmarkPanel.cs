/*
 * Shows the shared details of a selected set of bookmark Doc objects and writes the user's edits
 * back onto them. Setting Bookmarks fills every field in turn. An empty selection clears and
 * disables the field, one distinct value across the docs is shown as is, and several distinct
 * values show a placeholder. The edit handlers ignore that placeholder, assign the new value to
 * each doc that differs, and raise the matching event carrying only those docs. The panel starts
 * disabled and is enabled by the first Bookmarks assignment, so the editing controls are off until
 * docs holds a list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using MiveLinDomain;
using Util;

namespace CustomControls
{
	/// <summary>
	/// Owns the banner images it creates, and the Model passed to the constructor supplies the
	/// connection used to load them.
	/// </summary>
	public class BookmarkPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;
		/// <summary>
		/// Drawn into the banner image when a single bookmark has no stored banner.
		/// </summary>
		private const string BANNER_NOT_SET="Click to update the banner.";
		private const string MULTIPLE_BANNERS="Various banners\r\nClick to update.";

		/// <summary>
		/// Placeholder for fields whose values differ across the selection; the edit handlers
		/// compare against it so it is never written back into a doc.
		/// </summary>
		private const string MULTIPLE_VALUES="Various values";
		private const string NO_SELECTION="No bookmarks are selected";

		/// <summary>
		/// Raised by both the banner click and the check-links link, each time with the whole
		/// current selection.
		/// </summary>
		public event BookmarksClickedDelegate BookmarkBannerClicked;
		/// <summary>
		/// Each of these events carries only the docs whose value actually changed, and is not
		/// raised when none did.
		/// </summary>
		public event BookmarkDetailChangedDelegate BookmarkNameChanged;
		public event BookmarkDetailChangedDelegate BookmarkUriChanged;
		public event BookmarkDetailChangedDelegate BookmarkRankChanged;
		public event BookmarkDetailChangedDelegate BookmarkTagChanged;
		public event BookmarkDetailChangedDelegate BookmarkNoteChanged;

		/// <summary>
		/// Called each time the tag drop-down opens; while it is null the existing items stay.
		/// </summary>
		public GetDistinctTags TagListProvider
		{
			set { tagListProvider=value; }
		}

		GetDistinctTags tagListProvider;
		MiveLinDomain.Model model;
		IList docs;
		/// <summary>
		/// Every field uses the same pattern: a SortedList keyed by the value acts as a set of
		/// distinct values, so the key count decides between showing the value and showing the
		/// placeholder.
		/// </summary>
		public IList Bookmarks
		{
			get { return docs; }
			set
			{
				this.Enabled=true;
				docs=value;
				nameText.Enabled=true;
				if(docs.Count == 0)
				{
					nameText.Text=NO_SELECTION;
					nameText.Enabled=false;
				}
				else
				{
					// Names "A", "A", "B" leave two keys, so the placeholder is shown; "A", "A"
					// leave one key and the box shows "A".
					SortedList names=new SortedList();
					foreach(Doc doc in docs)
					{ names[doc.Name]=1; }
					if(names.Count == 1)
					{
						nameText.Text=(string)names.GetKeyList()[0];
						nameText.Enabled=true;
					}
					else
					{
						nameText.Text=MULTIPLE_VALUES;
						nameText.Enabled=true;
					}
				}
				// Kept so it can be disposed after the new image is assigned, rather than while
				// the picture box still shows it.
				Image oldBanner=banner.Image;
				banner.Enabled=true;
				if(docs.Count == 0)
				{
					banner.Image=null;
					banner.Enabled=false;
				}
				else if(docs.Count == 1)
				{
					// A load failure is treated like a missing banner and falls through to the
					// yellow message icon below.
					try
					{ banner.Image=DocPeerBase.LoadImage(model.Connection, ((Doc)docs[0]).Id); }
					catch(Exception)
					{ banner.Image=null; }
					if(banner.Image==null)
					{
						banner.Image=GraphicsUtil.createMessageIcon(Color.LightYellow, BANNER_NOT_SET, banner.Width, banner.Height);
						banner.Enabled=true;
					}
				}
				else
				{
					banner.Image=GraphicsUtil.createMessageIcon(Color.LightGray, MULTIPLE_BANNERS, banner.Width, banner.Height);
					banner.Enabled=true;
				}
				// The replaced banner belongs to this panel alone.
				if(oldBanner != null)
				{ oldBanner.Dispose(); }
				checkLinksLinkLabel.Enabled=true;
				if(docs.Count == 0)
				{ checkLinksLinkLabel.Enabled=false; }
				else
				{ checkLinksLinkLabel.Enabled=true; }
				descriptionText.Enabled=true;
				if(docs.Count == 0)
				{
					descriptionText.Text="";
					descriptionText.BackColor=Color.Empty;
					descriptionText.Enabled=false;
				}
				else
				{
					// The read-only boxes get the Info background when filled and Color.Empty when
					// the selection is empty.
					SortedList dStrings=new SortedList();
					foreach(Doc doc in docs)
					{ dStrings[doc.Description]=1; }
					if(dStrings.Count == 1)
					{
						descriptionText.Text=(string)dStrings.GetKeyList()[0];
						descriptionText.BackColor=System.Drawing.SystemColors.Info;
						descriptionText.Enabled=true;
					}
					else
					{
						descriptionText.Text=MULTIPLE_VALUES;
						descriptionText.BackColor=System.Drawing.SystemColors.Info;
						descriptionText.Enabled=true;
					}
				}
				notesText.Enabled=true;
				if(docs.Count == 0)
				{
					notesText.Text="";
					notesText.Enabled=false;
				}
				else
				{
					SortedList nStrings=new SortedList();
					foreach(Doc doc in docs)
					{ nStrings[doc.Note]=1; }
					if(nStrings.Count == 1)
					{
						notesText.Text=(string)nStrings.GetKeyList()[0];
						notesText.Enabled=true;
					}
					else
					{
						notesText.Text=MULTIPLE_VALUES;
						notesText.Enabled=true;
					}
				}
				urlText.Enabled=true;
				if(docs.Count == 0)
				{
					urlText.Text="";
					urlText.Enabled=false;
				}
				else
				{
					SortedList uStrings=new SortedList();
					foreach(Doc doc in docs)
					{ uStrings[doc.Uri]=1; }
					if(uStrings.Count == 1)
					{
						urlText.Text=(string)uStrings.GetKeyList()[0];
						urlText.Enabled=true;
					}
					else
					{
						urlText.Text=MULTIPLE_VALUES;
						urlText.Enabled=true;
					}
				}
				lastUsedText.Enabled=true;
				if(docs.Count == 0)
				{
					lastUsedText.Text="";
					lastUsedText.BackColor=Color.Empty;
					lastUsedText.Enabled=false;
				}
				else
				{
					SortedList lStrings=new SortedList();
					foreach(Doc doc in docs)
					{
						// A LastUsed not after the cutoff counts as never used and maps to an
						// empty key, so a mix of used and never-used docs shows the placeholder.
						if(doc.LastUsed > new DateTime(1970,1,2))
						{ lStrings[Convert.ToString(doc.LastUsed)]=1; }
						else
						{ lStrings[""]=1; }
					}
					if(lStrings.Count == 1)
					{
						lastUsedText.Text=(string)lStrings.GetKeyList()[0];
						lastUsedText.BackColor=System.Drawing.SystemColors.Info;
						lastUsedText.Enabled=true;
					}
					else
					{
						lastUsedText.Text=MULTIPLE_VALUES;
						lastUsedText.BackColor=System.Drawing.SystemColors.Info;
						lastUsedText.Enabled=true;
					}
				}
				timesUsedText.Enabled=true;
				if(docs.Count == 0)
				{
					timesUsedText.Text="";
					timesUsedText.BackColor=Color.Empty;
					timesUsedText.Enabled=false;
				}
				else
				{
					SortedList tStrings=new SortedList();
					foreach(Doc doc in docs)
					{
						// The count is shown plus one: TimesUsed 4 shows "5", and any result of 0
						// or less maps to an empty key.
						int val=(int)(doc.TimesUsed+1);
						if(val > 0)
						{ tStrings[Convert.ToString(val)]=1; }
						else
						{ tStrings[""]=1; }
					}
					if(tStrings.Count == 1)
					{
						timesUsedText.Text=(string)tStrings.GetKeyList()[0];
						timesUsedText.BackColor=System.Drawing.SystemColors.Info;
						timesUsedText.Enabled=true;
					}
					else
					{
						timesUsedText.Text=MULTIPLE_VALUES;
						timesUsedText.BackColor=System.Drawing.SystemColors.Info;
						timesUsedText.Enabled=true;
					}
				}
				tagComboBox.Enabled=true;
				if(docs.Count == 0)
				{
					tagComboBox.Text="";
					tagComboBox.Enabled=false;
				}
				else
				{
					SortedList tStrings=new SortedList();
					foreach(Doc doc in docs)
					{ tStrings[doc.Tag]=1; }
					if(tStrings.Count == 1)
					{
						tagComboBox.Text=(string)tStrings.GetKeyList()[0];
						tagComboBox.Enabled=true;
					}
					else
					{
						tagComboBox.Text=MULTIPLE_VALUES;
						tagComboBox.Enabled=true;
					}
				}
				rating.Enabled=true;
				if(docs.Count == 0)
				{
					rating.Text="";
					rating.BackgroundColor=Color.Empty;
					rating.Enabled=false;
				}
				else
				{
					// With mixed ranks Points becomes 0, which rating_PointsChanged ignores, so
					// showing the mix does not overwrite any rank.
					SortedList rStrings=new SortedList();
					foreach(Doc doc in docs)
					{ rStrings[doc.Rank]=1; }
					if(rStrings.Count == 1)
					{
						rating.Points=(int)rStrings.GetKeyList()[0];
						rating.BackgroundColor=System.Drawing.Color.White;
						rating.Enabled=true;
					}
					else
					{
						rating.Points=0;
						rating.BackgroundColor=System.Drawing.Color.White;
						rating.Enabled=true;
					}
				}
			}
		}

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox banner;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox descriptionText;
		private System.Windows.Forms.TextBox notesText;
		private System.Windows.Forms.TextBox urlText;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox lastUsedText;
		private System.Windows.Forms.TextBox timesUsedText;
		private System.Windows.Forms.ComboBox tagComboBox;
		private Rating rating;
		private System.Windows.Forms.LinkLabel checkLinksLinkLabel;
		private System.Windows.Forms.HelpProvider helpProvider1;

		/// <summary>
		/// The designer sets a bare help file name, and the constructor then replaces it with a
		/// path resolved through PathTool.
		/// </summary>
		public BookmarkPanel(MiveLinDomain.Model model)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			helpProvider1.HelpNamespace=PathTool.GetPath("helpfile", "help_mark.chm");
			this.model=model;
			tagListProvider=null;
			this.Enabled=false;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.descriptionText = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.nameText = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.banner = new System.Windows.Forms.PictureBox();
			this.notesText = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.urlText = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.lastUsedText = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.timesUsedText = new System.Windows.Forms.TextBox();
			this.tagComboBox = new System.Windows.Forms.ComboBox();
			this.rating = new CustomControls.Rating();
			this.checkLinksLinkLabel = new System.Windows.Forms.LinkLabel();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// descriptionText
			// 
			this.descriptionText.AcceptsReturn = true;
			this.descriptionText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionText.BackColor = System.Drawing.SystemColors.ControlLight;
			this.descriptionText.ForeColor = System.Drawing.SystemColors.WindowText;
			this.descriptionText.Location = new System.Drawing.Point(8, 312);
			this.descriptionText.Multiline = true;
			this.descriptionText.Name = "descriptionText";
			this.descriptionText.ReadOnly = true;
			this.descriptionText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.descriptionText.Size = new System.Drawing.Size(216, 80);
			this.descriptionText.TabIndex = 8;
			this.descriptionText.TabStop = false;
			this.descriptionText.Text = "";
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(8, 296);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 24);
			this.label2.TabIndex = 7;
			this.label2.Text = "Site description:";
			// 
			// nameText
			// 
			this.nameText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.nameText.BackColor = System.Drawing.SystemColors.Window;
			this.nameText.Location = new System.Drawing.Point(8, 80);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(216, 20);
			this.nameText.TabIndex = 0;
			this.nameText.Text = "";
			this.nameText.Validated += new System.EventHandler(this.nameText_Validated);
			this.nameText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nameText_KeyPress);
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(8, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 23);
			this.label1.TabIndex = 5;
			this.label1.Text = "Name:";
			// 
			// banner
			// 
			this.banner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.banner.BackColor = System.Drawing.SystemColors.ControlLight;
			this.banner.Cursor = System.Windows.Forms.Cursors.Hand;
			this.banner.Location = new System.Drawing.Point(16, 8);
			this.banner.Name = "banner";
			this.banner.Size = new System.Drawing.Size(200, 40);
			this.banner.TabIndex = 9;
			this.banner.TabStop = false;
			this.banner.Click += new System.EventHandler(this.banner_Click);
			// 
			// notesText
			// 
			this.notesText.AcceptsReturn = true;
			this.notesText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.notesText.BackColor = System.Drawing.SystemColors.Window;
			this.notesText.Location = new System.Drawing.Point(8, 120);
			this.notesText.Multiline = true;
			this.notesText.Name = "notesText";
			this.notesText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.notesText.Size = new System.Drawing.Size(216, 64);
			this.notesText.TabIndex = 1;
			this.notesText.Text = "";
			this.notesText.Validated += new System.EventHandler(this.notesText_Validated);
			this.notesText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.notesText_KeyPress);
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(8, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 23);
			this.label3.TabIndex = 10;
			this.label3.Text = "Notes:";
			// 
			// urlText
			// 
			this.urlText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.urlText.BackColor = System.Drawing.SystemColors.Window;
			this.urlText.Location = new System.Drawing.Point(8, 208);
			this.urlText.Name = "urlText";
			this.urlText.Size = new System.Drawing.Size(216, 20);
			this.urlText.TabIndex = 2;
			this.urlText.Text = "";
			this.urlText.Validating += new System.ComponentModel.CancelEventHandler(this.urlText_Validating);
			this.urlText.Validated += new System.EventHandler(this.urlText_Validated);
			this.urlText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.urlText_KeyPress);
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Location = new System.Drawing.Point(8, 192);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 12;
			this.label4.Text = "URL:";
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(8, 400);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 24);
			this.label5.TabIndex = 14;
			this.label5.Text = "Last used:";
			// 
			// label6
			// 
			this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label6.Location = new System.Drawing.Point(8, 424);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(80, 24);
			this.label6.TabIndex = 15;
			this.label6.Text = "Times used:";
			// 
			// label7
			// 
			this.label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label7.Location = new System.Drawing.Point(8, 240);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 16);
			this.label7.TabIndex = 16;
			this.label7.Text = "Tag:";
			// 
			// lastUsedText
			// 
			this.lastUsedText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lastUsedText.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lastUsedText.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lastUsedText.Location = new System.Drawing.Point(88, 400);
			this.lastUsedText.Name = "lastUsedText";
			this.lastUsedText.ReadOnly = true;
			this.lastUsedText.Size = new System.Drawing.Size(136, 20);
			this.lastUsedText.TabIndex = 17;
			this.lastUsedText.TabStop = false;
			this.lastUsedText.Text = "";
			// 
			// label8
			// 
			this.label8.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label8.Location = new System.Drawing.Point(8, 264);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(72, 16);
			this.label8.TabIndex = 18;
			this.label8.Text = "Ranking:";
			// 
			// timesUsedText
			// 
			this.timesUsedText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.timesUsedText.BackColor = System.Drawing.SystemColors.ControlLight;
			this.timesUsedText.ForeColor = System.Drawing.SystemColors.WindowText;
			this.timesUsedText.Location = new System.Drawing.Point(88, 424);
			this.timesUsedText.Name = "timesUsedText";
			this.timesUsedText.ReadOnly = true;
			this.timesUsedText.Size = new System.Drawing.Size(136, 20);
			this.timesUsedText.TabIndex = 19;
			this.timesUsedText.TabStop = false;
			this.timesUsedText.Text = "";
			// 
			// tagComboBox
			// 
			this.tagComboBox.BackColor = System.Drawing.SystemColors.Window;
			this.tagComboBox.Location = new System.Drawing.Point(88, 240);
			this.tagComboBox.Name = "tagComboBox";
			this.tagComboBox.Size = new System.Drawing.Size(136, 21);
			this.tagComboBox.TabIndex = 3;
			this.tagComboBox.Text = "comboBox1";
			this.tagComboBox.DropDown += new System.EventHandler(this.tagComboBox_DropDown);
			this.tagComboBox.Validated += new System.EventHandler(this.tagComboBox_Validated);
			this.tagComboBox.SelectionChangeCommitted += new System.EventHandler(this.tagComboBox_SelectionChangeCommitted);
			// 
			// rating
			// 
			this.rating.BackColor = System.Drawing.SystemColors.ControlLight;
			this.rating.BackgroundColor = System.Drawing.Color.White;
			this.rating.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rating.Dimension = 16;
			this.rating.FrameColor = System.Drawing.Color.Black;
			this.rating.FrameWidth = 1;
			this.rating.Location = new System.Drawing.Point(88, 264);
			this.rating.Margin = 2;
			this.rating.MaxPoints = 5;
			this.rating.Name = "rating";
			this.rating.Points = 0;
			this.rating.Selected = 0;
			this.rating.ShapeOffEdgeColor = System.Drawing.Color.Silver;
			this.rating.ShapeOffEdgeWidth = 1;
			this.rating.ShapeOffFillColor = System.Drawing.Color.Silver;
			this.rating.ShapeOnEdgeColor = System.Drawing.Color.Gold;
			this.rating.ShapeOnEdgeWidth = 1;
			this.rating.ShapeOnFillColor = System.Drawing.Color.Gold;
			this.rating.ShapeSelEdgeColor = System.Drawing.Color.Gold;
			this.rating.ShapeSelEdgeWidth = 2;
			this.rating.Size = new System.Drawing.Size(136, 24);
			this.rating.Spacing = 2;
			this.rating.TabIndex = 21;
			this.rating.TabStop = false;
			this.rating.PointsChanged += new CustomControls.Rating.PointsChangedDelegate(this.rating_PointsChanged);
			// 
			// checkLinksLinkLabel
			// 
			this.checkLinksLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkLinksLinkLabel.LinkColor = System.Drawing.Color.Blue;
			this.checkLinksLinkLabel.Location = new System.Drawing.Point(88, 56);
			this.checkLinksLinkLabel.Name = "checkLinksLinkLabel";
			this.checkLinksLinkLabel.Size = new System.Drawing.Size(128, 16);
			this.checkLinksLinkLabel.TabIndex = 22;
			this.checkLinksLinkLabel.TabStop = true;
			this.checkLinksLinkLabel.Text = "Check bookmark links";
			this.checkLinksLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkLinksLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.checkLinksLinkLabel_LinkClicked);
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "help_mark.chm";
			// 
			// BookmarkPanel
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.Controls.Add(this.checkLinksLinkLabel);
			this.Controls.Add(this.rating);
			this.Controls.Add(this.tagComboBox);
			this.Controls.Add(this.timesUsedText);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.lastUsedText);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.urlText);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.notesText);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.banner);
			this.Controls.Add(this.descriptionText);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.nameText);
			this.Controls.Add(this.label1);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.helpProvider1.SetHelpKeyword(this, "EditingBookmarks.html");
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
			this.Name = "BookmarkPanel";
			this.helpProvider1.SetShowHelp(this, true);
			this.Size = new System.Drawing.Size(240, 456);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Enter moves focus to the notes box, which validates the name; Handled stops the key from
		/// reaching the single-line box.
		/// </summary>
		private void nameText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// move focus to next control on enter
			if(e.KeyChar == '\r')
			{
				notesText.Focus();
				e.Handled=true;
			}
		}

		/// <summary>
		/// Empty text is skipped as well as the placeholder, so a bookmark name is never cleared
		/// from here.
		/// </summary>
		private void nameText_Validated(object sender, System.EventArgs e)
		{
			if(nameText.Text.Equals(MULTIPLE_VALUES) ||
			   nameText.Text.Equals(""))
			{ return; }
			IList changed=new ArrayList();
			foreach(Doc doc in docs)
			{
				if(!nameText.Text.Equals(doc.Name))
				{
					doc.Name=nameText.Text;
					changed.Add(doc);
				}
			}
			if(BookmarkNameChanged != null && changed.Count > 0)
			{ BookmarkNameChanged(this, new BookmarkDetailChangedEventArgs(changed)); }
		}

		private void urlText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// move focus to next control on enter
			if(e.KeyChar == '\r')
			{
				tagComboBox.Focus();
				e.Handled=true;
			}
		}

		/// <summary>
		/// A URI refused by DocPeer.ValidateUri shows the message and cancels validation, which
		/// keeps focus in the box and stops urlText_Validated from running; with one bookmark
		/// selected, the box first reverts to its stored URI.
		/// </summary>
		private void urlText_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(urlText.Text.Equals(MULTIPLE_VALUES) ||
			   urlText.Text.Equals(""))
			{ return; }
			string msg;
			if(!DocPeer.ValidateUri(urlText.Text, out msg))
			{
				MessageBox.Show(msg, "Invalid Input", MessageBoxButtons.OK,
				   MessageBoxIcon.Warning);
				if(docs.Count == 1)
				{ urlText.Text=((Doc)docs[0]).Uri; }
				e.Cancel=true;
			}
		}

		/// <summary>
		/// Runs only after validation passed, and skips the placeholder and empty text the same way
		/// as the name box.
		/// </summary>
		private void urlText_Validated(object sender, System.EventArgs e)
		{
			if(urlText.Text.Equals(MULTIPLE_VALUES) ||
			   urlText.Text.Equals(""))
			{ return; }
			IList changed=new ArrayList();
			foreach(Doc doc in docs)
			{
				if(!urlText.Text.Equals(doc.Uri))
				{
					doc.Uri=urlText.Text;
					changed.Add(doc);
				}
			}
			if(BookmarkUriChanged != null && changed.Count > 0)
			{ BookmarkUriChanged(this, new BookmarkDetailChangedEventArgs(changed)); }
		}

		/// <summary>
		/// Enter commits the notes at once, while Handled stays false so the multiline box still
		/// inserts the newline. The later Validated pass finds no docs differing and raises
		/// nothing.
		/// </summary>
		private void notesText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				notesText_Validated(sender, new EventArgs());
				e.Handled=false;
			}
		}

		/// <summary>
		/// Unlike name and URL, empty text is accepted here, so clearing the box clears the note on
		/// every selected doc.
		/// </summary>
		private void notesText_Validated(object sender, System.EventArgs e)
		{
			if(notesText.Text.Equals(MULTIPLE_VALUES))
			{ return; }
			IList changed=new ArrayList();
			foreach(Doc doc in docs)
			{
				if(!notesText.Text.Equals(doc.Note))
				{
					doc.Note=notesText.Text;
					changed.Add(doc);
				}
			}
			if(BookmarkNoteChanged != null && changed.Count > 0)
			{ BookmarkNoteChanged(this, new BookmarkDetailChangedEventArgs(changed)); }
		}

		/// <summary>
		/// Typed text is committed when focus leaves the combo box; a picked item is committed
		/// through SelectionChangeCommitted below.
		/// </summary>
		private void tagComboBox_Validated(object sender, System.EventArgs e)
		{
			updateTags(tagComboBox.Text);
		}

		private void tagComboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			updateTags((string)tagComboBox.SelectedItem);
		}

		/// <summary>
		/// Points 0 is what the setter shows for mixed ranks, so it is treated as no choice rather
		/// than written to every doc.
		/// </summary>
		private void rating_PointsChanged(object sender, CustomControls.Rating.PointsChangedEventArgs args)
		{
			if(rating.Points == 0)
			{ return; }
			IList changed=new ArrayList();
			foreach(Doc doc in docs)
			{
				if(!rating.Points.Equals(doc.Rank))
				{
					doc.Rank=rating.Points;
					changed.Add(doc);
				}
			}
			if(BookmarkRankChanged != null && changed.Count > 0)
			{ BookmarkRankChanged(this, new BookmarkDetailChangedEventArgs(changed)); }
		}

		private void tagComboBox_DropDown(object sender, System.EventArgs e)
		{
			if(tagListProvider != null)
			{
				// The list is rebuilt from the provider on every open, so tags added since the
				// last open appear.
				tagComboBox.Items.Clear();
				tagComboBox.Items.AddRange(tagListProvider());
			}
		}

		private void banner_Click(object sender, System.EventArgs e)
		{
			if(BookmarkBannerClicked != null)
			{ BookmarkBannerClicked(this, new BookmarksClickedEventArgs(docs)); }
		}

		/// <summary>
		/// Raises the same event as a banner click, with the whole selection.
		/// </summary>
		private void checkLinksLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(BookmarkBannerClicked != null)
			{ BookmarkBannerClicked(this, new BookmarksClickedEventArgs(docs)); }
		}

		/// <summary>
		/// The shared write path for both tag handlers; an empty tag is not skipped, so clearing
		/// the text clears the tag on all selected docs.
		/// </summary>
		private void updateTags(string selectedTag)
		{
			if(selectedTag.Equals(MULTIPLE_VALUES))
			{ return; }

			IList changed=new ArrayList();
			foreach(Doc doc in docs)
			{
				if(!selectedTag.Equals(doc.Tag))
				{
					doc.Tag=selectedTag;
					changed.Add(doc);
				}
			}
			if(BookmarkTagChanged != null && changed.Count > 0)
			{ BookmarkTagChanged(this, new BookmarkDetailChangedEventArgs(changed)); }
		}
	}
}
