/*
 * Adds delivery queries on top of DeliveryPeerBase: finding one delivery by its exact time,
 * listing the newest recipients of a package, and fetching the latest non-empty message across
 * several packages. The time lookup goes through List; the other two run their own SQL through
 * ResultTrap and read columns by position.
 */
using System;
using MiveLinDomain.Database;
using System.Collections;
using System.Text;
using MiveLinDomain;

namespace MiveLinDomain
{
	public class DeliveryPeer : DeliveryPeerBase
	{
		public static Delivery LoadByTime(Connection connection, DateTime time)
		{
			// If several deliveries share the time, only the first row is returned, and with no
			// order by the database decides which one that is.
			IList objs = DeliveryPeerBase.List(connection, "where time=" + ConvertTool.toDatabase(time));
			if(objs.Count > 0)
			{
				return (Delivery) objs[0];
			}
			else
			{
				return null;
			}
		}
		
		/*
		 * Returns last {limit} deliveries for the contacts of the package. Each delivery is an array
		 * [dateTimeString, contactName].
		 */
		public static IList ListRecipientsByPackageId(Connection connection, long id, int limit)
		{
			string sql = "select d.time, c.displayName from pc_Delivery d, pc_Contact c where d.package="
				+ id + " and d.contact=c.id order by d.time desc limit " + limit; 
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			int count = result.getNumRows();
			IList objs = new ArrayList(count);
			for(int index = 0; index < count; ++index)
			{
				// Each row becomes a two-element array: the time cut to a short date, so the time
				// of day is lost, and the contact's display name.
				string[] recipient = new string[2] { result.getDateTime(index, 0).ToShortDateString(),
					result.getString(index, 1) };
				objs.Add(recipient);
			}
			return objs;
		}
		
		public static string GetLastMessageForPackageIds(Connection connection, IList packages)
		{
			StringBuilder sb = new StringBuilder();
			int i = 0;
			// Each item must be a boxed long, since the loop casts every one; ids 3, 7, 9 give
			// "3,7,9", as the counter keeps a comma off the last item.
			foreach(long package in packages)
			{
				sb.Append(package);
				if (++i < packages.Count) { sb.Append(","); }
			}
			string sql = "select message from pc_Delivery where message != '' and package in (" +
				sb.ToString() + ") order by time desc limit 1";
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			// Because of limit 1 there is at most one row; no matching message gives null.
			if (result.getNumRows() == 1)
			{
				return result.getString(0, 0);
			}
			return null;
		}
	}
}
