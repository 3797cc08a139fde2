/*
 * Maps Doc objects to the pc_Doc table with static load, list and write operations that build SQL
 * text and run it on the connection's Database. List, Insert and Update leave out the image and
 * search columns, which are read and written one at a time by id through separate calls, so a
 * listed Doc never carries them. Every write requires an open transaction. Insert, Update, Delete
 * and Clear raise static before- and after-events around execution, while UpdateImage and
 * UpdateSearch raise none.
 */
using System;
using MiveLinDomain.Database;
using System.Collections;
using System.Text;
using System.Drawing;

namespace MiveLinDomain
{
	public class DocPeerBase
	{
		public DocPeerBase()
		{
		}
		
		/// <summary>
		/// Static events shared by all callers; each is raised only when it has subscribers.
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
		/// Returns null for no row and the single Doc for one row; a duplicated id throws rather
		/// than picking one.
		/// </summary>
		public static Doc Load(Connection connection, long id)
		{
			IList objs = List(connection, "where id=" + id);
			if(objs.Count > 1)
			{
				throw new Exception("DocPeerBase.Load: id " + id + " is not unique!");
			}
			else if(objs.Count == 0)
			{
				return null;
			}
			else
			{
				return (Doc) objs[0];
			}
		}
		
		/// <summary>
		/// Reads just the image column for one id: null when no row exists, else whatever
		/// ConvertTool.to_Image makes of the stored value; duplicates throw.
		/// </summary>
		public static Image LoadImage(Connection connection, long id)
		{
			string sql = "select image from pc_Doc where id=" + id + ";";
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			int count = result.getNumRows();
			if(count > 1)
			{
				throw new Exception("DocPeerBase.LoadImage: id " + id + " is not unique!");
			}
			else if(count == 0)
			{
				return null;
			}
			else
			{
				return ConvertTool.to_Image(result.getImage(0, 0));
			}
		}
		
		/// <summary>
		/// Rewrites only the image column and raises no Updating or Updated event, so listeners are
		/// not told of image changes.
		/// </summary>
		public static void UpdateImage(Connection connection, long id, Image val)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DocPeerBase.UpdateImage called outside transaction");
			}
			
			StringBuilder sql = new StringBuilder("update pc_Doc set ");
			
			// image
			sql.Append("image=" + ConvertTool.toDatabase(val) + " ");
			
			// The id is appended as is and selects the single row whose image changes.
			sql.Append("where id=" + id + ";");
			
