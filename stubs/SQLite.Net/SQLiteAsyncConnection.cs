// Stand-in for SQLite.Net-PCL's SQLite.Net.Async: only the members this app calls, handed on to
// sqlite-net-pcl's SQLiteAsyncConnection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection : global::SQLite.SQLiteAsyncConnection
    {
        /// <summary>
        /// The factory's connection is opened once to learn its file and settings; sqlite-net-pcl
        /// then keeps its own locked connection to that file.
        /// </summary>
        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> sqliteConnectionFunc)
            : base(ConnectionStringOf(sqliteConnectionFunc))
        {
        }

        private static SQLiteConnectionString ConnectionStringOf(Func<SQLiteConnectionWithLock> sqliteConnectionFunc)
        {
            using (var connection = sqliteConnectionFunc())
            {
                return connection.ConnectionString;
            }
        }

        /// <summary>
        /// Takes any class: the rows are read through T's table mapping.
        /// </summary>
        public new async Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : class
        {
            var mapping = await GetMappingAsync(typeof(T));
            return (await QueryAsync(mapping, sql, args)).Cast<T>().ToList();
        }

        public Task<int> InsertOrIgnoreAllAsync(IEnumerable objects)
        {
            return InsertAllAsync(objects, "OR IGNORE");
        }

        public Task<int> InsertOrReplaceAllAsync(IEnumerable objects)
        {
            return InsertAllAsync(objects, "OR REPLACE");
        }
    }
}
