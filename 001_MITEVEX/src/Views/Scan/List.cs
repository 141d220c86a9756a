/*
 * Declares an empty internal class that has no members.
 */
namespace MITEVEX.Views.Scan
{
    internal class List
    {
    }
}
