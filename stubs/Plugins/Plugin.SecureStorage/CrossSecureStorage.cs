// Stand-in for Plugin.SecureStorage: only the members this app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.SecureStorage.Abstractions;
using Plugins;

namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);

        bool SetValue(string key, string value);
    }
}

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new SecureStorageImplementation();
    }

    /// <summary>
    /// Values kept in the file "securestorage" of the app's data folder, one escaped key=value a
    /// line, so they outlive the app.
    /// </summary>
    public class SecureStorageImplementation : ISecureStorage
    {
        private readonly object _lock = new object();

        public string GetValue(string key, string defaultValue = null)
        {
            lock (_lock)
            {
                return Read().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public bool SetValue(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                // Values are written unencrypted, as escaped text, whereas Plugin.SecureStorage
                // encrypts what it stores.
                File.WriteAllLines(AppDataFolder.GetFile("securestorage"),
                    values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value)));
                return true;
            }
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            string file = AppDataFolder.GetFile("securestorage");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int equal = line.IndexOf('=');
                    values[Uri.UnescapeDataString(line.Substring(0, equal))] = Uri.UnescapeDataString(line.Substring(equal + 1));
                }
            }
            return values;
        }
    }
}
