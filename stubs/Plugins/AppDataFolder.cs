// Part of the stand-ins for Plugin.SecureStorage and Plugin.DeviceInfo: where they keep their files.
using System;
using System.IO;

namespace Plugins
{
    /// <summary>
    /// The app's data folder: MITEVEX_DATA_DIR when set, else "MITEVEX" in the user's local
    /// application data folder.
    /// </summary>
    internal static class AppDataFolder
    {
        public static string GetFile(string name)
        {
            string folder = Environment.GetEnvironmentVariable("MITEVEX_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MITEVEX");
            }
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }
    }
}
