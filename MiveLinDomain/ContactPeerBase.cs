/*
 * Maps Contact objects to pc_Contact rows: Insert and Update each write one object through ?
 * parameters, and List builds new Contact objects from the rows a query returns. Insert and Update
 * throw unless the caller has already begun a transaction on the connection, while List needs
 * none. Dates are stored as DateTool text.
 */
using System;
using System.Collections;
using MiveLinDomain.Database;

namespace MiveLinDomain
{
	/// <summary>
	/// Data access for pc_Contact. Writes need an open transaction, as in the other peers.
	/// </summary>
	public class ContactPeerBase
	{
		public static void Insert(Connection connection, Contact obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("ContactPeerBase.Insert called outside transaction");
			}
			// generateId nests inside the caller's transaction, so the new id is committed only
			// with the caller's outer commit; it is set on obj before the insert, so the caller
			// can read it afterwards.
			obj.Id = connection.generateId();
			new ResultTrap(connection.Database).execute(
				"insert into pc_Contact (id, displayName, email, lastSent) values (?, ?, ?, ?)",
				obj.Id, obj.DisplayName, obj.Email, ConvertTool.toString(obj.LastSent));
		}

		public static void Update(Connection connection, Contact obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("ContactPeerBase.Update called outside transaction");
			}
			new ResultTrap(connection.Database).execute(
				"update pc_Contact set displayName=?, email=?, lastSent=? where id=?",
				obj.DisplayName, obj.Email, ConvertTool.toString(obj.LastSent), obj.Id);
		}

		/// <summary>
		/// The where text is appended as given; its ? parameters take the values.
		/// </summary>
		public static IList List(Connection connection, string where, params object[] values)
		{
			ResultTrap result = new ResultTrap(connection.Database);
			// where follows the column list after a space, so it must begin with a clause such as
			// "where" or "order by"; an empty string lists every row.
			result.execute("select id, displayName, email, lastSent from pc_Contact " + where, values);
			int count = result.getNumRows();
			IList objs = new ArrayList(count);
			for(int index = 0; index < count; ++index)
			{
				Contact obj = new Contact();
				obj.Id = result.getLong(index, 0);
				// to_String turns SQL NULL into "", so a contact read back never has a null name
				// or email, even if it was inserted with null.
				obj.DisplayName = ConvertTool.to_String(result.getString(index, 1));
				obj.Email = ConvertTool.to_String(result.getString(index, 2));
				obj.LastSent = result.getDateTime(index, 3);
				objs.Add(obj);
			}
			return objs;
		}
	}
}
