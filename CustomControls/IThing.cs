using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// A part of a UriList row: draws, measures and edits its cell, and tells of edits through
	/// ValueChanged and of link clicks through HyperlinkClicked.
	/// </summary>
	public interface IThing
	{
		event ValueChangedDelegate ValueChanged;
		event HyperlinkDelegate HyperlinkClicked;

		void SetIndex(int index);
		void HideEditors();
		void OnDrawItem(DrawItemEventArgs e);
		void OnMeasureItem(MeasureItemEventArgs e);
		void OnMouseUp(MouseEventArgs e);
		void OnMouseDown(MouseEventArgs e);
		void SetTip(Point loc);
		void EditItemAtClickLocation(Point loc);
	}

	public partial class RatingThing
	{
		public void SetBounds(int x, int y, int width, int height)
		{
			this.bounds = new Rectangle(x, y, width, height);
		}
	}

	public partial class FrequencyThing
	{
		public void SetBounds(int x, int y, int width, int height)
		{
			this.bounds = new Rectangle(x, y, width, height);
		}
	}

	public partial class ImageThing
	{
		public void SetBounds(int x, int y, int width, int height)
		{
			this.bounds = new Rectangle(x, y, width, height);
		}
	}

	public partial class TextThing
	{
		public void SetBounds(int x, int y, int width, int height)
		{
			this.bounds = new Rectangle(x, y, width, height);
		}
	}

	public enum UriListSortMode { NAME, URI, RATING, HISTORY, FREQUENCY }

	public enum UriListSortDirection { NORMAL, REVERSE }

	public enum UriListDisplayItemMode { PLAIN, DETAIL, BANNER, COMPRESSED }

	public enum UriListDisplaySubMode { RATING, FREQUENCY, HISTORY }
}
