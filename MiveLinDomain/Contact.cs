/*
 * Holds one contact's id, display name, email address and last-sent time in plain properties;
 * ContactPeerBase reads and writes these values as pc_Contact rows.
 */
using System;

namespace MiveLinDomain
{
	/// <summary>
	/// A pc_Contact row: someone packages were mailed to.
	/// </summary>
	public class Contact
	{
		protected long id;
		protected string displayName;
		protected string email;
		protected DateTime lastSent;

		public long Id
		{
			get { return id; }
			set { id = value; }
		}

		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		public string Email
		{
			get { return email; }
			set { email = value; }
		}

		/// <summary>
		/// Holds DateTime.MinValue for a contact read back from a row whose lastSent column is
		/// empty.
		/// </summary>
		public DateTime LastSent
		{
			get { return lastSent; }
			set { lastSent = value; }
		}
	}
}
