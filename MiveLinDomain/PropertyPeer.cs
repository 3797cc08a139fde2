using System;
using System.Collections;

using MiveLinDomain.Database;

namespace MiveLinDomain
{
	/** This is the Peer class for the Property database connection and file decorator.
	*/
	public class PropertyPeer : PropertyPeerBase
	{
        /** <sig>bool (Connection, string)</sig> Returns true if the property with name=name exists
        * else false.
        */
        public static bool PropertyExists(Connection connection, string name)
        {
            // Any row with that name counts, whatever its value, including an empty string.
            Property prop = ReadFirstByName( connection, name );
            return !( prop == null );
        }

		/** <sig>string (Connection, string, string)</sig>
		 * Returns the .val String of the pc_property with .name=name or the dflt. 
		 */
		public static string GetString(Connection connection, string name, string dflt)
		{
			string ret = Read( connection, name );
			if ( ret == null ) { return dflt; }
			return ret;
		}

		/** <sig>int (Connection, string, int)</sig>
		 * Returns the .val of the pc_property with .name=name or the dflt. 
		*/
		public static int GetInteger(Connection connection, string name, int dflt)
		{
			string val = Read ( connection, name );
			// An empty stored value counts as missing, and text that does not parse also yields
			// dflt instead of throwing.
			if ( val == null || val.Equals( "" ) ) { return dflt; }
			try { return Convert.ToInt32( val ); } catch ( Exception ) { return dflt; }
		}

		/** <sig>bool (Connection, string, bool)</sig>
		* Returns the boolean (as int) .val of the pc_property with .name=name or the dflt. 
		*/
		public static bool GetBoolean(Connection connection, string name, bool dflt)
		{
			string val = Read ( connection, name );
			if ( val == null || val.Equals( "" ) ) { return dflt; }
			// Any non-zero integer reads as true; for example "2" gives true and "0" gives false.
			try { return Convert.ToInt32( val ) == 0 ? false : true ; } catch ( Exception ) { return dflt; }
		}

		/** <sig>DateTime (Connection, string, DateTime)</sig>
		* Returns the DateTime .val of the pc_property with .name=name or the dflt. 
		*/
		public static DateTime GetDate(Connection connection, string name, DateTime dflt)
		{
			string val = Read ( connection, name );
			if ( val == null || val.Equals( "" ) ) { return dflt; }
			// The stored text must be in the form DateTool.format writes; anything else falls back
			// to dflt.
			try { return DateTool.parse( val ); } catch ( Exception ) { return dflt; }
		}

		/** <sig>void (Connection, string, string)</sig>
		* Stores the val string (empty if null) in the pc_property with .name=name.
		*/
		public static void SetString(Connection connection, string name, string val)
		{
			// Null becomes an empty string, which the typed getters later treat as missing.
			if ( val == null ) { val = ""; }
			Save( connection, name, val );
		}

		/** <sig>void (Connection, string, int)</sig>
		* Converts the val int to a string and stores it the pc_property with .name=name.
		*/
		public static void SetInteger(Connection connection, string name, int val)
		{
			Save( connection, name, Convert.ToString( val ) );
		}

		/** <sig>void (Connection, string, bool)</sig>
		* Converts the val bool to 1 or 0 and stores it the pc_property with .name=name.
		*/
		public static void SetBoolean(Connection connection, string name, bool val)
		{
			Save( connection, name, val ? "1" : "0" );
		}

		/** <sig>void (Connection, string, DateTime)</sig>
		* Converts the DateTime val with DateTool.format() and stores it the pc_property with .name=name.
		*/
		public static void SetDate(Connection connection, string name, DateTime val)
		{
			Save( connection, name, DateTool.format( val ) );
		}

		/**
		 * Deletes all properties with name.
		 */
		public static void DeleteByName(Connection connection, string name)
		{
			if ( connection.TransactionCount == 0 )
			{
				throw new Exception( "PropertyPeer.DeleteByName called outside transaction" );
			}

			// Removes every row with this name, so names that were duplicated are cleaned up
			// together.
			string sql = "delete from pc_Property where name=" + ConvertTool.toDatabase( name );
			connection.Database.execute( sql );
		}

        /** <sig>Property (Connection, string)</sig> Returns a Property from pc_Property
        * by its .name attribute, or null if no property has the specified name. This
        * is used internally by Read().
        */
        private static Property ReadFirstByName(Connection connection, string name)
        {
            // With several rows of the same name, the first row returned wins; no order is given
            // in the query.
            IList results = List( connection, "where name=" + ConvertTool.toDatabase( name ) );
            if ( results.Count == 0 ) { return null; }
            return (Property)results[0];
        }

		/** <sig>string (Connection, string)</sig>
		 * Returns the .val String of the pc_property with .name=name or null. 
		 */
		 private static string Read(Connection connection, string name)
		{
			Property prop = ReadFirstByName( connection, name );
            if (prop == null) { return null; }
			return prop.Val;
		}

		/**
		 * Saves a string.
		 */
		private static void Save(Connection connection, string name, string val)
		{
			// Opens its own transaction so delete and insert happen together; the peer checks
			// require TransactionCount above zero.
			connection.beginTransaction();
			try
			{
				// Deleting first keeps at most one row per name.
				DeleteByName( connection, name ); // No duplicates
				Property prop = new Property();
				prop.Name = name;
				prop.Val = val;
				PropertyPeerBase.Insert( connection, prop );
				connection.commit();
			}
			catch ( Exception )
			{
				if ( connection.TransactionCount > 0 ) connection.rollback();
				throw;
			}
		}

    } // class

} // namespace
