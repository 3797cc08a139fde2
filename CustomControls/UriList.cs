/*
 * Owner-drawn list whose items are either strings, drawn as separator bars, or boxed long doc ids.
 * Drawing, measuring, mouse handling and in-place editing of the doc rows go to a single IThing
 * renderer chosen by DisplayItemMode. The renderer reports edited values by row index, and the
 * list turns those into ItemChanged carrying the Doc loaded from the model's connection; it
 * forwards HyperlinkClicked as well. lastClickLocation is set on every mouse down and shared by
 * drag detection and the context menu's Edit entry. The Edit entry redraws the clicked row first
 * so the renderer holds that row's state. Model must be set before any doc is loaded or saved.
 */
namespace CustomControls
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using ThisAssembly = System.Reflection.Assembly;

	using MiveLinDomain;

	public class UriList : System.Windows.Forms.ListBox
	{
		/// <summary>
		/// These colours are shared by every UriList; InitializeComponent overwrites the three
		/// separator colours with system colours each time a list is built.
		/// </summary>
		public static Color evenBackgroundColor = Color.FromArgb(240,240,230);
		public static Color oddBackgroundColor = Color.White;
		public static Color majorDividerColor = Color.FromArgb(200,200,190);
		/// <summary>
		/// The alpha is 40 out of 255, so the highlight painted over a selected row leaves its
		/// content visible.
		/// </summary>
		public static Color highlightColor = Color.FromArgb(40,100,100,255);
		public static Color separatorColor1 = Color.FromArgb(100,100,255);
		public static Color separatorColor2 = Color.White;
		public static Color separatorTextColor = Color.White;
		public static Color descBackgroundColor = SystemColors.Info;
		public static Color noteBackgroundColor = Color.FromArgb(246,246,238);

		/// <summary>
		/// Every separator row gets this fixed height and width in OnMeasureItem.
		/// </summary>
		public static int separatorMinHeight = 16;
		public static int separatorMinWidth = 100;

		public event ItemChangedDelegate ItemChanged;
		public event HyperlinkDelegate HyperlinkClicked;

		private void thing_ValueChanged(object sender, ValueChangedEventArgs args)
		{
			// args.Index is a row index, so the item there is the doc id to load; if no Doc comes
			// back, the event is dropped.
			Doc doc = this.LoadDoc((long)Items[args.Index]);
			if (doc == null) return;
			if (this.ItemChanged != null)
			{
				this.ItemChanged(this, new DocChangedEventArgs(args.Index, doc));
			}
		}

		private void thing_HyperlinkClicked(object sender, HyperlinkArgs args)
		{
			if (this.HyperlinkClicked != null)
			{
				this.HyperlinkClicked(this, args);
			}
		}

		private MiveLinDomain.Model model;
		private Point lastClickLocation;
		/// <summary>
		/// Never null once the constructor has set DisplayItemMode, which is why OnResize, the
		/// mouse handlers and OnKeyDown call it without a check.
		/// </summary>
		private IThing thing;
		private Label tipLabel;

		private System.ComponentModel.Container components = null;
		private ContextMenu uriItemContextMenu;

		private UriListDisplayItemMode displayItemMode = UriListDisplayItemMode.PLAIN;
		private UriListDisplaySubMode displaySubMode = UriListDisplaySubMode.RATING;

		public UriList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.model = null;

			// Assigning the mode creates the first renderer and switches the list to
			// OwnerDrawVariable.
			this.DisplayItemMode = UriListDisplayItemMode.PLAIN;

			MenuItem menuEdit = new MenuItem("Edit", new EventHandler(EditItemAtClickLocation));
			uriItemContextMenu.MenuItems.Add(menuEdit);

			tipLabel = new Label();
			tipLabel.Hide();
			tipLabel.BackColor = Color.LightYellow;
			tipLabel.BorderStyle = BorderStyle.FixedSingle;
			tipLabel.AutoSize = false;
			tipLabel.Parent = this;
		}

		/// <summary>
		///   Clean up any resources being used.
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
		///   Required method for Designer support - do not modify
		///   the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.uriItemContextMenu = new ContextMenu();
			this.ContextMenu = this.uriItemContextMenu;

			this.SelectionMode = SelectionMode.MultiExtended;
			separatorColor1 = SystemColors.ActiveCaption;
			separatorColor2 = Color.White;
			separatorTextColor = SystemColors.ActiveCaptionText;
		}

		#endregion

		protected override void OnDrawItem( System.Windows.Forms.DrawItemEventArgs e)
		{
			if (e.Index >= 0 && e.Index < Items.Count)
			{
				if (Items[e.Index] is string)
				{
					Font boldFont = new Font("Arial", 10, FontStyle.Bold | FontStyle.Italic);
					// The left three quarters of a separator row, capped at 400 px, is solid and
					// the rest fades towards separatorColor2. For example, a 400 px row splits at
					// 300, and an 800 px row splits at 400 rather than 600.
					int spaceWidth = 3 * e.Bounds.Width / 4;
					if (spaceWidth > 400)
						spaceWidth = 400;
					int textLeft = e.Bounds.Left + spaceWidth;

					Rectangle baseRectangle = new Rectangle(textLeft, e.Bounds.Top, e.Bounds.Right - textLeft , e.Bounds.Height);
					// On a narrow row the rectangle can come out empty, which LinearGradientBrush
					// rejects, so the fill is skipped in that case.
					if (baseRectangle.Width > 0 && baseRectangle.Height > 0)
						using (Brush gradientBrush = new LinearGradientBrush(baseRectangle, separatorColor1, separatorColor2, LinearGradientMode.Horizontal))
							e.Graphics.FillRectangle(gradientBrush ,baseRectangle);

					baseRectangle = new Rectangle(e.Bounds.Left, e.Bounds.Top, textLeft - e.Bounds.Left + 1, e.Bounds.Height);
					if (baseRectangle.Width > 0 && baseRectangle.Height > 0)
						using (Brush solidBrush = new SolidBrush(separatorColor1))
							e.Graphics.FillRectangle(solidBrush ,baseRectangle);

					using (Brush textBrush = new SolidBrush(separatorTextColor))
						e.Graphics.DrawString((string)Items[e.Index], boldFont, textBrush, e.Bounds);
					boldFont.Dispose();
				}
				else if (Items[e.Index] is long)
				{
					thing.OnDrawItem(e);
				}

				// The selection highlight is painted after the row content, and over separator
				// rows too.
				if(this.SelectedIndices.Contains(e.Index))
				{
					using (Brush highlightBrush = new SolidBrush(highlightColor))
						e.Graphics.FillRectangle(highlightBrush ,e.Bounds);
				}
			}
			base.OnDrawItem(e);
		}

		protected override void OnMeasureItem( System.Windows.Forms.MeasureItemEventArgs e )
		{
			if (e.Index >= 0 && e.Index < Items.Count)
			{
				if (Items[e.Index] is string)
				{
					e.ItemHeight = separatorMinHeight;
					e.ItemWidth = separatorMinWidth;
				}
				else if (Items[e.Index] is long)
				{
					thing.OnMeasureItem(e);
				}
			}
			base.OnMeasureItem(e);
		}

		private void SetContextMenuEnabled(ContextMenu menu, bool enabled)
		{
			foreach(MenuItem mi in menu.MenuItems)
			{
				mi.Enabled = enabled;
			}
		}

		public MiveLinDomain.Model Model
		{
			set
			{
				this.model = value;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// Resizing moves rows under any open editor, so editors are closed and the whole list
			// is repainted.
			this.thing.HideEditors();
			this.Invalidate();

			base.OnResize (e);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			this.thing.HideEditors();
			this.Invalidate();

			base.OnSelectedIndexChanged (e);
		}

		public IList SelectedDocIds
		{
			get
			{
				// Separator strings can be selected as well, so only the boxed longs are returned.
				IList list = new ArrayList();
				foreach (object obj in this.SelectedItems)
				{
					if (obj is long)
					{
						list.Add(obj);
					}
				}
				return list;
			}
			set
			{
				// Adds to the current selection without clearing it. value must hold boxed longs,
				// since a boxed int never equals a boxed long and would match nothing.
				for (int i = 0; i < Items.Count; i++)
				{
					if (value.Contains(Items[i]))
					{
						this.SetSelected(i , true);
					}
				}
			}
		}

		/// <summary>
		/// Any move hides the tip. A left-button move more than 4 px from the last mouse down,
		/// counted as |dx| + |dy| and with doc ids selected, starts a drag; for example, 3 px right
		/// and 2 px down gives 5 and drags. The payload is "Doc.IdList=" followed by the selected
		/// ids joined with commas.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			this.tipLabel.Hide();
			// A left drag of selected bookmarks carries their ids to PackageListView.
			if (e.Button == MouseButtons.Left && Math.Abs(e.X - lastClickLocation.X) + Math.Abs(e.Y - lastClickLocation.Y) > 4 && SelectedDocIds.Count > 0)
				DoDragDrop("Doc.IdList=" + String.Join(",", new ArrayList(SelectedDocIds).ToArray()), DragDropEffects.Move);

			base.OnMouseMove (e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Stored first, because the drag test, the context menu's Edit entry and DrawItemAt
			// all use this point.
			lastClickLocation = new Point(e.X, e.Y);
			DrawItemAt(lastClickLocation);
			this.thing.OnMouseDown(e);
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.thing.OnMouseUp(e);
			base.OnMouseUp (e);
		}

		/// <summary>
		/// thing keeps the bounds and values of the row it drew last, so the row at loc is drawn
		/// again, alone, before thing is handed a click or an edit there.
		/// </summary>
		private void DrawItemAt(Point loc)
		{
			int ix = IndexFromPoint(loc);
			// Update first flushes any pending paints, so the row's own paint below is the last
			// one the renderer sees.
			Update();
			if (ix >= 0)
			{
				Invalidate(GetItemRectangle(ix));
				Update();
			}
		}

		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover (e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.thing.HideEditors();
			}
			base.OnKeyDown (e);
		}


		[Description("The style used for displaying URI items"), Category("Behavior")]
		public UriListDisplayItemMode DisplayItemMode
		{
			get { return this.displayItemMode; }
			set
			{
				if (this.thing != null)
				{
					this.thing.HideEditors();
				}
				// Variable owner-draw makes the ListBox ask OnMeasureItem for each row's height.
				this.DrawMode = DrawMode.OwnerDrawVariable;
				this.displayItemMode = value;
				switch (this.displayItemMode)
				{
					case UriListDisplayItemMode.DETAIL:
						this.thing = new BookmarkDetailThing(this);
						((BookmarkDetailThing)this.thing).DisplaySubMode = this.displaySubMode;
						break;
					case UriListDisplayItemMode.BANNER:
						this.thing = new BookmarkBannerThing(this);
						((BookmarkBannerThing)this.thing).DisplaySubMode = this.displaySubMode;
						break;
					case UriListDisplayItemMode.PLAIN:
						this.thing = new BookmarkPlainThing(this);
						((BookmarkPlainThing)this.thing).DisplaySubMode = this.displaySubMode;
						break;
				}
				// Every new renderer is subscribed here, so its changes and link clicks reach the
				// list's own events.
				this.thing.ValueChanged += new ValueChangedDelegate(thing_ValueChanged);
                this.thing.HyperlinkClicked += new HyperlinkDelegate(thing_HyperlinkClicked);
				// Mono's ListBox keeps each item's measured height until its own Refresh, so the
				// rows are measured again by the new thing.
				this.Refresh();
			}
		}

		public UriListDisplaySubMode DisplaySubMode
		{
			get { return this.displaySubMode; }
			set
			{
				if (this.thing != null)
				{
					this.thing.HideEditors();
				}
				this.displaySubMode = value;
				// The cast follows the current item mode, so thing must be the type that
				// DisplayItemMode created for that mode.
				switch (this.displayItemMode)
				{
					case UriListDisplayItemMode.DETAIL:
						((BookmarkDetailThing)this.thing).DisplaySubMode = this.displaySubMode;
						break;
					case UriListDisplayItemMode.BANNER:
						((BookmarkBannerThing)this.thing).DisplaySubMode = this.displaySubMode;
						break;
					case UriListDisplayItemMode.PLAIN:
						((BookmarkPlainThing)this.thing).DisplaySubMode = this.displaySubMode;
						break;
				}
			}
		}

		public void SetTipText(string text)
		{
			SizeF size;
			using (Graphics g = Graphics.FromHwnd(Handle))
				size = g.MeasureString(text, tipLabel.Font);

			tipLabel.Text = text;
			// The label is placed at the mouse pointer and sized to the measured text plus 5 px in
			// each direction.
			tipLabel.Location = base.PointToClient(MousePosition);
			tipLabel.Height = (int)(size.Height + 5);
			tipLabel.Width = (int)(size.Width + 5);
			tipLabel.Show();
		}

		internal MiveLinDomain.Doc LoadDoc(long id)
		{
			// Requires Model to have been set; the field is null from the constructor until then.
			return MiveLinDomain.DocPeerBase.Load(this.model.Connection, id);
		}

		internal System.Drawing.Image LoadImage(long id)
		{
			return MiveLinDomain.DocPeerBase.LoadImage(this.model.Connection, id);
		}

		internal void SaveDoc(MiveLinDomain.Doc doc)
		{
			// The update runs between beginTransaction and commit on the model's connection.
			this.model.Connection.beginTransaction();
			MiveLinDomain.DocPeerBase.Update(this.model.Connection, doc);
			this.model.Connection.commit();
		}

		public void AddDoc(MiveLinDomain.Doc doc)
		{
			// Only the Id is stored as the item; drawing and editing later load the Doc by that
			// id.
			Items.Add(doc.Id);
		}

		public void AddDocId(long id)
		{
			Items.Add(id);
		}

		public void AddContextMenuItem(int index, MenuItem menuItem)
		{
			uriItemContextMenu.MenuItems.Add(index, menuItem);
		}

		/// <summary>
		/// Handler for the context menu's Edit entry. The right-click that opened the menu went
		/// through OnMouseDown, so lastClickLocation is that click. The row there is redrawn so
		/// thing holds its bounds and values before the edit opens.
		/// </summary>
		private void EditItemAtClickLocation(object sender, EventArgs e)
		{
			DrawItemAt(lastClickLocation);
			thing.EditItemAtClickLocation(lastClickLocation);
		}
	}
}
