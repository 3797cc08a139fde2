/*
 * Renders the rows of a UriList owner-drawn list in three layouts: a one-line row, a detail row
 * with a note, and a banner row with an image. Each list item is a long document id. Painting
 * loads the Doc through parent.LoadDoc, copies its fields into child things and has each child
 * draw inside a rectangle computed for that row. One set of children serves every row, so SetIndex
 * and the bounds must be reset before any layout or drawing. Edits raised by a child are written
 * into the Doc for the event's row, saved through parent.SaveDoc and re-raised as ValueChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MiveLinDomain;

namespace CustomControls
{
	// BOOKMARK THINGS

	public class BookmarkPlainThing : IThing
	{
		/// <summary>
		/// Static, so every row renderer shares the same fonts and brushes. The underlined blue
		/// pair styles the name as a link.
		/// </summary>
		private static Font fontNormal = new Font( "Arial", 10 );
		private static Font fontLink = new Font( "Arial", 10, FontStyle.Underline );
		private static Brush brushNormal = Brushes.Black;
		private static Brush brushLink = Brushes.Blue;
		private static Pen linePen = Pens.Black;

		/// <summary>
		/// Row last passed to SetIndex or OnMeasureItem. Background colour and hyperlink handling
		/// read it, so it reflects the most recently drawn, measured or tipped row.
		/// </summary>
		private int index;

		/// <summary>
		/// Rectangle of the row being laid out. It must be assigned before UpdateRectangles runs.
		/// </summary>
		private Rectangle bounds;

		private UriList parent;
		private TextThing name;
		private TextThing tag;
		private SubThing subThing;

		public event ValueChangedDelegate ValueChanged;
		/// <summary>
		/// OnMeasureItem always reports this height, so plain rows never grow to fit their text.
		/// </summary>
		private int minHeight = 20;
		private int minWidth = 100;

		/// <summary>
		/// The children start with placeholder text, which is replaced by the Doc's fields on every
		/// draw or tip. Subscribing here routes each child's edits and link clicks back through
		/// this class.
		/// </summary>
		public BookmarkPlainThing( UriList parent )
		{
			this.parent = parent;
			this.name = new TextThing( parent, "A Name", fontLink, brushLink, 0.0, 0.5 );
			this.tag = new TextThing( parent, "A Tag", fontNormal, brushNormal, 0.0, 0.5 );
			this.subThing = new SubThing( parent );

			name.ValueChanged += new ValueChangedDelegate( name_ValueChanged );
			tag.ValueChanged += new ValueChangedDelegate( tag_ValueChanged );
			subThing.ValueChanged += new ValueChangedDelegate( subThing_ValueChanged );
			name.HyperlinkClicked += new HyperlinkDelegate( name_HyperlinkClicked );
		}

		/// <summary>
		/// Only forwards to the rating column, which is the only child that has a sub-mode.
		/// </summary>
		public UriListDisplaySubMode DisplaySubMode
		{
			get
			{
				return subThing.SubMode;
			}
			set
			{
				subThing.SubMode = value;
			}
		}

		public void HideEditors()
		{
			subThing.HideEditors();
			name.HideEditors();
			tag.HideEditors();
		}

		/// <summary>
		/// Pushes the row to every child so that all of them act on the same item as this object.
		/// </summary>
		public void SetIndex( int index )
		{
			this.index = index;
			name.SetIndex( index );
			tag.SetIndex( index );
			subThing.SetIndex( index );
		}

		/// <summary>
		/// Lays the row out as fixed columns: an 80-wide rating column at the left, a 6-pixel gap,
		/// the name filling the remaining space, and a 90-wide tag at the right. For a 500-wide
		/// row, nameW is 500 - 6 - 80 - 90 = 324. The name starts at left+86 and the tag at
		/// left+410, ending exactly at 500.
		/// </summary>
		private void UpdateRectangles()
		{
			int spacing = 6;
			int height = bounds.Height;
			int subW = 80;
			int tagW = 90;
			int nameW = bounds.Width - spacing - subW - tagW;

			subThing.SetBounds( bounds.Left, bounds.Top, subW, height );
			name.SetBounds( bounds.Left + spacing + subW, bounds.Top, nameW, height );
			tag.SetBounds( bounds.Left + spacing + subW + nameW, bounds.Top, tagW, height );
		}

		private Brush GetBackgroundBrush()
		{
			Color color;
			// A selected row gets the even colour whatever its position. For example, unselected
			// row 3 is odd-coloured, but when selected it is even-coloured.
			if ( parent.SelectedIndices.Contains( index ) || index % 2 == 0 )
				color = UriList.evenBackgroundColor;
			else
				color = UriList.oddBackgroundColor;

			// The caller owns the new brush and must dispose it, as OnDrawItem does.
			return new SolidBrush( color );
		}

		public void OnDrawItem( DrawItemEventArgs e )
		{
			// The list can ask to draw with index -1, for example when it is empty. That call, and
			// any index past the end, draws nothing.
			if ( e.Index >= 0 && e.Index < parent.Items.Count )
			{
				// The children are shared between rows, so the index and bounds must be set before
				// UpdateRectangles and before any child draws.
				SetIndex( e.Index );
				bounds = e.Bounds;

				UpdateRectangles();

				Brush backgroundBrush = GetBackgroundBrush();
				// The background is filled before the Doc is loaded, so a row whose Doc is missing
				// still gets its colour but no text.
				e.Graphics.FillRectangle( backgroundBrush, bounds.X, bounds.Y, bounds.Width, bounds.Height );
				backgroundBrush.Dispose();

				// Items hold boxed long ids, and this cast throws if an item is any other type.
				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				name.Text = doc.Name;
				tag.Text = doc.Tag;
				subThing.Rating = doc.Rank;
				// The decay value is derived from the use count and last-use time and is only
				// passed to the rating column for display.
				subThing.Decay = GraphicsUtil.Decay( doc.TimesUsed, doc.LastUsed );

				name.OnDrawItem( e );
				tag.OnDrawItem( e );
				subThing.OnDrawItem( e );
			}
		}

		/// <summary>
		/// Reports a fixed size without loading the Doc. It only records the index.
		/// </summary>
		public void OnMeasureItem( MeasureItemEventArgs e )
		{
			index = e.Index;
			e.ItemHeight = minHeight;
			e.ItemWidth = minWidth;
		}

		/// <summary>
		/// Forwards the event to every child in turn, with no hit test at this level.
		/// </summary>
		public void OnMouseUp( MouseEventArgs ev )
		{
			name.OnMouseUp( ev );
			tag.OnMouseUp( ev );
			subThing.OnMouseUp( ev );
		}

		public void OnMouseDown( MouseEventArgs ev )
		{
			name.OnMouseDown( ev );
			tag.OnMouseDown( ev );
			subThing.OnMouseDown( ev );
		}

		/// <summary>
		/// Re-lays out the row under the pointer, because the shared children may still hold
		/// another row's bounds. Only the name and tag show tips, and non-long items are ignored.
		/// </summary>
		public void SetTip( Point loc )
		{
			int ix = parent.IndexFromPoint( loc );
			if ( ix >= 0 && ix < parent.Items.Count && parent.Items[ ix ] is long )
			{
				SetIndex( ix );
				bounds = parent.GetItemRectangle( ix );
				UpdateRectangles();

				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				name.Text = doc.Name;
				tag.Text = doc.Tag;

				name.SetTip( loc );
				tag.SetTip( loc );
			}
		}

		/// <summary>
		/// Every editable child is offered the click point.
		/// </summary>
		public void EditItemAtClickLocation( Point loc )
		{
			name.EditItemAtClickLocation( loc );
			tag.EditItemAtClickLocation( loc );
			subThing.EditItemAtClickLocation( loc );
		}

		// Event handlers

		private void name_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			// Uses the row carried by the event, not the index field. The Doc is reloaded, only
			// the name is overwritten and the Doc is saved, then the same args are passed on so
			// listeners see the row.
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Name = name.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void tag_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Tag = tag.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void subThing_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Rank = subThing.Rating;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		/// <summary>
		/// Does nothing unless someone listens. The Url comes from the Doc at the index field,
		/// which is the row last laid out, not a row taken from the args.
		/// </summary>
		private void name_HyperlinkClicked( object sender, HyperlinkArgs args )
		{
			if ( HyperlinkClicked != null )
			{
				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				args.Url = doc.Uri;
				HyperlinkClicked( sender, args );
			}
		}

		public event HyperlinkDelegate HyperlinkClicked;
	}


	// =============================================


	public class BookmarkDetailThing : IThing
	{
		/// <summary>
		/// The note and description fonts are 8 point. fontNote is also the font used to measure
		/// row height.
		/// </summary>
		private static Font fontNormal = new Font( "Arial", 10 );
		private static Font fontLink = new Font( "Arial", 10, FontStyle.Underline );
		private static Font fontNote = new Font( "Arial", 8 );
		private static Font fontDesc = new Font( "Arial", 8 );
		private static Brush brushNormal = Brushes.Black;
		private static Brush brushLink = Brushes.Blue;
		private static Brush brushNote = Brushes.Black;
		private static Brush brushDesc = Brushes.Black;
		private static Pen linePen = Pens.Black;

		private int index;

		private Rectangle bounds;

		private UriList parent;
		private TextThing name;
		private TextThing tag;
		private SubThing subThing;
		private NoteThing note;
		/// <summary>
		/// The description is only drawn and tipped. No handler is hooked and it takes no mouse or
		/// edit calls, so it is never written back.
		/// </summary>
		private NoteThing desc;

		public event ValueChangedDelegate ValueChanged;
		/// <summary>
		/// Name and tag each take half of minHeight (20 pixels). A row grows for long note text,
		/// but maxHeight caps it at 200.
		/// </summary>
		private int minHeight = 40;
		private int maxHeight = 200;
		private int minWidth = 100;

		public BookmarkDetailThing( UriList parent )
		{
			this.parent = parent;
			this.name = new TextThing( parent, "A Name", fontLink, brushLink, 0.0, 0.5 );
			this.tag = new TextThing( parent, "A Tag", fontNormal, brushNormal, 0.0, 0.5 );
			this.note = new NoteThing( parent, "A Note", fontNote, brushNote, 0.0, 0.0, UriList.noteBackgroundColor );
			this.desc = new NoteThing( parent, "A Desc", fontDesc, brushDesc, 0.0, 0.0, UriList.descBackgroundColor );
			this.subThing = new SubThing( parent );

			name.ValueChanged += new ValueChangedDelegate( name_ValueChanged );
			tag.ValueChanged += new ValueChangedDelegate( tag_ValueChanged );
			note.ValueChanged += new ValueChangedDelegate( note_ValueChanged );
			subThing.ValueChanged += new ValueChangedDelegate( rating_ValueChanged );
			name.HyperlinkClicked += new HyperlinkDelegate( name_HyperlinkClicked );
		}

		public UriListDisplaySubMode DisplaySubMode
		{
			get
			{
				return subThing.SubMode;
			}
			set
			{
				subThing.SubMode = value;
			}
		}

		public void HideEditors()
		{
			subThing.HideEditors();
			name.HideEditors();
			tag.HideEditors();
			note.HideEditors();
		}

		public void SetIndex( int index )
		{
			this.index = index;
			name.SetIndex( index );
			tag.SetIndex( index );
			note.SetIndex( index );
			desc.SetIndex( index );
			subThing.SetIndex( index );
		}

		private void UpdateRectangles()
		{
			int spacing = 6;
			// Half of minHeight rather than half the row, so the name and tag stay in the top 40
			// pixels however tall the row grows.
			int height = minHeight / 2;
			int subW = 80;
			int nameW = 300;
			int noteW = bounds.Width - spacing - subW - nameW;
			if ( noteW < nameW )
			{
				// When the right-hand space would be narrower than the 300 wide column, the two
				// are split evenly. For example, at width 600, noteW is 600 - 6 - 80 - 300 = 214.
				// avg is 257, so nameW becomes 257 and noteW 258, and noteW always gets the extra
				// pixel.
				double avg = ( nameW + noteW ) / 2.0;
				nameW = (int) avg;
				noteW = (int) ( avg + 1.0 );
			}
			// The tag sits directly below the name and has the same width.
			int tagW = nameW;

			subThing.SetBounds( bounds.Left, bounds.Top, subW, height );
			name.SetBounds( bounds.Left + spacing + subW, bounds.Top, nameW, height );
			tag.SetBounds( bounds.Left + spacing + subW, bounds.Top + height, tagW, height );
			// The note and description share one rectangle that spans the full row height.
			// OnDrawItem draws only one of them.
			note.SetBounds( bounds.Left + spacing + subW + nameW, bounds.Top, noteW, bounds.Height );
			desc.SetBounds( bounds.Left + spacing + subW + nameW, bounds.Top, noteW, bounds.Height );
		}

		private Brush GetBackgroundBrush( int offset )
		{
			Color color;
			// Alternates by band within the row, not by row: offset 0 (top) is even-coloured and
			// offset 1 (rest) is odd-coloured. A selected row is even-coloured in both bands.
			if ( parent.SelectedIndices.Contains( index ) || offset % 2 == 0 )
				color = UriList.evenBackgroundColor;
			else
				color = UriList.oddBackgroundColor;

			return new SolidBrush( color );
		}

		public void OnDrawItem( DrawItemEventArgs e )
		{
			if ( e.Index >= 0 && e.Index < parent.Items.Count )
			{
				SetIndex( e.Index );
				bounds = e.Bounds;

				UpdateRectangles();

				Brush backgroundBrush = GetBackgroundBrush( 0 );
				// The top band is 20 pixels high and the second fill covers the rest. For a
				// 100-high row, the bands are 20 and 80 pixels.
				e.Graphics.FillRectangle( backgroundBrush, bounds.X, bounds.Y, bounds.Width, minHeight / 2 );
				backgroundBrush.Dispose();
				backgroundBrush = GetBackgroundBrush( 1 );
				e.Graphics.FillRectangle( backgroundBrush, bounds.X, bounds.Y + minHeight / 2, bounds.Width, bounds.Height - minHeight / 2 );
				backgroundBrush.Dispose();

				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				name.Text = doc.Name;
				tag.Text = doc.Tag;
				note.Text = doc.Note;
				desc.Text = doc.Description;
				subThing.Rating = doc.Rank;
				subThing.Decay = GraphicsUtil.Decay( doc.TimesUsed, doc.LastUsed );

				name.OnDrawItem( e );
				tag.OnDrawItem( e );
				// A non-empty note takes priority, and the description is shown only when the note
				// is empty.
				if ( note.Text.Length > 0 )
					note.OnDrawItem( e );
				else
				if ( desc.Text.Length > 0 )
					desc.OnDrawItem( e );
				subThing.OnDrawItem( e );
				// Draws a line along each row's top edge to separate rows of varying height.
				Pen dividerPen = new Pen( UriList.majorDividerColor );
				e.Graphics.DrawLine( dividerPen, e.Bounds.Left, e.Bounds.Top, e.Bounds.Right, e.Bounds.Top );
				dividerPen.Dispose();
			}
		}

		/// <summary>
		/// Wraps the text at the column width minus 15, rounds the height up by adding 1 and
		/// truncating, then adds 15 for padding. A measured height of 47.3 gives 15 + 48 = 63.
		/// </summary>
		private int MeasureHeightOfText( Graphics g, int width, string text )
		{
			SizeF textSize = g.MeasureString( text, fontNote, width - 15 );
			return 15 + ( (int) ( textSize.Height + 1.0 ) );
		}

		public void OnMeasureItem( MeasureItemEventArgs e )
		{
			index = e.Index;
			e.ItemHeight = minHeight;
			e.ItemWidth = minWidth;
			// The Doc is loaded only to size the row. If it is missing, the row keeps minHeight.
			Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
			if ( doc == null ) return;

			int spacing = 6;
			int subW = 80;
			int nameW = 300;
			// This repeats the column split from UpdateRectangles, but from the list's client
			// width, so the note is measured at the same width it is drawn in. Both copies must
			// change together or rows will be sized for the wrong wrap.
			int noteW = parent.ClientSize.Width - spacing - subW - nameW;
			if ( noteW < nameW )
			{
				double avg = ( nameW + noteW ) / 2.0;
				nameW = (int) avg;
				noteW = (int) ( avg + 1.0 );
			}

			// Measured from the same text OnDrawItem will show, then clamped. A 63-pixel note
			// stays 63, an empty note and description give 0, which is raised to 40, and 250 is
			// cut to 200.
			int itemHeight = 0;
			if ( doc.Note.Length > 0 )
				itemHeight = MeasureHeightOfText( e.Graphics, noteW, doc.Note );
			else
			if ( doc.Description.Length > 0 )
				itemHeight = MeasureHeightOfText( e.Graphics, noteW, doc.Description );

			if ( itemHeight < minHeight )
				itemHeight = minHeight;
			if ( itemHeight > maxHeight )
				itemHeight = maxHeight;

			e.ItemHeight = itemHeight;
		}

		public void OnMouseUp( MouseEventArgs ev )
		{
			name.OnMouseUp( ev );
			tag.OnMouseUp( ev );
			note.OnMouseUp( ev );
			subThing.OnMouseUp( ev );
		}

		public void OnMouseDown( MouseEventArgs ev )
		{
			name.OnMouseDown( ev );
			tag.OnMouseDown( ev );
			note.OnMouseDown( ev );
			subThing.OnMouseDown( ev );
		}

		/// <summary>
		/// Same as the plain row's tip handling, but the note and description can show tips as
		/// well.
		/// </summary>
		public void SetTip( Point loc )
		{
			int ix = parent.IndexFromPoint( loc );
			if ( ix >= 0 && ix < parent.Items.Count && parent.Items[ ix ] is long )
			{
				SetIndex( ix );
				bounds = parent.GetItemRectangle( ix );
				UpdateRectangles();

				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				name.Text = doc.Name;
				tag.Text = doc.Tag;
				note.Text = doc.Note;
				desc.Text = doc.Description;

				name.SetTip( loc );
				tag.SetTip( loc );
				note.SetTip( loc );
				desc.SetTip( loc );
			}
		}

		public void EditItemAtClickLocation( Point loc )
		{
			name.EditItemAtClickLocation( loc );
			tag.EditItemAtClickLocation( loc );
			note.EditItemAtClickLocation( loc );
			subThing.EditItemAtClickLocation( loc );
		}

		// Event handlers

		private void name_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Name = name.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void tag_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Tag = tag.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void note_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			// Copies the edited note into the Doc for the event's row, saves it and re-raises the
			// event.
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Note = note.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void rating_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			// Stores the rating column's value as the Doc's Rank, then saves and re-raises the
			// event.
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Rank = subThing.Rating;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void name_HyperlinkClicked( object sender, HyperlinkArgs args )
		{
			if ( HyperlinkClicked != null )
			{
				// The Url comes from the row in the index field, as in the plain row.
				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				args.Url = doc.Uri;
				HyperlinkClicked( sender, args );
			}
		}

		public event HyperlinkDelegate HyperlinkClicked;
	}

	// =============================================


	public class BookmarkBannerThing : IThing
	{
		private static Font fontNormal = new Font( "Arial", 10 );
		private static Font fontLink = new Font( "Arial", 10, FontStyle.Underline );
		private static Brush brushNormal = Brushes.Black;
		private static Brush brushLink = Brushes.Blue;
		private static Pen linePen = Pens.Black;

		private int index;

		private Rectangle bounds;

		private UriList parent;
		private TextThing name;
		private TextThing tag;
		private SubThing subThing;
		/// <summary>
		/// Shows the Doc's image at the right of the row. It is refilled on every paint.
		/// </summary>
		private ImageThing image;

		public BookmarkBannerThing( UriList parent )
		{
			this.parent = parent;
			this.name = new TextThing( parent, "A Name", fontLink, brushLink, 0.0, 0.5 );
			this.tag = new TextThing( parent, "A Tag", fontNormal, brushNormal, 0.0, 0.5 );
			this.subThing = new SubThing( parent );
			// Starts with no image. OnDrawItem sets one per row before drawing.
			this.image = new ImageThing(parent, null);

			name.ValueChanged += new ValueChangedDelegate( name_ValueChanged );
			tag.ValueChanged += new ValueChangedDelegate( tag_ValueChanged );
			subThing.ValueChanged += new ValueChangedDelegate( rating_ValueChanged );
			name.HyperlinkClicked += new HyperlinkDelegate( name_HyperlinkClicked );
			// Image clicks go through the name's handler, so clicking the image opens the Doc's
			// Uri just as clicking the name does.
			image.HyperlinkClicked += new HyperlinkDelegate(name_HyperlinkClicked);
		}

		public UriListDisplaySubMode DisplaySubMode
		{
			get
			{
				return subThing.SubMode;
			}
			set
			{
				subThing.SubMode = value;
			}
		}

		public event ValueChangedDelegate ValueChanged;
		/// <summary>
		/// The row height is fixed at 40, so each half is 20 pixels.
		/// </summary>
		private int minHeight = 40;
		private int minWidth = 100;

		public void HideEditors()
		{
			subThing.HideEditors();
			name.HideEditors();
			tag.HideEditors();
			image.HideEditors();
		}

		public void SetIndex( int index )
		{
			this.index = index;
			name.SetIndex( index );
			tag.SetIndex( index );
			subThing.SetIndex( index );
			image.SetIndex( index );
		}

		private void UpdateRectangles()
		{
			int spacing = 6;
			// Name on top and tag below, each half the row high, with a 200-wide image at the
			// right spanning the full height. For a 500 by 40 row, nameW is 214 and the image
			// starts at left+300.
			int height = bounds.Height / 2;
			int subW = 80;
			int imageW = 200;
			int nameW = bounds.Width - spacing - subW - imageW;
			int tagW = nameW;

			subThing.SetBounds( bounds.Left, bounds.Top, subW, height );
			name.SetBounds( bounds.Left + spacing + subW, bounds.Top, nameW, height );
			tag.SetBounds( bounds.Left + spacing + subW, bounds.Top + height, tagW, height );
			image.SetBounds( bounds.Left + spacing + subW + nameW, bounds.Top, imageW, height * 2 );
		}

		private Brush GetBackgroundBrush( int offset )
		{
			Color color;
			if ( parent.SelectedIndices.Contains( index ) || offset % 2 == 0 )
				color = UriList.evenBackgroundColor;
			else
				color = UriList.oddBackgroundColor;

			return new SolidBrush( color );
		}

		public void OnDrawItem( DrawItemEventArgs e )
		{
			if ( e.Index >= 0 && e.Index < parent.Items.Count )
			{
				SetIndex( e.Index );
				bounds = e.Bounds;

				UpdateRectangles();

				Brush backgroundBrush = GetBackgroundBrush( 0 );
				// The halves are coloured by band, as in the detail row, with a selected row
				// even-coloured in both.
				e.Graphics.FillRectangle( backgroundBrush, bounds.X, bounds.Y, bounds.Width, bounds.Height / 2 );
				backgroundBrush.Dispose();
				backgroundBrush = GetBackgroundBrush( 1 );
				e.Graphics.FillRectangle( backgroundBrush, bounds.X, bounds.Y + bounds.Height / 2, bounds.Width, bounds.Height / 2 );
				backgroundBrush.Dispose();

				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				name.Text = doc.Name;
				tag.Text = doc.Tag;
				subThing.Rating = doc.Rank;
				subThing.Decay = GraphicsUtil.Decay( doc.TimesUsed, doc.LastUsed );
				// The image is loaded by document id on every paint of the row; the last row's is let go.
				if ( image.Image != null ) image.Image.Dispose();
				// The image comes from the parent by document id. This object disposes it on the
				// next paint.
				image.Image = parent.LoadImage(doc.Id);

				name.OnDrawItem( e );
				tag.OnDrawItem( e );
				subThing.OnDrawItem( e );
				image.OnDrawItem(e);
				// The using block disposes the pen even if DrawLine throws.
				using ( Pen dividerPen = new Pen( UriList.majorDividerColor ) )
					e.Graphics.DrawLine( dividerPen, e.Bounds.Left, e.Bounds.Top, e.Bounds.Right, e.Bounds.Top );
			}
		}

		/// <summary>
		/// Row size is fixed. The Doc is not loaded.
		/// </summary>
		public void OnMeasureItem( MeasureItemEventArgs e )
		{
			index = e.Index;
			e.ItemHeight = minHeight;
			e.ItemWidth = minWidth;
		}

		public void OnMouseUp( MouseEventArgs ev )
		{
			name.OnMouseUp( ev );
			tag.OnMouseUp( ev );
			subThing.OnMouseUp( ev );
			image.OnMouseUp( ev );
		}

		public void OnMouseDown( MouseEventArgs ev )
		{
			name.OnMouseDown( ev );
			tag.OnMouseDown( ev );
			subThing.OnMouseDown( ev );
			image.OnMouseDown( ev );
		}

		/// <summary>
		/// Tips are limited to the name and tag; the image and rating get none.
		/// </summary>
		public void SetTip( Point loc )
		{
			int ix = parent.IndexFromPoint( loc );
			if ( ix >= 0 && ix < parent.Items.Count && parent.Items[ ix ] is long )
			{
				SetIndex( ix );
				bounds = parent.GetItemRectangle( ix );
				UpdateRectangles();

				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				name.Text = doc.Name;
				tag.Text = doc.Tag;

				name.SetTip( loc );
				tag.SetTip( loc );
			}
		}

		public void EditItemAtClickLocation( Point loc )
		{
			name.EditItemAtClickLocation( loc );
			tag.EditItemAtClickLocation( loc );
			subThing.EditItemAtClickLocation( loc );
			// The image also receives the click point, alongside the text and rating children.
			image.EditItemAtClickLocation( loc );
		}

		// Event handlers

		private void name_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Name = name.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void tag_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			doc.Tag = tag.Text;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void rating_ValueChanged( object sender, ValueChangedEventArgs args )
		{
			Doc doc = parent.LoadDoc( (long) parent.Items[ args.Index ] );
			if ( doc == null ) return;
			// Stores the rating as the Doc's Rank, then saves and re-raises the event.
			doc.Rank = subThing.Rating;
			parent.SaveDoc( doc );
			if ( ValueChanged != null )
				ValueChanged( this, args );
		}

		private void name_HyperlinkClicked( object sender, HyperlinkArgs args )
		{
			if ( HyperlinkClicked != null )
			{
				// The Url comes from the row last drawn or tipped, for both name and image clicks.
				Doc doc = parent.LoadDoc( (long) parent.Items[ index ] );
				if ( doc == null ) return;
				args.Url = doc.Uri;
				HyperlinkClicked( sender, args );
			}
		}

		public event HyperlinkDelegate HyperlinkClicked;
	}

}
