using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace MiveLinDomain.Database
{
	/// <summary>
	/// Turns values into SQL literals and stored text back into values. Dates are stored as
	/// DateTool text, images as base64 text of their PNG bytes; SQL NULL reads back as "".
	/// </summary>
	public class ConvertTool
	{
		public static string toDatabase(long val) { return val.ToString(CultureInfo.InvariantCulture); }
		public static string toDatabase(int val) { return val.ToString(CultureInfo.InvariantCulture); }
		public static string toDatabase(double val) { return val.ToString("R", CultureInfo.InvariantCulture); }
		public static string toDatabase(DateTime val) { return toDatabase(toString(val)); }
		public static string toDatabase(Image val) { return val == null ? "NULL" : toDatabase(toString(val)); }

		public static string toDatabase(string val)
		{
			return val == null ? "NULL" : "'" + val.Replace("'", "''") + "'";
		}

		public static string toString(DateTime val) { return DateTool.format(val); }

		public static string toString(Image val)
		{
			MemoryStream stream = new MemoryStream();
			val.Save(stream, ImageFormat.Png);
			return Convert.ToBase64String(stream.ToArray());
		}

		public static long to_long(long val) { return val; }
		public static int to_int(int val) { return val; }
		public static double to_double(double val) { return val; }
		public static string to_String(string val) { return val == null ? "" : val; }
		public static DateTime to_DateTime(DateTime val) { return val; }
		public static DateTime to_DateTime(string val) { return DateTool.parse(val); }

		/// <summary>The image of the stored text, or null where there is none.</summary>
		public static Image to_Image(string val)
		{
			if (val == null || val.Length == 0) return null;
			return Image.FromStream(new MemoryStream(Convert.FromBase64String(val)));
		}
	}
}
