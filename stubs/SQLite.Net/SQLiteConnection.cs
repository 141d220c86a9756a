// Stand-in for SQLite.Net-PCL: only the members this app calls, handed on to sqlite-net-pcl.
using System;

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    /// <summary>
    /// Path and DateTime storage of one database; storeDateTimeAsTicks false keeps dates as
    /// "yyyy-MM-ddTHH:mm:ss.fff" text, which SQLite's date() reads.
    /// </summary>
    public class SQLiteConnectionString : global::SQLite.SQLiteConnectionString
    {
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
            : base(databasePath, storeDateTimeAsTicks)
        {
        }
    }

    /// <summary>
    /// Opens the database file (creating it when missing) on the platform's native SQLite.
    /// </summary>
    public class SQLiteConnectionWithLock : global::SQLite.SQLiteConnectionWithLock
    {
        public SQLiteConnectionWithLock(Interop.ISQLitePlatform sqlitePlatform, SQLiteConnectionString connectionString)
            : base(connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SQLiteConnectionString ConnectionString { get; }
    }
}
