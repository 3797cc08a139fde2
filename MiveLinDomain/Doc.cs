/*
 * Adds four status text values to the Doc entity whose fields DocBase holds.
 */
namespace MiveLinDomain
{
	public class Doc : DocBase
	{
		public static string STATUS_NONE = "None";
		public static string STATUS_OK = "OK";
		public static string STATUS_TIMED_OUT = "Timed out";
		public static string STATUS_NOT_FOUND = "Not found";
	}
}
