/*
 * Declares a single asynchronous operation that takes bug details as one JSON string.
 */
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IBugService
    {
        Task CreateBug(string jsonContent);
    }
}
