using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

/// All these functions are 'C' compliant, have same sequence of arguments, same name
internal unsafe partial class Module
{
    /// <summary>Exposed function -- allocs memory</summary>
    [DllImport( "libc", EntryPoint = "malloc" )]
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void* @new( uint p0 ) ;
    
    /// <summary>Exposed function -- deletes memory</summary>
    [DllImport( "libc", EntryPoint = "free" )]
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void delete( void* p0 ) ;

    /// <summary>Exposed function -- cstor for SQLiteWedge</summary>
    [SpecialName]
    public static unsafe SQLiteWedge* wedge_ctor( SQLiteWedge* f )
    {
        // A null vm tells wedge_close that there is no compiled statement left to finalize.
        f->vm           = null;

        f->currRow      = 0;
        f->currColName  = 0;
        f->azResult     = 0;

        // -1 marks counts as not yet known, as distinct from a result that really has zero rows or
        // columns.
        f->numRows      = -1;
        f->numCols      = -1;

        // Both flags begin cleared; the wedge starts with no open statement.
        f->valid        = 0;
        f->finalized    = 0;
        return f;
    }

    /// <summary>Exposed function -- provide result to callbacks</summary>
    [DllImport( "sqlite3", EntryPoint = "sqlite3_result_double" )]
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void sqlite_set_result_double( sqlite_func* p0, double p1 ) ;
    
    /// <summary>Exposed function -- translates string to double</summary>
    /// <returns>double</returns>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern double atof( sbyte* p0 ) ;

    /// <summary>Exposed function -- C runtime -- gets difference in time</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern double difftime( int p0, int p1 ) ;
    
    /// <summary>Exposed function -- C runtime -- gets current time</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int time( int* p0 ) ;

    /// <summary>Exposed function -- C runtime -- gets time in seconds since Unix epoch</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int mktime( tm* p0 ) ;

    /// <summary>Exposed function -- C runtime -- converts to integer</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int atoi( sbyte* p0 ) ;

    /// <summary>Exposed function -- C runtime -- frees memory</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void sqlite_freemem( sbyte* p0 ) ;

    /// <summary>Exposed function -- C runtime -- allocates and duplicates a string</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strdup( sbyte* p0 ) ;
    
    /// <summary>Exposed function -- SQLite runtime -- sets the database wakeup time</summary>
    [DllImport( "sqlite3", EntryPoint = "sqlite3_busy_timeout" )]
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void sqlite_busy_timeout( void* p0, int p1 ) ;
    
    /// <summary>Exposed function -- SQLite runtime -- opens SQLite DB </summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void* sqlite_open( sbyte* p0, int p1, sbyte** p2 ) ;
    
    /// <summary>Exposed function -- frees the memory</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    unsafe public static extern void free( void* p0 ) ;
    
    /// <summary>Exposed function -- SQLite runtime -- compiles SQLite statement </summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int sqlite_compile( void* p0, sbyte* p1, sbyte** p2, void** p3, sbyte** p4 ) ;
    
    /// <summary>Exposed function -- C runtime -- Gets length of string</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern uint strlen( sbyte* p0 ) ;
    
    /// <summary>Exposed function -- SQLite runtime -- finalizes a compiled statement</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int sqlite_finalize( void* p0, sbyte** p1 ) ;
    
    /// <summary>Exposed function -- SQLite runtime -- closes a database</summary>
    [DllImport( "sqlite3", EntryPoint = "sqlite3_close" )]
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern void sqlite_close( void* p0 ) ;

    /// <summary>Exposed function -- SQLite runtime -- steps through execution</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int sqlite_step( void* p0, int* p1, sbyte*** p2, sbyte*** p3 ) ;

    /// <summary>Exposed function -- unmanaged helper</summary>
    [MethodImpl( MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig ), SuppressUnmanagedCodeSecurity]
    public static extern int unmanaged_helper( void* p0, uint p1, void* p2 ) ;
    
    /// <summary>Exposed function -- closes the database held by the wedge</summary>
    public static unsafe void wedge_close( SQLiteWedge* f )
    {
        // If valid SQLite handle
        if ( f->db != null ) 
        {
            // Any pending compiled statement is finalized before the database handle is closed,
            // since the engine may refuse to close a handle while statements on it are still
            // unfinalized.
            if ( f->vm != null ) wedge_finalize( f ) ;
            sqlite_close( f->db );
            // Clearing db makes a second wedge_close do nothing, so calling close twice on the
            // same wedge does not close the handle twice.
            f->db = null;
        }
    }
}
