/*
 * Maps Delivery objects to the pc_Delivery table through static load, list and write operations
 * that build SQL text and run it on the connection's Database. List is the one row reader; Load,
 * and LoadByTime in DeliveryPeer, filter through it by passing a where clause. Insert, Update,
 * Delete and Clear refuse to run unless the connection has an open transaction. Each of them
 * raises a before-event, executes, then raises an after-event. The events are static, so
 * subscribers see changes made through every connection.
 */
using System;
using MiveLinDomain.Database;
using System.Collections;
using System.Text;
using MiveLinDomain;

namespace MiveLinDomain
{
	public class DeliveryPeerBase
	{
		public DeliveryPeerBase()
		{
		}
		
		/// <summary>
		/// Events are raised only when they have subscribers, since every raise is guarded by a
		/// null check.
		/// </summary>
		public static event ClearingEventHandler Clearing;
		public static event ClearedEventHandler Cleared;
		
		public static event InsertingEventHandler Inserting;
		public static event InsertedEventHandler Inserted;
		
		public static event UpdatingEventHandler Updating;
		public static event UpdatedEventHandler Updated;
		
		public static event DeletingEventHandler Deleting;
		public static event DeletedEventHandler Deleted;
		
		/// <summary>
		/// Returns null when no row has the id and the single Delivery when one does; more than one
		/// matching row throws instead of picking one.
		/// </summary>
		public static Delivery Load(Connection connection, long id)
		{
			IList objs = List(connection, "where id=" + id);
			if(objs.Count > 1)
			{
				throw new Exception("DeliveryPeerBase.Load: id " + id + " is not unique!");
			}
			else if(objs.Count == 0)
			{
				return null;
			}
			else
			{
				return (Delivery) objs[0];
			}
		}
		
		public static void Insert(Connection connection, DeliveryBase obj)
		{
			// A TransactionCount of zero means no open transaction; the write is rejected before
			// any SQL is built or any event raised.
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DeliveryPeerBase.Insert called outside transaction");
			}
			
			StringBuilder sql = new StringBuilder("insert into pc_Delivery (id, package, contact, subject, message, style, time) values (");
			
			// id
			obj.Id = connection.generateId();
			sql.Append(ConvertTool.toDatabase(obj.Id) + ",");
			
			// package
			sql.Append(ConvertTool.toDatabase(obj.Package) + ",");
			
			// contact
			sql.Append(ConvertTool.toDatabase(obj.Contact) + ",");
			
			// subject
			sql.Append(ConvertTool.toDatabase(obj.Subject) + ",");
			
			// message
			sql.Append(ConvertTool.toDatabase(obj.Message) + ",");
			
			// style
			sql.Append(ConvertTool.toDatabase(obj.Style) + ",");
			
			// time
			sql.Append(ConvertTool.toDatabase(obj.Time) + ");");
			
			// Inserting sees obj with its new id before the row exists; if execute throws,
			// Inserted is not raised.
			if(Inserting != null)
			{
				Inserting(new ChangeEventArgs(ChangeAction.Inserting, obj));
			}
			
			connection.Database.execute(sql.ToString());
			
			if(Inserted != null)
			{
				Inserted(new ChangeEventArgs(ChangeAction.Inserted, obj));
			}
		}
		
		public static void Update(Connection connection, DeliveryBase obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DeliveryPeerBase.Update called outside transaction");
			}
			
			// Every column except id is rewritten from obj's current values, so fields left unset
			// on obj overwrite the stored ones.
			StringBuilder sql = new StringBuilder("update pc_Delivery set ");
			
			// package
			sql.Append("package=" + ConvertTool.toDatabase(obj.Package) + ",");
			
			// contact
			sql.Append("contact=" + ConvertTool.toDatabase(obj.Contact) + ",");
			
			// subject
			sql.Append("subject=" + ConvertTool.toDatabase(obj.Subject) + ",");
			
			// message
			sql.Append("message=" + ConvertTool.toDatabase(obj.Message) + ",");
			
			// style
			sql.Append("style=" + ConvertTool.toDatabase(obj.Style) + ",");
			
			// time
			sql.Append("time=" + ConvertTool.toDatabase(obj.Time) + " ");
			
			// obj.Id is appended as is, not through ConvertTool, and picks the one row to change.
			sql.Append("where id=" + obj.Id + ";");
			
			if(Updating != null)
			{
				Updating(new ChangeEventArgs(ChangeAction.Updating, obj));
			}
			
			connection.Database.execute(sql.ToString());
			
			if(Updated != null)
			{
				Updated(new ChangeEventArgs(ChangeAction.Updated, obj));
			}
		}
		
		public static void Delete(Connection connection, DeliveryBase obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DeliveryPeerBase.Delete called outside transaction");
			}
			// Only obj.Id is used; the object's other fields play no part in the delete.
			string sql = "delete from pc_Delivery where id=" + ConvertTool.toDatabase(obj.Id);
			if(Deleting != null)
			{
				Deleting(new ChangeEventArgs(ChangeAction.Deleting, obj));
			}
			connection.Database.execute(sql);
			if(Deleted != null)
			{
				Deleted(new ChangeEventArgs(ChangeAction.Deleted, obj));
			}
		}
		
		public static void Clear(Connection connection)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DeliveryPeerBase.Clear called outside transaction");
			}
			
			// Removes every row of the table; Clearing and Cleared take no arguments, unlike the
			// per-object events.
			string sql = "delete from pc_Delivery;";
			
			if(Clearing != null)
			{
				Clearing();
			}
			
			connection.Database.execute(sql);
			
			if(Cleared != null)
			{
				Cleared();
			}
		}
		
		/// <summary>
		/// The where text is appended verbatim after the table name, so it may be empty to read all
		/// rows or carry a where clause or order by. Columns are read by index, so the select list
		/// and the getX indexes below must stay in the same order.
		/// </summary>
		public static IList List(Connection connection, string where)
		{
			
			string sql = "select id, package, contact, subject, message, style, time from pc_Delivery " + where + ";";
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			int count = result.getNumRows();
			IList objs = new System.Collections.ArrayList(count);
			for(int index = 0; index < count; ++index)
			{
				// Rows are built as Delivery, not DeliveryBase, so Load and LoadByTime can cast
				// the list items to Delivery.
				DeliveryBase obj = new Delivery();
				obj.Id = ConvertTool.to_long(result.getLong(index, 0));
				obj.Package = ConvertTool.to_long(result.getLong(index, 1));
				obj.Contact = ConvertTool.to_long(result.getLong(index, 2));
				obj.Subject = ConvertTool.to_String(result.getString(index, 3));
				obj.Message = ConvertTool.to_String(result.getString(index, 4));
				obj.Style = ConvertTool.to_String(result.getString(index, 5));
				obj.Time = ConvertTool.to_DateTime(result.getDateTime(index, 6));
				objs.Add(obj);
			}
			return objs;
		}
		
		/// <summary>
		/// Fetches only the id column; the list holds the boxed values returned by getLong, with no
		/// ConvertTool step.
		/// </summary>
		public static IList ListIds(Connection connection, string where)
		{
			
			string sql = "select id from pc_Delivery " + where + ";";
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			int count = result.getNumRows();
			IList objs = new System.Collections.ArrayList(count);
			for(int index = 0; index < count; ++index)
			{
				objs.Add(result.getLong(index, 0));
			}
			return objs;
		}
	}
}
