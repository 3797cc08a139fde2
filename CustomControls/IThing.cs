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
}
