using System;
using System.Collections;
using System.Text;

using MiveLinDomain.Database;

namespace MiveLinDomain
{
	/**
	* This is the peer class for the pc_Property database connection. The class is base to the PropertyPeer class.
	* This base peer class may be modified by a code generator.
	*/
	public class PropertyPeerBase
	{
    	public static event ClearingEventHandler Clearing;
		public static event ClearedEventHandler Cleared;

		public static event InsertingEventHandler Inserting;
		public static event InsertedEventHandler Inserted;

		public static event UpdatingEventHandler Updating;
		public static event UpdatedEventHandler Updated;

		public static event DeletingEventHandler Deleting;
		public static event DeletedEventHandler Deleted;

		/// <sig>MiveLinDomain.Property (Connection, long)</sig> Returns a database value instance as a single.
		public static Property Load( Connection connection, long id )
		{
			// The id goes straight into the where clause; more than one row is treated as corrupt
			// data, none as a missing row.
			IList results = List( connection, "where id=" + id );
			if (results.Count > 1) { throw new Exception( "PropertyPeerBase.Load: id " + id + " is not unique!" ); }
			if (results.Count == 0) { return null; }
			return (Property)results[0];
		}

		/// <sig>void (Connection, PropertyBase)</sig> Writes a database value instance into the database as a new instance.
		public static void Insert( Connection connection, PropertyBase obj )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "PropertyPeerBase.Insert called outside transaction" );
			}

			StringBuilder sb = new StringBuilder( "insert into pc_Property (id, name, val) values (" );
			// The id comes from the connection and is written back into obj before the SQL is
			// built, so Inserting listeners already see the new id.
			obj.Id = connection.generateId();
			sb.Append( ConvertTool.toDatabase( obj.Id ) + "," );
			sb.Append( ConvertTool.toDatabase( obj.Name ) + "," );
			sb.Append( ConvertTool.toDatabase( obj.Val ) + ");" );

			// raise event
			if ( Inserting != null )
			{
				Inserting( new ChangeEventArgs( ChangeAction.Inserting, obj ));
			}

			connection.Database.execute( sb.ToString() );

			// raise event
			if ( Inserted != null )
			{
				Inserted( new ChangeEventArgs( ChangeAction.Inserted, obj ));
			}
		}

		/// <sig>void (Connection, PropertyBase)</sig> Updates a database value.
		public static void Update( Connection connection, PropertyBase obj )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "PropertyPeerBase.Update called outside transaction" );
			}

			StringBuilder sb = new StringBuilder( "update pc_Property set " );
			sb.Append( "name=" + ConvertTool.toDatabase( obj.Name ) + "," );
			sb.Append( "val=" + ConvertTool.toDatabase( obj.Val ) + " " );
			// Only name and val change; the row is matched by the id the object already carries.
			sb.Append( "where id=" + obj.Id + ";" );

			// raise event
			if ( Updating != null )
			{
				Updating( new ChangeEventArgs( ChangeAction.Updating, obj ));
			}

			connection.Database.execute( sb.ToString() );

			// raise event
			if ( Updated != null )
			{
				Updated( new ChangeEventArgs( ChangeAction.Updated, obj ));
			}
		}

		/// <sig>void (Connection, PropertyBase)</sig> Deletes a database value.
		public static void Delete( Connection connection, PropertyBase obj )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "PropertyPeerBase.Delete called outside transaction" );
			}

			string sql = "delete from pc_Property where id=" + ConvertTool.toDatabase( obj.Id );

			// raise event
			if ( Deleting != null )
			{
				Deleting( new ChangeEventArgs( ChangeAction.Deleting, obj ));
			}

			connection.Database.execute( sql );

			// raise event
			if ( Deleted != null )
			{
				Deleted( new ChangeEventArgs( ChangeAction.Deleted, obj ));
			}
		}

		/// <sig>void (Connection)</sig> Clears all database values. UNSAFE.
		public static void Clear( Connection connection )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "PropertyPeerBase.Clear called outside transaction" );
			}

			// Deletes every row in pc_Property; Clearing and Cleared listeners get no arguments.
			string sql = "delete from pc_Property;";
		
			// raise event
			if ( Clearing != null )
			{
				Clearing();
			}

			connection.Database.execute( sql );

			// raise event
			if ( Cleared != null )
			{
				Cleared();
			}
		}

		/// <sig>IList (Connection, string)</sig> Returns a list of database values.
		public static IList List( Connection connection, string where )
		{
			// The where text is appended as raw SQL and must include its own "where" keyword, or
			// be empty to list all rows.
			string sql = "select id, name, val from pc_Property " + where + ";";

			ResultTrap rt = new ResultTrap( connection.Database );
			rt.execute( sql );
			int n = rt.getNumRows();
			ArrayList results = new ArrayList( n );
			for ( int i=0; i<n; i++ )
			{
				PropertyBase obj = new Property();
				obj.Id = ConvertTool.to_long( rt.getLong( i, 0 ) );
				obj.Name = ConvertTool.to_String( rt.getString( i, 1 ) );
				obj.Val = ConvertTool.to_String( rt.getString( i, 2 ) );
				results.Add( obj );
			}

			return results;
		}

		/// <sig>IList (Connection, string)</sig> Returns a list of database ids.
		public static IList ListIds( Connection connection, string where )
		{
			string sql = "select id from pc_Property " + where + ";";

			ResultTrap rt = new ResultTrap( connection.Database );
			rt.execute( sql );
			int n = rt.getNumRows();
			ArrayList results = new ArrayList( n );
			for ( int i=0; i<n; i++ )
			{
				// Ids are added as returned by getLong, without the to_long conversion used in
				// List().
				results.Add( rt.getLong( i, 0 ) );
			}

			return results;
		}

	} // class

	/** Enumerates the kind of action on a database row. */
	public enum ChangeAction { Inserting, Inserted, Updating, Updated, Deleting, Deleted }

	/// Raised after a table has been cleared.
	public delegate void ClearedEventHandler();

	/// Raised before a table is cleared.
	public delegate void ClearingEventHandler();

	/// Raised after a row has been deleted.
	public delegate void DeletedEventHandler( ChangeEventArgs args );

	/// Raised before a row is deleted.
	public delegate void DeletingEventHandler( ChangeEventArgs args );

	/// Raised after a row has been inserted.
	public delegate void InsertedEventHandler( ChangeEventArgs args );

	/// Raised before a row is inserted.
	public delegate void InsertingEventHandler( ChangeEventArgs args );

	/// A simple event handler with sender and arguments.
	public delegate void SimpleEvent( object sender, EventArgs args );

	/// Raised after a row has been updated.
	public delegate void UpdatedEventHandler( ChangeEventArgs args );

	/// Raised before a row is updated.
	public delegate void UpdatingEventHandler( ChangeEventArgs args );

}
