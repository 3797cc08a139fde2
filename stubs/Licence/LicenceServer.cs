// Stand-in for the maker's licence server, which checked the registration keys typed into
// RegistrationForm. It refuses every key: this copy stays a trial. Compiled into CustomControls.dll.
namespace CustomControls
{
	internal class LicenceServer
	{
		/// <summary>Whether the key registers this copy: never.</summary>
		public static bool Accepts(string key)
		{
			return false;
		}
	}
}
