/*
 * Registered with the Forms dependency service. Builds an async SQLite connection for the given
 * file path, backed by a factory that creates a locking connection on that path. The false
 * argument turns off storing DateTime values as ticks.
 */
using MITEVEX.Helpers.Interfaces;
using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Platform.XamarinAndroid;

[assembly: Xamarin.Forms.Dependency(typeof (MITEVEX.Droid.Helpers.DatabaseConnectionAndroid))]
namespace MITEVEX.Droid.Helpers
{
    public class DatabaseConnectionAndroid : IDatabaseConnection
    {
        public SQLiteAsyncConnection GetDatabaseConnection(string databaseFilePath)
        {
            SQLitePlatformAndroidN platform = new SQLitePlatformAndroidN();

            return new SQLiteAsyncConnection(() => new SQLiteConnectionWithLock(platform, new SQLiteConnectionString(databaseFilePath, false)));
        }
    }
}
