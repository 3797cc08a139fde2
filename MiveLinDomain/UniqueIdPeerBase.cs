using System;
using System.Collections;
using System.Text;

using MiveLinDomain.Database;

namespace MiveLinDomain
{
	/**
	* This is the peer class for the pc_UniqueId table.
	*/
	public class UniqueIdPeerBase
	{
		public static event ClearingEventHandler Clearing;
		public static event ClearedEventHandler Cleared;

		public static event InsertingEventHandler Inserting;
		public static event InsertedEventHandler Inserted;

		public static event UpdatingEventHandler Updating;
		public static event UpdatedEventHandler Updated;

		public static event DeletingEventHandler Deleting;
		public static event DeletedEventHandler Deleted;

		/// <sig>MiveLinDomain.UniqueId (Connection, long)</sig> Returns a database row instance as a single.
		public static UniqueId Load( Connection connection, long id )
		{
			// More than one row for an id throws; none returns null.
			IList results = List( connection, "where id=" + id );
			if ( results.Count > 1 ) { throw new Exception
										   ( "UniqueIdPeerBase.Load: id " + id + " is not unique!" ); }
			if ( results.Count == 0 ) { return null; }
			return (UniqueId) results[0];
		}

		/// <sig>void (Connection, UniqueIdBase)</sig> Writes a database row instance into the database as a new instance.
		public static void Insert( Connection connection, UniqueIdBase obj )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "UniqueIdPeerBase.Insert called outside transaction" );
			}

			StringBuilder sb = new StringBuilder( "insert into pc_UniqueId (id, nextid) values (" );
			// The row id comes from the connection's generator, not from this table's nextid
			// value.
			obj.Id = connection.generateId();
			sb.Append( ConvertTool.toDatabase( obj.Id ) + "," );
			sb.Append( ConvertTool.toDatabase( obj.Nextid ) + ");" );

			// raise event
			if ( Inserting != null )
			{
				Inserting( new ChangeEventArgs( ChangeAction.Inserting, obj ) );
			}

			connection.Database.execute( sb.ToString() );

			// raise event
			if ( Inserted != null )
			{
				Inserted( new ChangeEventArgs( ChangeAction.Inserted, obj ) );
			}
		}

		/// <sig>void (Connection, UniqueIdBase)</sig> Updates a database row.
		public static void Update( Connection connection, UniqueIdBase obj )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "UniqueIdPeerBase.Update called outside transaction" );
			}

			StringBuilder sb = new StringBuilder( "update pc_UniqueId set " );
			// Only nextid is written; the id picks the row and is never changed.
			sb.Append( "nextid=" + ConvertTool.toDatabase( obj.Nextid ) + " " );
			sb.Append( "where id=" + obj.Id + ";" );

			// raise event
			if ( Updating != null )
			{
				Updating( new ChangeEventArgs( ChangeAction.Updating, obj ) );
			}

			connection.Database.execute( sb.ToString() );

			// raise event
			if ( Updated != null )
			{
				Updated( new ChangeEventArgs( ChangeAction.Updated, obj ) );
			}
		}

		/// <sig>void (Connection, UniqueIdBase)</sig> Deletes a database row.
		public static void Delete( Connection connection, UniqueIdBase obj )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "UniqueIdPeerBase.Delete called outside transaction" );
			}

			string sql = "delete from pc_UniqueId where id=" + ConvertTool.toDatabase( obj.Id );

			// raise event
			if ( Deleting != null )
			{
				Deleting( new ChangeEventArgs( ChangeAction.Deleting, obj ) );
			}

			connection.Database.execute( sql );

			// raise event
			if ( Deleted != null )
			{
				Deleted( new ChangeEventArgs( ChangeAction.Deleted, obj ) );
			}
		}

		/// <sig>void (Connection)</sig> Clears all database rows. UNSAFE.
		public static void Clear( Connection connection )
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "UniqueIdPeerBase.Clear called outside transaction" );
			}

			// Removes all counter rows; listeners on Clearing can act before the rows go.
			string sql = "delete from pc_UniqueId;";
		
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

		/// <sig>IList (Connection, string)</sig> Returns a list of database rows.
		public static IList List( Connection connection, string where )
		{
			// The where text is raw SQL with its own keyword; an empty string lists every row.
			string sql = "select id, nextid from pc_UniqueId " + where + ";";

			ResultTrap rt = new ResultTrap( connection.Database );
			rt.execute( sql );
			int n = rt.getNumRows();
			ArrayList results = new ArrayList( n );
			for ( int i=0; i<n; i++ )
			{
				UniqueIdBase obj = new UniqueId();
				obj.Id = ConvertTool.to_long( rt.getLong( i, 0 ) );
				obj.Nextid = ConvertTool.to_long( rt.getLong( i, 1 ) );
				results.Add( obj );
			}

			return results;
		}

		/// <sig>IList (Connection, string)</sig> Returns a list of database ids.
		public static IList ListIds( Connection connection, string where )
		{
			string sql = "select id from pc_UniqueId " + where + ";";

			ResultTrap rt = new ResultTrap( connection.Database );
			rt.execute( sql );
			int n = rt.getNumRows();
			ArrayList results = new ArrayList( n );
			for ( int i=0; i<n; i++ )
			{
				results.Add( rt.getLong( i, 0 ) );
			}

			return results;
		}

	} // class

}
