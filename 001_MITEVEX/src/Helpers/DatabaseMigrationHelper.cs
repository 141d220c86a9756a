using System.Threading.Tasks;
using SQLite.Net.Async;

namespace MITEVEX.Helpers
{
    public static class DatabaseMigrationHelper
    {
        /// <summary>
        /// Drops T's table and creates it again empty, with T's current columns.
        /// </summary>
        public static async Task DropTable<T>(SQLiteAsyncConnection database) where T : class
        {
            var mapping = await database.GetMappingAsync(typeof(T));
            await database.DropTableAsync(mapping);
            await database.CreateTableAsync(typeof(T));
        }
    }
}
