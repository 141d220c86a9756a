// Stand-in for SQLite.Net-PCL's SQLite.Net.Platform.XamarinAndroid: only the members this app calls.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.XamarinAndroid
{
    /// <summary>
    /// The platform brings its own SQLite: creating it sets up the native library shipped with
    /// SQLitePCLRaw.bundle_green.
    /// </summary>
    public class SQLitePlatformAndroidN : ISQLitePlatform
    {
        public SQLitePlatformAndroidN()
        {
            SQLitePCL.Batteries_V2.Init();
        }
    }
}
