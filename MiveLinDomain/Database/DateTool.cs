using System;
using System.Globalization;

namespace MiveLinDomain.Database
{
	/// <summary>
	/// The text form of dates in the database and in export files: yyyy-MM-ddTHH:mm:ss.
	/// </summary>
	public class DateTool
	{
		const string FORMAT = "yyyy-MM-dd'T'HH:mm:ss";

		public static string format(DateTime date)
		{
			return date.ToString(FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime parse(string text)
		{
			return DateTime.ParseExact(text, FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
