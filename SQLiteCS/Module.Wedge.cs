using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>State of one open database and its compiled statement, allocated natively by SQLite.open</summary>
internal unsafe struct SQLiteWedge
{
    public void* db;            // sqlite3*
    public void* vm;            // sqlite3_stmt* of the statement compiled last, or null
    public int currRow;         // rows stepped through since the statement was compiled
    public int currColName;
    public int azResult;
    public int numRows;
    public int numCols;
    public int valid;           // 1 while vm holds a compiled statement
    public int finalized;
}

/// <summary>The function context SQLite hands to a user function (sqlite3_context)</summary>
internal struct sqlite_func { }

/// <summary>C runtime broken-down time</summary>
internal struct tm
{
    public int tm_sec, tm_min, tm_hour, tm_mday, tm_mon, tm_year, tm_wday, tm_yday, tm_isdst;
}

/// The wedge over the SQLite 3 engine (libsqlite3)
internal unsafe partial class Module
{
    const int SQLITE_UTF8 = 1;
    static readonly IntPtr SQLITE_TRANSIENT = new IntPtr( -1 );

    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_open( sbyte* filename, void** db );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_exec( void* db, sbyte* sql, IntPtr callback, IntPtr arg, sbyte** errmsg );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_prepare_v2( void* db, sbyte* sql, int nByte, void** stmt, sbyte** tail );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_step( void* stmt );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_finalize( void* stmt );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_column_count( void* stmt );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern IntPtr sqlite3_column_text( void* stmt, int col );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_column_bytes( void* stmt, int col );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_bind_text( void* stmt, int index, byte[] text, int nByte, IntPtr destructor );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_bind_null( void* stmt, int index );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern int sqlite3_create_function( void* db, string name, int nArg, int textRep, IntPtr app,
        DecayFunction func, IntPtr step, IntPtr final );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern double sqlite3_value_double( IntPtr value );
    [DllImport( "sqlite3" ), SuppressUnmanagedCodeSecurity]
    static extern IntPtr sqlite3_value_text( IntPtr value );

    delegate void DecayFunction( sqlite_func* context, int argc, IntPtr* argv );
    // Kept in a static field so the collector never frees the callback the engine holds.
    static readonly DecayFunction decay = Decay;

    /// <summary>SQL decay(timesUsed, lastUsed): the use count halved for every week since lastUsed</summary>
    static void Decay( sqlite_func* context, int argc, IntPtr* argv )
    {
        double timesUsed = sqlite3_value_double( argv[0] );
        DateTime lastUsed;
        if ( !DateTime.TryParseExact( ReadText( sqlite3_value_text( argv[1] ), -1 ), "yyyy-MM-dd'T'HH:mm:ss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out lastUsed ) )
            lastUsed = DateTime.MinValue;
        double daysAgo = DateTime.Now.Subtract( lastUsed ).TotalDays;
        sqlite_set_result_double( context, timesUsed * Math.Pow( 0.5, daysAgo / 7 ) );
    }

    /// <summary>UTF-8 text of the engine, or null; a length below 0 reads up to the terminating zero</summary>
    static string ReadText( IntPtr text, int length )
    {
        if ( text == IntPtr.Zero ) return null;
        if ( length < 0 ) for ( length = 0; Marshal.ReadByte( text, length ) != 0; length++ ) ;
        byte[] bytes = new byte[length];
        Marshal.Copy( text, bytes, 0, length );
        return System.Text.Encoding.UTF8.GetString( bytes );
    }

    /// <summary>Opens the database file and registers decay(); false when it cannot be opened</summary>
    public static bool wedge_open( SQLiteWedge* f, sbyte* filename )
    {
        void* db;
        int rc = sqlite3_open( filename, &db );
        f->db = db;
        if ( rc != SQLiteCS.SQLite.SQLITE_OK ) { wedge_close( f ); return false; }
        sqlite_busy_timeout( db, 30000 );
        sqlite3_create_function( db, "decay", 2, SQLITE_UTF8, IntPtr.Zero, decay, IntPtr.Zero, IntPtr.Zero );
        return true;
    }

    /// <summary>Runs one or more statements that return no rows</summary>
    public static int wedge_execute( SQLiteWedge* f, sbyte* sql )
    {
        return sqlite3_exec( f->db, sql, IntPtr.Zero, IntPtr.Zero, null );
    }

    /// <summary>Compiles a statement for wedge_step, finalizing the one compiled before</summary>
    public static int wedge_compile( SQLiteWedge* f, sbyte* sql )
    {
        if ( f->vm != null ) wedge_finalize( f );
        void* vm;
        int rc = sqlite3_prepare_v2( f->db, sql, -1, &vm, null );
        f->vm = vm;
        f->currRow = 0;
        f->numRows = -1;
        f->numCols = vm != null ? sqlite3_column_count( vm ) : -1;
        f->valid = vm != null ? 1 : 0;
        f->finalized = 0;
        return rc;
    }

    /// <summary>Steps the compiled statement: SQLITE_ROW while rows come, then SQLITE_DONE</summary>
    public static int wedge_step( SQLiteWedge* f )
    {
        int rc = sqlite3_step( f->vm );
        if ( rc == SQLiteCS.SQLite.SQLITE_ROW ) f->currRow++;
        else if ( rc == SQLiteCS.SQLite.SQLITE_DONE ) f->numRows = f->currRow;
        return rc;
    }

    public static int wedge_finalize( SQLiteWedge* f )
    {
        int rc = f->vm != null ? sqlite3_finalize( f->vm ) : SQLiteCS.SQLite.SQLITE_OK;
        f->vm = null;
        f->valid = 0;
        f->finalized = 1;
        return rc;
    }

    /// <summary>Text of a column of the current row; null for SQL NULL</summary>
    public static string wedge_column( SQLiteWedge* f, int col )
    {
        return ReadText( sqlite3_column_text( f->vm, col ), sqlite3_column_bytes( f->vm, col ) );
    }

    /// <summary>Binds text (or NULL for null) to the 1-based parameter of the compiled statement</summary>
    public static int wedge_bind( SQLiteWedge* f, int index, string value )
    {
        if ( value == null ) return sqlite3_bind_null( f->vm, index );
        byte[] text = System.Text.Encoding.UTF8.GetBytes( value );
        return sqlite3_bind_text( f->vm, index, text, text.Length, SQLITE_TRANSIENT );
    }

}
