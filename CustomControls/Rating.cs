/*
 * A self-painted row of stars for entering a rating. Painting and hit testing both go through
 * GraphicsUtil and are fed from the same layout fields, so each layout setter only stores its
 * value and calls Invalidate. Mouse moves track the hovered star in Selected, and leaving the
 * control clears it. A left click writes Points, which raises PointsChanged only on a real change,
 * then raises PointsClicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// A row of MaxPoints stars, the first Points of them on. Hovering marks the star under the
	/// pointer as Selected; a click sets Points to that star and raises PointsClicked. Every change
	/// of Points raises PointsChanged.
	/// </summary>
	public class Rating : System.Windows.Forms.Control
	{
		/// <summary>
		/// Both delegates take the same args class; NewPoints holds the clicked star for
		/// PointsClicked and the new value for PointsChanged.
		/// </summary>
		public delegate void PointsClickedDelegate(object sender, PointsChangedEventArgs args);
		public delegate void PointsChangedDelegate(object sender, PointsChangedEventArgs args);

		public class PointsChangedEventArgs : EventArgs
		{
			private int newPoints;

			public PointsChangedEventArgs(int newPoints)
			{
				this.newPoints = newPoints;
			}

			public int NewPoints
			{
				get { return newPoints; }
			}
		}

		public event PointsClickedDelegate PointsClicked;
		public event PointsChangedDelegate PointsChanged;

		private int dimension = 16;
		private int maxPoints = 5;
		private int margin = 2;
		private int spacing = 2;
		private int frameWidth = 1;
		private Color frameColor = Color.Black;
		private Color backgroundColor = Color.White;
		private int shapeOffEdgeWidth = 1;
		private Color shapeOffEdgeColor = Color.Silver;
		private Color shapeOffFillColor = Color.Silver;
		private int shapeOnEdgeWidth = 1;
		private Color shapeOnEdgeColor = Color.Gold;
		private Color shapeOnFillColor = Color.Gold;
		private int shapeSelEdgeWidth = 2;
		private Color shapeSelEdgeColor = Color.Gold;
		/// <summary>
		/// selected is the hovered star; 0 means none, as OnMouseLeave and the hit &gt; 0 check
		/// treat it.
		/// </summary>
		private int points;
		private int selected;

		public Rating()
		{
			// Double buffering with all painting done in WM_PAINT and UserPaint avoids flicker
			// from a separate background erase; ResizeRedraw repaints the whole control on every
			// resize.
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public int Dimension { get { return dimension; } set { dimension = value; Invalidate(); } }
		public int MaxPoints { get { return maxPoints; } set { maxPoints = value; Invalidate(); } }
		/// <summary>
		/// new hides the inherited Margin, so this int is used only by the star drawing and hit
		/// test, not by container layout.
		/// </summary>
		public new int Margin { get { return margin; } set { margin = value; Invalidate(); } }
		public int Spacing { get { return spacing; } set { spacing = value; Invalidate(); } }
		public int FrameWidth { get { return frameWidth; } set { frameWidth = value; Invalidate(); } }
		public Color FrameColor { get { return frameColor; } set { frameColor = value; Invalidate(); } }
		public Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; Invalidate(); } }
		public int ShapeOffEdgeWidth { get { return shapeOffEdgeWidth; } set { shapeOffEdgeWidth = value; Invalidate(); } }
		public Color ShapeOffEdgeColor { get { return shapeOffEdgeColor; } set { shapeOffEdgeColor = value; Invalidate(); } }
		public Color ShapeOffFillColor { get { return shapeOffFillColor; } set { shapeOffFillColor = value; Invalidate(); } }
		public int ShapeOnEdgeWidth { get { return shapeOnEdgeWidth; } set { shapeOnEdgeWidth = value; Invalidate(); } }
		public Color ShapeOnEdgeColor { get { return shapeOnEdgeColor; } set { shapeOnEdgeColor = value; Invalidate(); } }
		public Color ShapeOnFillColor { get { return shapeOnFillColor; } set { shapeOnFillColor = value; Invalidate(); } }
		public int ShapeSelEdgeWidth { get { return shapeSelEdgeWidth; } set { shapeSelEdgeWidth = value; Invalidate(); } }
		public Color ShapeSelEdgeColor { get { return shapeSelEdgeColor; } set { shapeSelEdgeColor = value; Invalidate(); } }

		public int Selected
		{
			get { return selected; }
			set { selected = value; Invalidate(); }
		}

		public int Points
		{
			get { return points; }
			set
			{
				// Example: with Points at 3, a click on star 3 returns here, so PointsChanged is
				// skipped while OnMouseDown still raises PointsClicked with 3.
				if (points == value) return;
				points = value;
				Invalidate();
				if (PointsChanged != null)
					PointsChanged(this, new PointsChangedEventArgs(points));
			}
		}

		private int HitTest(int x, int y)
		{
			// Passes the same layout fields that OnPaint uses, so the star found lines up with the
			// stars drawn.
			return GraphicsUtil.HitTestRatingCell(x, y, dimension, frameWidth, margin, spacing, maxPoints);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			GraphicsUtil.DisplayRatingCell(e.Graphics, 0, 0, dimension, margin, spacing, maxPoints, points, selected,
				frameWidth, frameColor, backgroundColor,
				shapeOffEdgeWidth, shapeOffEdgeColor, shapeOffFillColor,
				shapeOnEdgeWidth, shapeOnEdgeColor, shapeOnFillColor,
				shapeSelEdgeWidth, shapeSelEdgeColor);
			// Called after the stars are drawn, so Paint handlers draw on top of them.
			base.OnPaint(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			int hit = HitTest(e.X, e.Y);
			// Assigning only on change keeps mouse moves within one star from repainting the
			// control.
			if (hit != selected)
				Selected = hit;
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Clears the hover marking; Points is left as it is.
			Selected = 0;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			int hit = HitTest(e.X, e.Y);
			// Only a left click on a star counts; a hit of 0, outside every star, or another mouse
			// button changes nothing.
			if (hit > 0 && e.Button == MouseButtons.Left)
			{
				Points = hit;
				if (PointsClicked != null)
					PointsClicked(this, new PointsChangedEventArgs(hit));
			}
			base.OnMouseDown(e);
		}
	}
}
