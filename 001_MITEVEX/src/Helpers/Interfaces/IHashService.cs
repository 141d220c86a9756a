/*
 * Computes a SHA-512 hash of a string, returned as a string.
 */
using Xamarin.Forms;

namespace MITEVEX.Helpers.Interfaces
{
    public interface IHashService
    {
        string ComputeHashSHA512(string value);
    }
}
