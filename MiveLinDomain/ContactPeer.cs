using System.Collections;
using MiveLinDomain.Database;

namespace MiveLinDomain
{
	public class ContactPeer : ContactPeerBase
	{
		/// <summary>
		/// The first contact with that display name, or null.
		/// </summary>
		public static Contact LoadByDisplayName(Connection connection, string displayName)
		{
			IList objs = List(connection, "where displayName=?", displayName);
			return objs.Count > 0 ? (Contact) objs[0] : null;
		}
	}
}
