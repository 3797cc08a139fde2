/*
 * Draws the score cells of a grid and a few related images with GDI+: a row of star shapes for a
 * rating, a time line with a pointer for recency, a scale with a pointer for usage score, framed
 * text and images, and a scaled-down capture of a browser window. Each Display method saves the
 * caller's Graphics state and translates the origin to the cell corner. It then derives the cell
 * size and each shape's spot through the matching Get…IconPosition helper, draws through
 * DrawShape, and restores the state at the end. HitTestRatingCell inverts the rating layout, so
 * both must keep the same geometry.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// GraphicsUtil is a collection of graphics routines used to
	/// facilitate displaying data that represents a recall score.
	///   
	/// The DisplayRatingCell, DisplayRecencyCell, and DisplayMostUsedCell methods draw
	/// all sub-elements of a cell.
	/// </summary>
	public class GraphicsUtil {
		[DllImport("User32.Dll")]
		public static extern int ClientToScreen(int h, ref Point point);
		[DllImport("User32.Dll")]
		public static extern int ScreenToClient(int h, ref Point point);

		#region public routines
		/// <summary>
		/// Gives timesUsed * 2^(-daysAgo/7), since the factor held in halfLife is 0.5^(-1/7) =
		/// 2^(1/7). A score therefore halves every seven days: timesUsed 8 last used 14 days ago
		/// gives 8 * 2^-2 = 2. A lastUsed in the future makes daysAgo negative and raises the
		/// result above timesUsed.
		/// </summary>
		public static double Decay(
			double timesUsed,
			DateTime lastUsed) {
			double daysAgo;
			double halfLife = Math.Pow(.5, -1d / 7); //one week

			daysAgo = DateTime.Now.Subtract(lastUsed).TotalDays;

			return timesUsed * Math.Pow(halfLife, -daysAgo);
		}

		/// <summary>
		/// creates a message icon that has a colored background and a centered message
		/// </summary>
		public static Image createMessageIcon(Color background, string message, int width, int height) {
			// The caller owns the returned bitmap and must dispose it; only the drawing objects
			// are disposed here.
			Image image = new Bitmap(width, height);
			using (Graphics graphics = Graphics.FromImage(image))
			using (StringFormat strformat = new StringFormat())
			using (SolidBrush backgroundBrush = new SolidBrush(background))
			using (Font font = new Font("Arial", 9))
			using (SolidBrush textBrush = new SolidBrush(Color.FromArgb(40, 40, 40))) {
				strformat.Alignment = StringAlignment.Center;
				strformat.LineAlignment = StringAlignment.Center;

				graphics.FillRectangle(backgroundBrush, 0, 0, width, height);
				// The text is anchored at the integer midpoint, and the centered alignments place
				// the string's center there.
				graphics.DrawString(message, font, textBrush, width / 2, height / 2, strformat); 
			}
			return image;
		}

		/// <summary>
		/// Maps a point relative to the cell's top-left corner to a 1-based star index, or 0 when
		/// it is outside every star slot, using the same layout as GetRatingIconPosition. The gap
		/// after each star belongs to that star. With frame 1, margin 2, dimension 16 and spacing
		/// 4, x = 25 becomes 22, and 22 / 20 + 1 = 2.
		/// </summary>
		public static int HitTestRatingCell(
			int x,
			int y,
			int dimension,
			int frameEdgeWidth,
			int margin,
			int spacing,
			int maxPoints) {

			x -= frameEdgeWidth + margin;
			y -= frameEdgeWidth + margin;

			// Negative x is handled separately because integer division truncates toward zero.
			// Without it, x = -5 would give -5 / 20 + 1 = 1 and hit the first star.
			int selected = x < 0 ? 0 : x / (dimension + spacing) + 1;

			if (selected < 1)
				return 0;

			if (selected > maxPoints)
				return 0;

			// Vertically only the band 0..dimension, both ends included, counts as a hit.
			if (y < 0 || y > dimension)
				return 0;

			return selected;
		}

		/// <summary>
		/// Renders the Rating display.  Parameters define all aspects of the display.
		/// </summary>
		public static void DisplayRatingCell(
			Graphics g,
			int x,
			int y,
			int dimension,
			int margin,
			int spacing,
			int maxPoints,
			int points,
			int selected,
			int frameEdgeWidth,
			Color frameEdgeColor,
			Color frameFillColor,
			int shapeOffEdgeWidth,
			Color shapeOffEdgeColor,
			Color shapeOffFillColor,
			int shapeOnEdgeWidth,
			Color shapeOnEdgeColor,	
			Color shapeOnFillColor,
			int shapeSelEdgeWidth,
			Color shapeSelEdgeColor) {
		
			// Pens are left null when their edge width is not positive, and DrawShape then skips
			// the outline for those shapes.
			GraphicsState state;
			Pen frameEdgePen;
			Brush frameFillBrush;
			Brush shapeOnBrush;
			Brush shapeOffBrush;
			Pen shapeOffPen = null;
			Pen shapeOnPen = null;
			Pen shapeSelPen = null;

			GraphicsPath path;
			int width;
			int height;
			int i;

			state = g.Save();
			g.TranslateTransform(x, y);		
      
			// Create pens and brushes we'll need for rendering the cell
			frameEdgePen = new Pen(frameEdgeColor, frameEdgeWidth);
			frameFillBrush = new SolidBrush(frameFillColor);

			shapeOnBrush = new SolidBrush(shapeOnFillColor);
			shapeOffBrush = new SolidBrush(shapeOffFillColor);

			if (shapeOffEdgeWidth > 0)
				shapeOffPen = new Pen(shapeOffEdgeColor, shapeOffEdgeWidth);
			if (shapeOnEdgeWidth > 0)
				shapeOnPen = new Pen(shapeOnEdgeColor, shapeOnEdgeWidth);
			if (shapeSelEdgeWidth > 0)
				shapeSelPen = new Pen(shapeSelEdgeColor, shapeSelEdgeWidth);

			// Calculate overall dimensions of the cell
			width = (frameEdgeWidth + margin) * 2 + dimension * maxPoints + spacing * (maxPoints - 1);
			// With frame 1, margin 2, dimension 16, maxPoints 5 and spacing 4, width = 6 + 80 + 16
			// = 102 and height = 6 + 16 = 22.
			height = (frameEdgeWidth + margin) * 2 + dimension;

			// Render the frame
			g.FillRectangle(frameFillBrush, 0, 0, width, height);
			if (frameEdgeWidth > 0) {
				// A pen strokes centered on the rectangle, so insetting by half its width and
				// shrinking by the full width keeps the whole edge inside width x height.
				int offset = frameEdgeWidth / 2;
				g.DrawRectangle(frameEdgePen, offset, offset, width - frameEdgeWidth, height - frameEdgeWidth);
			}

			// One path is built once and reused for every star, because DrawShape translates it to
			// each position.
			path = GenerateStar(dimension);

			// Render the shapes
			Brush brush;
			Pen pen;
			for (i = 1; i <= maxPoints; i++) {
				// Stars 1..points use the "on" style and the rest the "off" style. A points value
				// of 0 or less leaves all stars off.
				if (i <= points) {
					brush = shapeOnBrush;
					pen = shapeOnPen;
				} else {
					brush = shapeOffBrush;
					pen = shapeOffPen;
				}
				// The selected star keeps its on or off fill but takes the selection outline. If
				// shapeSelEdgeWidth is 0 that pen is null and the selected star gets no outline at
				// all.
				if (i == selected) {
					pen = shapeSelPen;
				}
				Point position = GetRatingIconPosition(i, dimension, frameEdgeWidth, margin, spacing);
				DrawShape(g, brush, pen, path, position.X, position.Y);
			}

			frameEdgePen.Dispose();
			frameFillBrush.Dispose();
			shapeOnBrush.Dispose();
			shapeOffBrush.Dispose();
			path.Dispose();
			if (shapeOffPen != null)
				shapeOffPen.Dispose();
			if (shapeOnPen != null)
				shapeOnPen.Dispose();
			if (shapeSelPen != null)
				shapeSelPen.Dispose();
			// Restoring undoes the translation, so the caller's transform is unchanged after the
			// call.
			g.Restore(state);
		}

		/// <summary>
		/// Renders the Recency display.  Parameters define all aspects of the display.
		/// </summary>
		public static void DisplayRecencyCell(
			Graphics g,
			int x,
			int y,
			int dimension,
			int horizMargin,
			int vertMargin,
			double spacing,
			int maxDaysAgo,
			int daysAgo,
			Color gridEdgeColor,
			int gridEdgeWidth,
			Color frameColor,
			int frameWidth,
			Color backgroundColor,
			Color shapeFillColor,
			Color shapeEdgeColor,
			int shapeEdgeWidth) {

			GraphicsState state;
			int width;
			int height;

			state = g.Save();
			g.TranslateTransform(x, y);

			int diameter = dimension;

			// Create pens and brushes we'll need for rendering the display
			Pen framePen = new Pen(frameColor, frameWidth);
			Brush backgroundBrush = new SolidBrush(backgroundColor);

			// Calculate overall dimensions of the display
			width = (int) ((frameWidth + horizMargin) * 2 + spacing * maxDaysAgo + 1);
			// Half the grid line width is reserved above and below so the line and the pointer fit
			// inside the frame.
			height = (frameWidth + vertMargin + gridEdgeWidth / 2) * 2 + diameter;

			// Render the frame
			g.FillRectangle(backgroundBrush, 0, 0, width, height);
			if (frameWidth > 0) {
				int offset = frameWidth / 2;
				g.DrawRectangle(framePen, offset, offset, width - frameWidth, height - frameWidth);
			}

			if (gridEdgeWidth > 0) {
				// Create pen used for drawing time line
				Pen timeLinePen = new Pen(gridEdgeColor, gridEdgeWidth);

				// Draw time line
				Point fromTopLeft = GetRecencyIconPosition(0, dimension, maxDaysAgo, frameWidth, horizMargin, vertMargin, gridEdgeWidth, spacing);
				// Both ends share the same y, so the time line is horizontal from daysAgo 0 on the
				// right to maxDaysAgo on the left.
				Point toBottomRight = GetRecencyIconPosition(maxDaysAgo, dimension, maxDaysAgo, frameWidth, horizMargin, vertMargin, gridEdgeWidth, spacing);
				g.DrawLine(timeLinePen, fromTopLeft, toBottomRight);
				timeLinePen.Dispose();
			}

			// Each tick is drawn twice: a 3-pixel stroke in the background color clears a band
			// through the time line, then a 1-pixel grid-colored stroke goes in its middle so the
			// tick stands out.
			Pen backLine = new Pen(backgroundBrush, 3);
			Pen syncLine = new Pen(gridEdgeColor, 1);

			// Ticks fall every 7 days counted from daysAgo 0 at the right end. These ticks are
			// drawn even when gridEdgeWidth is 0.
			for (int i = 0; i <= maxDaysAgo; i += 7) {
				Point position = GetRecencyIconPosition(i, dimension, maxDaysAgo, frameWidth, horizMargin, vertMargin, gridEdgeWidth, spacing);

				// The tick reaches one pixel beyond half the line width on each side;
				// gridEdgeWidth 3 gives halfDim 2, so the tick spans y - 2 to y + 2.
				int halfDim = (int) (gridEdgeWidth / 2.0 + 1);
				Point p1 = new Point(position.X, position.Y + halfDim);
				Point p2 = new Point(position.X, position.Y - halfDim);
				g.DrawLine(backLine, p1, p2);
				g.DrawLine(syncLine, p1, p2);
			}

			// create pens and brushes we'll need for rendering the day indicator
			Brush shapeBrush = new SolidBrush(shapeFillColor);
			Pen shapePen = null;
			if (shapeEdgeWidth > 0)
				shapePen = new Pen(shapeEdgeColor, shapeEdgeWidth);

			// Render a day indicator
			GraphicsPath dayIndicator = GenerateDayIndicator(dimension);
			// daysAgo is clamped inside GetRecencyIconPosition, so out-of-range values pin the
			// pointer to either end.
			Point dayPosition = GetRecencyIconPosition(daysAgo, dimension, maxDaysAgo, frameWidth, horizMargin, vertMargin, gridEdgeWidth, spacing);
			DrawShape(g, shapeBrush, shapePen, dayIndicator, dayPosition.X, dayPosition.Y);

			framePen.Dispose();
			backgroundBrush.Dispose();
			backLine.Dispose();
			syncLine.Dispose();
			shapeBrush.Dispose();
			if (shapePen != null)
				shapePen.Dispose();
			dayIndicator.Dispose();

			g.Restore(state);
		}

		/// <summary>
		/// Renders the MostUsed display.  Parameters define all aspects of the display.
		/// </summary>
		public static void DisplayMostUsedCell(
			Graphics g,
			int x,
			int y,
			int dimension,
			int horizMargin,
			int vertMargin,
			double spacing,
			double minScore,
			double maxScore,
			double score,
			Color gridEdgeColor,
			int gridEdgeWidth,
			Color frameColor,
			int frameWidth,
			Color backgroundColor,
			Color shapeFillColor,
			Color shapeEdgeColor,
			int shapeEdgeWidth) {
    
			GraphicsState state;
			int width;
			int height;

			state = g.Save();
			g.TranslateTransform(x, y);

			int diameter = dimension;

			// Create pens and brushes we'll need for rendering the display
			Pen framePen = new Pen(frameColor, frameWidth);
			Brush backgroundBrush = new SolidBrush(backgroundColor);

			// Calculate overall dimensions of the display
			width = (int) ((frameWidth + horizMargin) * 2 + spacing * (maxScore - minScore) + 1);
			height = (frameWidth + vertMargin + gridEdgeWidth / 2) * 2 + diameter;

			// Render the frame
			g.FillRectangle(backgroundBrush, 0, 0, width, height);
			if (frameWidth > 0) {
				int offset = frameWidth / 2;
				g.DrawRectangle(framePen, offset, offset, width - frameWidth, height - frameWidth);
			}

			if (gridEdgeWidth > 0) {
				// Create pen used for drawing grid line
				Pen gridLinePen = new Pen(gridEdgeColor, gridEdgeWidth);

				// Draw grid line
				Point fromTopLeft = GetMostUsedIconPosition(minScore, dimension, minScore, maxScore, frameWidth, horizMargin, vertMargin,  gridEdgeWidth, spacing);
				// minScore sits at the left end and maxScore at the right, the reverse of the
				// recency cell.
				Point toBottomRight = GetMostUsedIconPosition(maxScore, dimension, minScore, maxScore, frameWidth, horizMargin, vertMargin, gridEdgeWidth, spacing);
				g.DrawLine(gridLinePen, fromTopLeft, toBottomRight);
				gridLinePen.Dispose();
			}

			// create pens and brushes we'll need for rendering the day indicator
			Brush shapeBrush = new SolidBrush(shapeFillColor);
			Pen shapePen = null;
			if (shapeEdgeWidth > 0)
				shapePen = new Pen(shapeEdgeColor, shapeEdgeWidth);

			// Render the Most-used indicator
			GraphicsPath dayIndicator = GenerateDayIndicator(dimension);
			// The score is clamped to minScore..maxScore inside GetMostUsedIconPosition before it
			// is placed.
			Point dayPosition = GetMostUsedIconPosition(score, dimension, minScore, maxScore, frameWidth, horizMargin, vertMargin, gridEdgeWidth, spacing);
			DrawShape(g, shapeBrush, shapePen, dayIndicator, dayPosition.X, dayPosition.Y);

			framePen.Dispose();
			backgroundBrush.Dispose();
			shapeBrush.Dispose();
			if (shapePen != null)
				shapePen.Dispose();
			dayIndicator.Dispose();

			g.Restore(state);
		}
		#endregion

		#region private routines
		/// <summary>
		/// Draws a shape using the passed fill brush, edge pen, and path.
		/// </summary>
		private static void DrawShape(
			Graphics g,
			Brush brush,
			Pen pen,
			GraphicsPath path,
			int x,
			int y) {

			// The translation makes the path, built around the origin, appear at (x, y), and the
			// saved state is restored so later calls are unaffected. Either brush or pen may be
			// null to skip fill or outline.
			GraphicsState state = g.Save();
			g.TranslateTransform(x, y);
			if (brush != null)										
				g.FillPath(brush, path);
			if (pen != null)
				g.DrawPath(pen, path);
			g.Restore(state);
		}

		/// <summary>
		/// Determines cell position of Recency icon
		/// </summary>
		private static Point GetRecencyIconPosition(
			int i,
			int dimension,
			int maxDaysAgo,
			int frameWidth,
			int horizMargin,
			int vertMargin,
			int gridEdgeWidth,
			double spacing) {

			//	squeeze to limits
			if (i < 0)
				i = 0;
			else if (i > maxDaysAgo)
				i = maxDaysAgo;

			// The index is reversed so that daysAgo 0 lands at the right end. With maxDaysAgo 28,
			// spacing 3, frameWidth 1 and horizMargin 4, daysAgo 0 gives x = 5 + 84 = 89, and
			// daysAgo 28 gives x = 5.
			i = maxDaysAgo - i;

			int x = frameWidth + horizMargin;
			// Adding 0.5 before the int cast rounds to the nearest pixel for non-negative values.
			x += (int) (i * spacing + 0.5);

			// y is the time line's row: below the top frame, margin and half the line width by the
			// full shape height. The pointer's tip sits on the line and its body extends upward.
			int y = frameWidth + vertMargin + gridEdgeWidth / 2 + dimension;

			return new Point(x, y);
		}

		/// <summary>
		/// Determines cell position of Most-used icon
		/// </summary>
		private static Point GetMostUsedIconPosition(
			double score,
			int dimension,
			double minScore,
			double maxScore,
			int frameWidth,
			int horizMargin,
			int vertMargin,
			int gridEdgeWidth,
			double spacing) {

			//	squeeze to limits
			if (score < minScore)
				score = minScore;
			else if (score > maxScore)
				score = maxScore;

			int x = frameWidth + horizMargin;
			// The position is measured from minScore, in steps of spacing, after the score has
			// been clamped to minScore..maxScore.
			x += (int) ((score - minScore) * spacing + 0.5);

			int y = frameWidth + vertMargin + gridEdgeWidth / 2 + dimension;

			return new Point(x, y);
		}

		/// <summary>
		/// Determines cell position of Rating icon
		/// </summary>
		private static Point GetRatingIconPosition(
			int i,
			int dimension,
			int frameEdgeWidth,
			int margin,
			int spacing) {

			// Index 1 maps to the first slot at frameEdgeWidth + margin, and each later index
			// moves one dimension + spacing to the right. The y returned is the top of the star
			// row, matching the band HitTestRatingCell accepts.
			i--;
			int x = frameEdgeWidth + margin;
			if (i > 0)
				x += i * (dimension + spacing);

			int y = frameEdgeWidth + margin;

			return new Point(x, y);
		}

		/// <summary>
		/// Builds a closed triangle with its apex at the origin and its base one unit away, half a
		/// unit wide. The negative y scale flips it so the base lies dimension pixels above the
		/// apex, and the shape is dimension / 2 wide.
		/// </summary>
		private static GraphicsPath GenerateDayIndicator(int dimension) {
      
			PointF[] vertices = {
									new PointF(0, 0),
									new PointF(-.25f, 1),
									new PointF(.25f, 1),
									new PointF(0, 0)
								};        

			GraphicsPath result = new GraphicsPath();
			result.AddLines(vertices);
			Matrix matrix = new Matrix();
			matrix.Scale(dimension, -dimension);
			result.Transform(matrix);
			return result;
		}

		/// <summary>
		/// Unit coordinates are scaled by dimension / 2 with y negated, then shifted by dimension /
		/// 2. Coordinates within -1..1 thus land within 0..dimension in screen orientation; for
		/// example the vertex (0, 1) maps to (dimension / 2, 0), the top center.
		/// </summary>
		private static GraphicsPath GenerateStar(int dimension) {
			PointF[] vertices = {
									new PointF(.2245f, .309f),
									new PointF(0, 1),
									new PointF(-.2245f, .309f),
									new PointF(-.9511f, .309f),
									new PointF(-.3632f, -.118f),
									new PointF(-.5878f, -.809f),
									new PointF(-0, -.3819f),
									new PointF(.5878f, -.809f),
									new PointF(.3632f, -.118f),
									new PointF(.9511f, .309f),
									new PointF(.2245f, .309f)
                                 };
      
			GraphicsPath result = new GraphicsPath();
			result.AddLines(vertices);
			Matrix matrix = new Matrix();
			matrix.Scale(dimension / 2.0f, -dimension / 2.0f);
			matrix.Translate(dimension / 2.0f, dimension / 2.0f, MatrixOrder.Append);
			result.Transform(matrix);
			return result;
		}

		#endregion

		/// <summary>
		/// u and v pick an anchor at fraction u across and v down the rectangle, and the text block
		/// is offset by the same fractions of its measured width and of numLines line heights. That
		/// aligns the block left, center or right and top, middle or bottom, and lineNum then
		/// shifts down whole lines. For rect (0,0,100,40), text 60x10, u = v = 0.5, numLines 2 and
		/// lineNum 1, the result is (20, 20, 60, 10).
		/// </summary>
		public static RectangleF CalcJustifiedTextPosition(
			Graphics g,
			Font f,
			string s,
			RectangleF rect,
			double u,
			double v,
			int lineNum,
			int numLines) {   

			SizeF ext = g.MeasureString(s, f);
			PointF txt = new PointF((float) (ext.Width * u), (float) (ext.Height * numLines * v));
			PointF box = new PointF((float) (rect.Width * u + rect.X), (float) (rect.Height * v + rect.Y));
			// The size is capped to the rectangle, so long text is clipped rather than overflowing
			// it.
			float width = Math.Min(rect.Width, ext.Width);
			float height = Math.Min(rect.Height, ext.Height);

			RectangleF real = new RectangleF(box.X - txt.X, box.Y - txt.Y + ext.Height * lineNum, width, height);
			return real;
		}

		public static void DisplayBoxedTextCell(
			Graphics g,
			Font f,
			Brush b,
			string s,
			Rectangle r,
			Color backgroundColor) {

			// Nothing is drawn for an empty string; s must not be null because Equals is called on
			// it.
			if (!s.Equals("")) {

				int x = r.Left;
				int y = r.Top;
				int w = r.Width;
				int h = r.Height;
				// The box is moved 4 pixels right, then inset 3 pixels on each side through
				// safety.
				x += 4;

				int safety = 6;
				Rectangle trueShape = new Rectangle(x + safety / 2, y + safety / 2, w - safety, h - safety);

				Pen p = new Pen(Color.Gray, 1);
				// The outline starts one pixel up and left of the filled area. The fill is drawn
				// after it, so where they overlap the fill wins.
				Rectangle outerShape = new Rectangle(x + safety / 2 - 1,	y + safety / 2 - 1, w - safety, h - safety);
				g.DrawRectangle(p, outerShape);
				p.Dispose();
				using (SolidBrush fill = new SolidBrush(backgroundColor))
					g.FillRectangle(fill, trueShape);

				StringFormat strformat = new StringFormat();
				// LineLimit shows only whole lines that fit, and EllipsisWord cuts overflow at a
				// word boundary with an ellipsis.
				strformat.FormatFlags = StringFormatFlags.LineLimit;
				strformat.Trimming = StringTrimming.EllipsisWord;
				g.DrawString(s, f, b, trueShape, strformat);
				strformat.Dispose();
			}
		}

		public static void DisplayTextCell(
			Graphics g,
			Font f,
			Brush b,
			string s,
			Rectangle r,
			double u,
			double v,
			int lineNum,
			int numLines) {   

			if (!s.Equals("")) {
				StringFormat strformat = new StringFormat();
				strformat.Trimming = StringTrimming.EllipsisCharacter;
				RectangleF realPosition = CalcJustifiedTextPosition(g, f, s, r, u, v, lineNum, numLines);
				g.DrawString(s, f, b, realPosition,	strformat);
				strformat.Dispose();
			}
		}

		public static void DisplayImageCell(
			Graphics g,
			int x,
			int y,
			int width,
			int height,
			Image image) {

			if (image != null) {
				x += 4;
 
				int safety = 6;
				// The source rectangle starts at the image's top-left and matches the destination
				// size, so the image is drawn unscaled and cropped to fit the inset box.
				Rectangle source = new Rectangle(0, 0, width - safety, height - safety);
				Rectangle trueShape = new Rectangle(x + safety / 2, y + safety / 2, width - safety, height - safety);

				Pen p = new Pen(Color.Gray, 1);
				Rectangle outerShape = new Rectangle(x + safety / 2 - 1,	y + safety / 2 - 1, width - safety, height - safety);
				g.DrawRectangle(p, outerShape);
				p.Dispose();

				g.DrawImage(image, trueShape, source, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Looks through the windows gathered for browserHandle and captures the first one whose
		/// class name is "Shell DocObject View". Any exception, or no match, yields null.
		/// </summary>
		public static Image GetImageFromBrowser(IntPtr browserHandle) {
			try {
				EnumWindows enWindows = new EnumWindows();
				enWindows.GetWindows(browserHandle);
				foreach (EnumWindowsItem item in enWindows.Items) {
					if (item.ClassName.Equals("Shell DocObject View")) {
						Rectangle rect = item.Rect;
						Point pt = new Point(rect.X,rect.Y);
						// The item's rectangle is treated as screen coordinates and converted to
						// browserHandle's client coordinates, which ScrapeImage copies from.
						ScreenToClient(browserHandle.ToInt32(), ref pt);
						rect.X=pt.X;
						rect.Y=pt.Y;
						Image image = ScrapeImage(browserHandle, rect);
						// Captures wider than 200 pixels are reduced to width 200 with the aspect
						// ratio kept, so 800x600 becomes 200x150. The full-size bitmap is disposed
						// once the thumbnail exists.
						if (image.Size.Width > 200) {
							int w1 = 200;
							int h1 = (int) ((((double) image.Size.Height) / image.Size.Width) * w1);
							Image.GetThumbnailImageAbort dummyCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
							Image fullSize = image;
							image = image.GetThumbnailImage(w1, h1, dummyCallBack, IntPtr.Zero);
							fullSize.Dispose();
						}
						return image;
					}
				}
			} catch (Exception) {
			}
			return null;
		}

		/// <summary>
		/// GetThumbnailImage needs an abort callback; returning false never asks it to stop.
		/// </summary>
		public static bool ThumbnailCallback() { return false; }

		/// <summary>
		/// Copies area from the window's device context into a new bitmap owned by the caller. Both
		/// HDCs are released before their Graphics objects are disposed, as GetHdc requires.
		/// </summary>
		private static Image ScrapeImage(IntPtr browserHandle, Rectangle area) {
			Graphics gfxSrc = Graphics.FromHwnd(browserHandle);
			IntPtr dcSrc = gfxSrc.GetHdc();
			Image image = new Bitmap(area.Width, area.Height);
			Graphics gfxDest = Graphics.FromImage(image);
			IntPtr dcDest = gfxDest.GetHdc();
			GraphicsUtil.BitBlt(dcDest, 0, 0, area.Width, area.Height, dcSrc, area.X, area.Y, 0x00cc0020);
			gfxSrc.ReleaseHdc(dcSrc);
			gfxDest.ReleaseHdc(dcDest);
			gfxSrc.Dispose();
			gfxDest.Dispose();
			return image;
		}

		[DllImport("gdi32.dll")]
		private static extern bool BitBlt(
			IntPtr hdcDest,
			int nXDest, int nYDest,
			int nWidth, int nHeight,
			IntPtr hdcSrc,
			int nXSrc, int nYSrc,
			int dwRop
		);
	}
}
