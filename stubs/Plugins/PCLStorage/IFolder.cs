// Stand-in for PCLStorage: only the members this app calls.
namespace PCLStorage
{
    /// <summary>
    /// A folder of the device's storage.
    /// </summary>
    public interface IFolder
    {
    }
}
