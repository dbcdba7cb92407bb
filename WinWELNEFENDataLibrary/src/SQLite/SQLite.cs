using System;

namespace SQLite
{
    /// <summary>
    /// Represents the mode in which a SQLite database is opened.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        /// <summary>
        /// Database opened in read only mode.
        /// </summary>
        ReadOnly = 1,

        /// <summary>
        /// Database opened for read and write operations.
        /// </summary>
        ReadWrite = 2,

        /// <summary>
        /// Database opened in create mode. Database is created if it does not exist.
        /// </summary>
        Create = 4,

        /// <summary>
        /// Database opened without a mutex lock on the connection.
        /// </summary>
        NoMutex = 0x8000,

        /// <summary>
        /// Database opened with a full mutex lock, serializing access from multiple threads.
        /// </summary>
        FullMutex = 0x10000,

        /// <summary>
		/// Database opened in shared cache mode.
		/// </summary>
        SharedCache = 0x00020000,

        /// <summary>
		/// Database opened in private cache mode.
		/// </summary>
        PrivateCache = 0x00040000,

        /// <summary>
        /// Database opened file protection type complete
        /// </summary>
        ProtectionComplete = 0x00100000,

        /// <summary>
        /// Database opened file protection type complete unless opened
        /// </summary>
        ProtectionCompleteUnlessOpen = 0x00200000,


        /// <summary>
        /// Database opened file protection type complete until first user authentication
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,

        /// <summary>
        /// Database opened with normal file protection
        /// </summary>
        ProtectionNone = 0x00400000,       
    }

    
    /// <summary>
    /// Options for table creation. AllImplicit is 3, that is ImplicitPK 1 plus ImplicitIndex 2.
    /// AutoIncPK 4 is a separate bit and can be combined with the others, for example ImplicitPK |
    /// AutoIncPK = 5.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        /// <summary>
        /// No implicit options.
        /// </summary>
        None = 0,

        /// <summary>
        /// Creates an implicit primary key.
        /// </summary>
        ImplicitPK = 1,

        /// <summary>
        /// Creates indexes implicitly.
        /// </summary>
        ImplicitIndex = 2,

        /// <summary>
        /// Turns on all implicit options, ImplicitPK | ImplicitIndex
        /// </summary>
        AllImplicit = ImplicitPK | ImplicitIndex,

        /// <summary>
        /// Creates an auto increment primary key.
        /// </summary>
        AutoIncPK = 4
    }
}