			connection.Database.execute(sql.ToString());
		}
		
		/// <summary>
		/// Same pattern as LoadImage for the search text: null for a missing row, an exception for
		/// a duplicated id.
		/// </summary>
		public static string LoadSearch(Connection connection, long id)
		{
			string sql = "select search from pc_Doc where id=" + id + ";";
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			int count = result.getNumRows();
			if(count > 1)
			{
				throw new Exception("DocPeerBase.LoadSearch: id " + id + " is not unique!");
			}
			else if(count == 0)
			{
				return null;
			}
			else
			{
				return ConvertTool.to_String(result.getString(0, 0));
			}
		}

		/// <summary>
		/// Insert and Update never name the search column, so this is the only way the shown code
		/// stores search text; like the others it needs an open transaction and raises no events.
		/// </summary>
		public static void UpdateSearch(Connection connection, long id, string val)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DocPeerBase.UpdateSearch called outside transaction");
			}
			
			StringBuilder sql = new StringBuilder("update pc_Doc set ");
			
			// search
			sql.Append("search=" + ConvertTool.toDatabase(val) + " ");
			
			sql.Append("where id=" + id + ";");
			
			connection.Database.execute(sql.ToString());
		}
		
		public static void Insert(Connection connection, DocBase obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DocPeerBase.Insert called outside transaction");
			}
			
			// The column list omits image and search; a new row gets neither from this statement.
			StringBuilder sql = new StringBuilder("insert into pc_Doc (id, name, description, uri, lastUsed, timesUsed, rank, tag, note, status) values (");
			
			// id
			obj.Id = connection.generateId();
			sql.Append(ConvertTool.toDatabase(obj.Id) + ",");
			
			// name
			sql.Append(ConvertTool.toDatabase(obj.Name) + ",");
			
			// description
			sql.Append(ConvertTool.toDatabase(obj.Description) + ",");
			
			// uri
			sql.Append(ConvertTool.toDatabase(obj.Uri) + ",");
			
			// lastUsed
			sql.Append(ConvertTool.toDatabase(obj.LastUsed) + ",");
			
			// timesUsed
			sql.Append(ConvertTool.toDatabase(obj.TimesUsed) + ",");
			
			// rank
			sql.Append(ConvertTool.toDatabase(obj.Rank) + ",");
			
			// tag
			sql.Append(ConvertTool.toDatabase(obj.Tag) + ",");
			
			// note
			sql.Append(ConvertTool.toDatabase(obj.Note) + ",");
			
			// status
			sql.Append(ConvertTool.toDatabase(obj.Status) + ");");
			
			// Inserting runs after the id is assigned but before the row exists; if execute
			// throws, Inserted is never raised.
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
		
		public static void Update(Connection connection, DocBase obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DocPeerBase.Update called outside transaction");
			}
			
			// Rewrites every listed column except id from obj; image and search are left as stored
			// because they are not named.
			StringBuilder sql = new StringBuilder("update pc_Doc set ");
			
			// name
			sql.Append("name=" + ConvertTool.toDatabase(obj.Name) + ",");
			
			// description
			sql.Append("description=" + ConvertTool.toDatabase(obj.Description) + ",");
			
			// uri
			sql.Append("uri=" + ConvertTool.toDatabase(obj.Uri) + ",");
			
			// lastUsed
			sql.Append("lastUsed=" + ConvertTool.toDatabase(obj.LastUsed) + ",");
			
			// timesUsed
			sql.Append("timesUsed=" + ConvertTool.toDatabase(obj.TimesUsed) + ",");
			
			// rank
			sql.Append("rank=" + ConvertTool.toDatabase(obj.Rank) + ",");
			
			// tag
			sql.Append("tag=" + ConvertTool.toDatabase(obj.Tag) + ",");
			
			// note
			sql.Append("note=" + ConvertTool.toDatabase(obj.Note) + ",");
			
			// status
			sql.Append("status=" + ConvertTool.toDatabase(obj.Status) + " ");
			
			// obj.Id is appended as is and limits the update to that row.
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
		
		public static void Delete(Connection connection, DocBase obj)
		{
			if(connection.TransactionCount == 0)
			{
				throw new Exception("DocPeerBase.Delete called outside transaction");
			}
			// Only obj.Id is used to pick the row; its other fields are ignored.
			string sql = "delete from pc_Doc where id=" + ConvertTool.toDatabase(obj.Id);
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
				throw new Exception("DocPeerBase.Clear called outside transaction");
			}
			
			// Deletes every row, including their image and search values; Clearing and Cleared
			// carry no arguments.
			string sql = "delete from pc_Doc;";
			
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
		
		public static IList List(Connection connection, string where)
		{
			
			// The where text is appended verbatim, so an empty string lists all rows; image and
			// search are not selected. Reads go by column index, so this list and the getX indexes
			// below must keep the same order.
			string sql = "select id, name, description, uri, lastUsed, timesUsed, rank, tag, note, status from pc_Doc " + where + ";";
			ResultTrap result = new ResultTrap(connection.Database);
			result.execute(sql);
			int count = result.getNumRows();
			IList objs = new System.Collections.ArrayList(count);
			for(int index = 0; index < count; ++index)
			{
				// Built as Doc so that Load can cast the items.
				DocBase obj = new Doc();
				obj.Id = ConvertTool.to_long(result.getLong(index, 0));
				obj.Name = ConvertTool.to_String(result.getString(index, 1));
				obj.Description = ConvertTool.to_String(result.getString(index, 2));
				obj.Uri = ConvertTool.to_String(result.getString(index, 3));
				obj.LastUsed = ConvertTool.to_DateTime(result.getDateTime(index, 4));
				// Each getter matches the field type: getDouble for TimesUsed, getInteger for
				// Rank.
				obj.TimesUsed = ConvertTool.to_double(result.getDouble(index, 5));
				obj.Rank = ConvertTool.to_int(result.getInteger(index, 6));
				obj.Tag = ConvertTool.to_String(result.getString(index, 7));
				obj.Note = ConvertTool.to_String(result.getString(index, 8));
				obj.Status = ConvertTool.to_String(result.getString(index, 9));
				objs.Add(obj);
			}
			return objs;
		}
		
		public static IList ListIds(Connection connection, string where)
		{
			
			// Fetches only ids; the list holds the boxed values returned by getLong without a
			// ConvertTool step.
			string sql = "select id from pc_Doc " + where + ";";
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
