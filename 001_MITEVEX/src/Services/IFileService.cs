/*
 * Declares asynchronous file creation, either from Base64 text or from an arbitrary object, and
 * each call resolves to a string.
 */
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IFileService
    {
        Task<string> CreateInterventionRequestPdfFile(string base64string);
        Task<string> CreateFileFromBase64String(string base64string, string filename);
        Task<string> CreateFile(object fileContent, string filename);
    }
}
