// Stand-in for Plugin.DeviceInfo: only the members this app calls.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;
using Plugins;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    /// <summary>
    /// The device id is made once and kept in the file "device_id" of the app's data folder.
    /// </summary>
    public class DeviceInfoImplementation : IDeviceInfo
    {
        private readonly Lazy<string> _id = new Lazy<string>(() =>
        {
            string file = AppDataFolder.GetFile("device_id");
            if (!File.Exists(file))
            {
                File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(file).Trim();
        });

        public string Id => _id.Value;
    }
}
