/*
 * Gives four cell classes the same SetBounds, which replaces the stored rectangle with the given
 * position and size in one step.
 */
using System.Drawing;

namespace CustomControls
{
	public partial class RatingThing
	{
		/// <summary>
		/// Values are stored as given, with no check on zero or negative sizes.
		/// </summary>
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
}
