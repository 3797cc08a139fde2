/*
 * Defines the event arguments and the cell renderers that UriList hands its rows to. RatingThing,
 * FrequencyThing, ImageThing and TextThing each keep the bounds and row index of the cell they
 * work on and paint it through GraphicsUtil. RatingThing and TextThing also own a hidden editor
 * control parented to the list. That control is shown over the cell on an edit request and hidden
 * again once its value is committed, when ValueChanged carries the row index back to the list.
 * SubThing holds one rating and one frequency renderer and forwards to whichever its SubMode
 * picks, and NoteThing reuses TextThing's editor as a multiline box.
 */
namespace CustomControls
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using ThisAssembly = System.Reflection.Assembly;

	using MiveLinDomain;

	/// <summary>
	/// Carries the row index and the Doc loaded for it; UriList raises ItemChanged with it after a
	/// renderer reports a changed value.
	/// </summary>
	public class DocChangedEventArgs : System.EventArgs
	{
		private int index;
		private MiveLinDomain.Doc doc;

		public DocChangedEventArgs(int index, MiveLinDomain.Doc doc)
		{
			this.index = index;
			this.doc = doc;
		}

		public int Index
		{
			get { return index; }
		}

		public MiveLinDomain.Doc Doc
		{
			get	{ return doc; }
		}
	}

	/// <summary>
	/// Carries only the index of the row whose value an editor changed; the receiver looks up the
	/// item at that row itself.
	/// </summary>
	public class ValueChangedEventArgs : System.EventArgs
	{
		private int index;

		public ValueChangedEventArgs(int index)
		{
			this.index = index;
		}

		public int Index
		{
			get { return index; }
		}
	}

	/// <summary>
	/// Url may be null: ImageThing and TextThing both raise HyperlinkClicked with a null Url, so
	/// handlers must work out the target some other way.
	/// </summary>
	public class HyperlinkArgs : System.EventArgs
	{
		private string url;

		public HyperlinkArgs(string url)
		{
			this.url = url;
		}

		public string Url
		{
			set { this.url = value; }
			get	{ return this.url; }
		}
	}

	public partial class RatingThing : IThing
	{
		private UriList parent;
		private int index;
		private System.Drawing.Rectangle bounds;
		private int rating;
		/// <summary>
		/// Star control laid over the cell only while editing; between edits the cell is painted,
		/// not shown as a control.
		/// </summary>
		private Rating ratingEditor;

		public RatingThing(UriList parent, int rating)
		{
			this.parent = parent;
			this.rating = rating;

			ratingEditor = new Rating();
			ratingEditor.Dimension = 17;
			ratingEditor.MaxPoints = 5;
			ratingEditor.Margin = 1;
			ratingEditor.Spacing = -2;
			ratingEditor.FrameWidth = 0;
			ratingEditor.Hide();
			ratingEditor.PointsClicked += new CustomControls.Rating.PointsClickedDelegate(ratingEditor_PointsClicked);
			// As a child of the list its Bounds are in list coordinates, so
			// EditItemAtClickLocation can copy the cell's bounds straight onto it.
			ratingEditor.Parent = parent;
			ratingEditor.FrameWidth = 0;

			ratingEditor.BackgroundColor = Color.Transparent;
			ratingEditor.ShapeOffEdgeWidth = 0;
			ratingEditor.ShapeOffFillColor = Color.DarkGray;
			ratingEditor.ShapeOnEdgeWidth = 0;
			ratingEditor.ShapeOnFillColor = Color.Orange;
			ratingEditor.ShapeSelEdgeWidth = 1;
			ratingEditor.ShapeSelEdgeColor = Color.Yellow;


		}

		/// <summary>
		/// The editor closes at once on a click, and ValueChanged goes out only if the clicked
		/// points differ from the stored rating; for example, clicking the third star on a row
		/// already rated 3 just closes it. The cell is invalidated either way so the painted stars
		/// take the control's place.
		/// </summary>
		private void ratingEditor_PointsClicked(object sender, CustomControls.Rating.PointsChangedEventArgs args)
		{
			ratingEditor.Hide();
			if (this.rating != ratingEditor.Points)
			{
				this.rating = ratingEditor.Points;
				if (this.ValueChanged != null)
				{
					this.ValueChanged(this, new ValueChangedEventArgs(index));
				}
			}
			parent.Invalidate(bounds);
		}

		public int Rating
		{
			set { this.rating = value; }
			get { return this.rating; }
		}

		public event ValueChangedDelegate ValueChanged;
		public event HyperlinkDelegate HyperlinkClicked;


		public void SetIndex(int index)
		{
			this.index = index;
		}

		public void HideEditors()
		{
			if (this.ratingEditor.Visible)
			{
				this.ratingEditor.Visible = false;
				this.parent.Invalidate(this.bounds);
			}
		}

		public void OnDrawItem(DrawItemEventArgs e)
		{
			// The literals 17, 1, -2 and 5 are the same values the constructor gives the editor's
			// Dimension, Margin, Spacing and MaxPoints.
			GraphicsUtil.DisplayRatingCell(e.Graphics, bounds.X, bounds.Y, 17, 1, -2, 5, this.rating,
				0, 0, Color.Black, Color.Transparent, 0,
				Color.DarkGray, Color.DarkGray, 0,
				Color.Orange, Color.Orange, 1, Color.Yellow);
		}

		public void OnMeasureItem(MeasureItemEventArgs e)
		{
		}

		public void OnMouseUp(MouseEventArgs e)
		{
			if (bounds.Contains(e.X, e.Y))
			{
			}
		}

		public void OnMouseDown(MouseEventArgs e)
		{
			if (bounds.Contains(e.X, e.Y))
			{
			}
		}

		public void SetTip(Point loc)
		{
		}

		/// <summary>
		/// Opens the editor only when loc falls inside this cell's bounds, starting from the stored
		/// rating and covering the cell exactly.
		/// </summary>
		public void EditItemAtClickLocation(Point loc)
		{
			if (bounds.Contains(loc.X, loc.Y))
			{
				ratingEditor.Points = rating;
				ratingEditor.Bounds = bounds;
				ratingEditor.Show();
			}
		}
	}

	public partial class FrequencyThing : IThing
	{
		private UriList parent;
		private int index;
		private System.Drawing.Rectangle bounds;
		private double decay;

		public FrequencyThing(UriList parent, double decay)
		{
			this.parent = parent;
			this.decay = decay;
		}

		public event ValueChangedDelegate ValueChanged;
        public event HyperlinkDelegate HyperlinkClicked;

		public void SetIndex(int index)
		{
			this.index = index;
		}

		public void HideEditors()
		{
		}

		public void OnDrawItem(DrawItemEventArgs e)
		{
			double d;
			// Decay is passed on as a base-10 logarithm, and anything below 1e-6, zero and
			// negatives included, is clamped to -6 so Log10 never sees a non-positive value. For
			// example, decay 0.01 gives -2 and decay 0 gives -6.
			if (this.decay < 0.000001)
			{
				d = -6;
			}
			else
			{
				d = Math.Log10(this.decay);
			}
			GraphicsUtil.DisplayMostUsedCell(e.Graphics, bounds.X, bounds.Y, 13, 8, 2, 25.6, 0, 2, d ,
				Color.LightBlue, 2, Color.Black, 0, Color.Transparent, Color.Orange, Color.Orange, 0);
		}

		public void OnMeasureItem(MeasureItemEventArgs e)
		{
		}

		public void OnMouseUp(MouseEventArgs e)
		{
		}

		public void OnMouseDown(MouseEventArgs e)
		{
		}

		public void SetTip(Point loc)
		{
		}

		public void EditItemAtClickLocation(Point loc)
		{
		}

		public double Decay
		{
			set { this.decay = value; }
			get { return this.decay; }
		}
	}

	/// <summary>
	/// Holds a frequency and a rating renderer on the same list and draws through one of them by
	/// subMode. Mouse, tip and edit calls reach the rating renderer only in RATING mode and do
	/// nothing in the other modes.
	/// </summary>
	public class SubThing : IThing
	{
		private UriList parent;
		private FrequencyThing frequency;
		private RatingThing rating;
		private UriListDisplaySubMode subMode;

		public SubThing(UriList parent)
		{
			this.parent = parent;
			this.frequency = new FrequencyThing(parent, 0);
			this.rating = new RatingThing(parent, 0);
			this.subMode = UriListDisplaySubMode.RATING;
			// Changes from the rating are re-raised as this object's ValueChanged; the frequency
			// renderer never raises it.
			this.rating.ValueChanged += new ValueChangedDelegate(rating_ValueChanged);
		}

		public event ValueChangedDelegate ValueChanged;
        public event HyperlinkDelegate HyperlinkClicked;

		/// <summary>
		/// Only the rating renderer gets the index, as it is the one that reports changes by index.
		/// </summary>
		public void SetIndex(int index)
		{
			this.rating.SetIndex(index);
		}

		public void HideEditors()
		{
			this.rating.HideEditors();
		}

		/// <summary>
		/// Both renderers get the same rectangle, so changing SubMode draws into the same cell.
		/// </summary>
		public void SetBounds(int x, int y, int width, int height)
		{
			this.frequency.SetBounds(x,y,width,height);
			this.rating.SetBounds(x,y,width,height);
		}

		public void OnDrawItem(DrawItemEventArgs e)
		{
			switch (this.subMode)
			{
				case UriListDisplaySubMode.RATING:
					this.rating.OnDrawItem(e);
					break;
				case UriListDisplaySubMode.FREQUENCY:
					this.frequency.OnDrawItem(e);
					break;
				case UriListDisplaySubMode.HISTORY:
					this.rating.OnDrawItem(e);
					break;
			}
		}

		public void OnMeasureItem(MeasureItemEventArgs e)
		{
		}

		public void OnMouseUp(MouseEventArgs e)
		{
			switch (this.subMode)
			{
				case UriListDisplaySubMode.RATING:
					this.rating.OnMouseUp(e);
					break;
			}
		}

		public void OnMouseDown(MouseEventArgs e)
		{
			switch (this.subMode)
			{
				case UriListDisplaySubMode.RATING:
					this.rating.OnMouseDown(e);
					break;
			}
		}

		public void SetTip(Point loc)
		{
			switch (this.subMode)
			{
				case UriListDisplaySubMode.RATING:
					this.rating.SetTip(loc);
					break;
			}
		}

		public void EditItemAtClickLocation(Point loc)
		{
			switch (this.subMode)
			{
				case UriListDisplaySubMode.RATING:
					this.rating.EditItemAtClickLocation(loc);
					break;
			}
		}

		public double Decay
		{
			set { this.frequency.Decay = value; }
			get { return this.frequency.Decay; }
		}

		public int Rating
		{
			set { this.rating.Rating = value; }
			get { return this.rating.Rating; }
		}

		public UriListDisplaySubMode SubMode
		{
			set { this.subMode = value; }
			get { return this.subMode; }
		}

		/// <summary>
		/// The RatingThing stays the sender and its row index is passed on unchanged.
		/// </summary>
		private void rating_ValueChanged(object sender, ValueChangedEventArgs args)
		{
			this.ValueChanged(sender, args);
		}
	}

	public partial class ImageThing : IThing
	{
		private UriList parent;
		private int index;
		private System.Drawing.Rectangle bounds;
		private System.Drawing.Image image;

		public ImageThing(UriList parent, System.Drawing.Image image)
		{
			this.parent = parent;
			this.image = image;
		}

		public event ValueChangedDelegate ValueChanged;
        public event HyperlinkDelegate HyperlinkClicked;

		public void SetIndex(int index)
		{
			this.index = index;
		}

		public void HideEditors()
		{
		}

		public void OnDrawItem(DrawItemEventArgs e)
		{
			GraphicsUtil.DisplayImageCell(e.Graphics, bounds.X, bounds.Y, bounds.Width, bounds.Height, this.image);
		}

		public void OnMeasureItem(MeasureItemEventArgs e)
		{
		}

		public void OnMouseUp(MouseEventArgs e)
		{
		}

		public void OnMouseDown(MouseEventArgs e)
		{
			// Only a double-click (Clicks == 2) inside the image cell raises the link event;
			// single clicks do nothing here.
			if (bounds.Contains(e.X, e.Y) && this.HyperlinkClicked != null && e.Clicks == 2)
			{
				this.HyperlinkClicked(this, new HyperlinkArgs(null));
			}
		}

		public void SetTip(Point loc)
		{
		}

		public void EditItemAtClickLocation(Point loc)
		{
		}

		public System.Drawing.Image Image
		{
			set { this.image = value; }
			get { return this.image; }
		}
	}

	public partial class TextThing : IThing
	{
		protected System.Windows.Forms.TextBox textEditor;
		protected UriList parent;
		protected int index;
		protected System.Drawing.Rectangle bounds;
		protected System.Drawing.Font font;
		protected System.Drawing.Brush brush;
		protected String text;
		// The row and text that the editor was opened on; drawing any row resets index and text.
		protected int editIndex;
		protected String editText;
		/// <summary>
		/// u and v go to DisplayTextCell with the text; u also picks the editor's alignment in the
		/// constructor.
		/// </summary>
		protected double u;
		protected double v;

		public TextThing(UriList parent, string text, Font font, Brush brush, double u, double v)
		{
			this.parent = parent;
			this.text = text;
			this.font = font;
			this.brush = brush;
			this.u = u;
			this.v = v;

			this.textEditor = new System.Windows.Forms.TextBox();
			this.textEditor.BorderStyle = BorderStyle.FixedSingle;
			this.textEditor.Hide();
			this.textEditor.Font = font;

			// Alignment comes from u: below 0.1 is left, 0.1 to 0.9 is centred and above 0.9 is
			// right. For example, u = 0.5 centres the text and u = 1 right-aligns it.
			if (u < .1)
			{
				this.textEditor.TextAlign = HorizontalAlignment.Left;
			}
			else if (u <= .9)
			{
				this.textEditor.TextAlign = HorizontalAlignment.Center;
			}
			else
			{
				this.textEditor.TextAlign = HorizontalAlignment.Right;
			}

			this.textEditor.Validated += new EventHandler(textEditor_Validated);
			this.textEditor.KeyPress +=new KeyPressEventHandler(textEditor_KeyPress);
			this.textEditor.Parent = parent;
		}

		/// <summary>
		/// Enter commits through the same path as losing focus; marking the key handled keeps the
		/// character out of the single-line box.
		/// </summary>
		protected virtual void textEditor_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				this.textEditor_Validated(sender, new EventArgs());
				e.Handled = true;
			}
		}

		/// <summary>
		/// Multiline variant used by NoteThing: Enter commits the current text and raises
		/// ValueChanged but leaves the editor open. Since the key is not marked handled, the box
		/// still receives the line break. editText is updated as well, so a later Validated
		/// compares against what was just committed and does not raise the event a second time.
		/// </summary>
		protected void noteEditor_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				if (!editText.Equals(this.textEditor.Text))
				{
					this.text = this.editText = this.textEditor.Text;
					if (this.ValueChanged != null)
					{
						this.ValueChanged(this, new ValueChangedEventArgs(editIndex));
					}
				}
			}
		}

		private void textEditor_Validated(object sender, EventArgs e)
		{
			// ValueChanged is raised only when the text actually changed; the editor is hidden
			// either way, afterwards, since hiding it may redraw the rows beneath, which resets
			// text and index. Mono's form validates every child when it closes, hidden editors
			// too, whose text is stale: they change nothing.
			if (!this.textEditor.Visible) return;
			if (!editText.Equals(this.textEditor.Text))
			{
				this.text = this.textEditor.Text;
				if (this.ValueChanged != null)
				{
					this.ValueChanged(this, new ValueChangedEventArgs(editIndex));
				}
			}
			this.textEditor.Hide();
			parent.Invalidate(bounds);
		}

		public string Text
		{
			set { this.text = value; }
			get { return this.text; }
		}

		public event ValueChangedDelegate ValueChanged;
        public event HyperlinkDelegate HyperlinkClicked;

		public void SetIndex(int index)
		{
			this.index = index;
		}

		public void HideEditors()
		{
			if (this.textEditor.Visible)
			{
				this.textEditor.Visible = false;
				this.parent.Invalidate(this.bounds);
			}
		}

		public virtual void OnDrawItem(DrawItemEventArgs e)
		{
			GraphicsUtil.DisplayTextCell(e.Graphics, font, brush, text, bounds, u, v, 0, 1);
		}

		public void OnMeasureItem(MeasureItemEventArgs e)
		{
		}

		public void OnMouseUp(MouseEventArgs e)
		{
		}

		public void OnMouseDown(MouseEventArgs e)
		{
			if (bounds.Contains(e.X, e.Y) && this.HyperlinkClicked != null && e.Clicks == 2)
			{
				this.HyperlinkClicked(this, new HyperlinkArgs(null));
			}
		}

		public void SetTip(Point loc)
		{
			// Works from the current mouse position rather than loc. A tip is shown only when the
			// measured text overflows the cell in width or height; for example, text measuring 180
			// px in a 150 px wide cell gets one.
			Point mousePoint = parent.PointToClient(Control.MousePosition);
			if (bounds.Contains(mousePoint.X, mousePoint.Y) && text.Length > 0)
			{
				Graphics g = Graphics.FromHwnd(parent.Handle);
				SizeF sizef = g.MeasureString(this.text, this.font);
				g.Dispose();
				if (sizef.Height > bounds.Height || sizef.Width > bounds.Width)
				{
					parent.SetTipText(this.text);
				}
			}
		}

		public void EditItemAtClickLocation(Point loc)
		{
			if (bounds.Contains(loc.X, loc.Y))
			{
				// editText has to be set here, before either the Validated or the Enter handler
				// can run, since both compare the box's text against it.
				textEditor.Text = editText = text;
				editIndex = index;
				textEditor.Bounds = bounds;
				textEditor.Show();
				// The cell is blanked white beneath the editor straight away, on a short-lived
				// Graphics, rather than waiting for a repaint.
				Graphics g = parent.CreateGraphics();
				g.FillRectangle(Brushes.White, bounds);
				g.Dispose();
				// Focus is what later makes leaving the box raise Validated and commit the edit.
				textEditor.Focus();
			}
		}
	}

	/// <summary>
	/// Edits the same way as TextThing but in a multiline box that commits on Enter without
	/// closing, and is drawn as boxed text on backgroundColor.
	/// </summary>
	public class NoteThing : TextThing
	{
		private Color backgroundColor;

		public NoteThing(UriList parent, string text, Font font, Brush brush, double u, double v, Color backgroundColor) : base(parent, text, font, brush, u, v)
		{
			this.backgroundColor = backgroundColor;
			this.textEditor.Multiline = true;
		}

		protected override void textEditor_KeyPress(object sender, KeyPressEventArgs e)
		{
			this.noteEditor_KeyPress(sender, e);
		}

		public override void OnDrawItem(DrawItemEventArgs e)
		{
			GraphicsUtil.DisplayBoxedTextCell(e.Graphics, font, brush, text, bounds, backgroundColor);
		}
	}
}
