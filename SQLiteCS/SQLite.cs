using System;
using System.Runtime.InteropServices;

namespace SQLiteCS
{
    /// <summary>
    /// Encapsulates SQLite based upon unsafe managed code
    /// </summary>
    unsafe public class SQLite
    {
        /// <summary>
        /// Null until open() succeeds in allocating it, and set back to null by close(); every
        /// other member dereferences it without checking, so they must only be called between
        /// open() and close().
        /// </summary>
        private SQLiteWedge* sqliteWedge;  // This wedge is initialized lazily

        // Return codes
        public const int SQLITE_OK              = 0;   /* Successful result */
        public const int SQLITE_ERROR           = 1;   /* SQL error or missing database */
        public const int SQLITE_INTERNAL        = 2;   /* An internal logic error in SQLite */
        public const int SQLITE_PERM            = 3;   /* Access permission denied */
        public const int SQLITE_ABORT           = 4;   /* Callback routine requested an abort */
        public const int SQLITE_BUSY            = 5;   /* The database file is locked */
        public const int SQLITE_LOCKED          = 6;   /* A table in the database is locked */
        public const int SQLITE_NOMEM           = 7;   /* A malloc() failed */
        public const int SQLITE_READONLY        = 8;   /* Attempt to write a readonly database */
        public const int SQLITE_INTERRUPT       = 9;   /* Operation terminated by sqlite_interrupt() */
        public const int SQLITE_IOERR           = 10;  /* Some kind of disk I/O error occurred */
        public const int SQLITE_CORRUPT         = 11;  /* The database disk image is malformed */
        public const int SQLITE_NOTFOUND        = 12;  /* (Internal Only) Table or record not found */
        public const int SQLITE_FULL            = 13;  /* Insertion failed because database is full */
        public const int SQLITE_CANTOPEN        = 14;  /* Unable to open the database file */
        public const int SQLITE_PROTOCOL        = 15;  /* Database lock protocol error */
        public const int SQLITE_EMPTY           = 16;  /* (Internal Only) Database table is empty */
        public const int SQLITE_SCHEMA          = 17;  /* The database schema changed */
        public const int SQLITE_TOOBIG          = 18;  /* Too much data for one row of a table */
        public const int SQLITE_CONSTRAINT      = 19;  /* Abort due to contraint violation */
        public const int SQLITE_MISMATCH        = 20;  /* Data type mismatch */
        public const int SQLITE_MISUSE          = 21;  /* Library used incorrectly */
        public const int SQLITE_NOLFS           = 22;  /* Uses OS features not supported on host */
        public const int SQLITE_AUTH            = 23;  /* Authorization denied */
        public const int SQLITE_ROW             = 100; /* sqlite_step() has another row ready */
        public const int SQLITE_DONE            = 101; /* sqlite_step() has finished executing */

        /// <summary>Constructor</summary>
        public SQLite() { this.sqliteWedge = null; }
        
        /// <summary>Exported function -- Opens a new or existing database file.</summary>
        /// <param name="dbnameStr">Database name/path. </param>
        [return: MarshalAs( UnmanagedType.U1 )]
        public bool open( string dbnameStr )
        {
            // Convert to ASCII
            IntPtr dbname = Marshal.StringToHGlobalAnsi( dbnameStr );
            // The pointer refers to unmanaged HGlobal memory, so it does not move and needs no
            // pinning while native code reads it.
            sbyte* dbnameString = (sbyte*)dbname.ToPointer();

            // Native allocation of the wedge struct. It is released only by close() through
            // Module.delete, so each open() must be paired with a close().
            SQLiteWedge* newWedge = (SQLiteWedge*)Module.@new((uint)sizeof(SQLiteWedge));

            // If the native allocation returns null, the field stays null and the wedge_open call
            // below receives a null wedge.
            this.sqliteWedge = newWedge != null
                ? Module.wedge_ctor( newWedge ) 
                : null;

            // The ANSI copy must stay alive until the native open has returned, so it is freed
            // only after this call.
            bool retVal = Module.wedge_open( this.sqliteWedge, dbnameString );
            Marshal.FreeHGlobal( dbname );

            return retVal;
        }
        
        /// <summary>Exported function -- Executes an SQLite statement.</summary>
        /// <param name="statementStr">SQLite statement. </param>
        /// <exception cref="OutOfMemoryException" />
        public int execute( string statementStr )
        {
            // Convert to ASCII
            IntPtr statement = Marshal.StringToHGlobalAnsi( statementStr );
            // Characters with no equivalent in the system ANSI code page are replaced during
            // conversion, so the engine may see a different statement text.
            sbyte* statementChar = (sbyte*)statement.ToPointer();

            // The returned value is an engine result code, one of the SQLITE_* constants declared
            // above.
            int retVal = Module.wedge_execute( sqliteWedge, statementChar );
            Marshal.FreeHGlobal( statement );

            return retVal;
        }

        /// <summary>Exported function -- compiles SQLite statement.</summary>
        /// <param name="statementStr">SQLite statement. </param>
        public int compile( string statementStr )
        {
            // Convert to ASCII
            IntPtr statement = Marshal.StringToHGlobalAnsi( statementStr );
            // The buffer is owned by this method and freed right after compiling, so the native
            // side must not keep this pointer past the call.
            sbyte *statementChar = (sbyte*)statement.ToPointer();

            int retVal = Module.wedge_compile( sqliteWedge, statementChar );
            Marshal.FreeHGlobal( statement );

            return retVal;
        }

        /// <summary>Exported function -- Steps through SQLite.</summary>
        public int step()
        {
            // Advances the statement compiled by compile(); SQLITE_ROW means a row is ready and
            // SQLITE_DONE means execution has finished.
            return Module.wedge_step( sqliteWedge );
        }

        /// <summary>Exported function -- Finalizes SQLite statement</summary>
        public void finalize()
        {
            Module.wedge_finalize( sqliteWedge );
        }

        /// <summary>Exported function -- closes SQLite database</summary>
        public void close()
        {
            // Closing runs before deletion because wedge_close still reads the wedge's fields.
            Module.wedge_close( sqliteWedge );
            // Nulling the field keeps a later getNumCols() or step() from touching freed memory
            // through a stale pointer; they will dereference null instead.
            Module.delete( sqliteWedge ); sqliteWedge = null;
        }

        /// <summary>Exported function -- Gets column count</summary>
        public int getNumCols()
        {
            // Stays -1 from wedge_ctor until a statement sets it.
            return sqliteWedge->numCols;
        }

        /// <summary>Exported function -- Gets the text of a column of the current row, null for NULL</summary>
        public string getColumn( int col )
        {
            return Module.wedge_column( sqliteWedge, col );
        }

        /// <summary>Exported function -- Binds text (null for NULL) to a 1-based parameter of the compiled statement</summary>
        public int bind( int index, string value )
        {
            return Module.wedge_bind( sqliteWedge, index, value );
        }

    } // SQLite

} // SQLiteCS
