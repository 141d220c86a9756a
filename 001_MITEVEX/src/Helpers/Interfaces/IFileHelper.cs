/*
 * File access abstraction: resolve a local path, save or load text files, and list, read, delete
 * or create entries inside named directories. Every member except GetLocalFilePath is
 * asynchronous, and CreateDirectory returns a PCLStorage IFolder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PCLStorage;

namespace MITEVEX.Helpers.Interfaces
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);

        Task SaveTextFile(string filename, string text);

        Task SaveTextFileInDirectory(string filename, string directory, string text);

        Task<string> LoadTextFile(string filename);

        Task<List<string>> GetFilesFromDirectory(string directory);

        Task<string> GetFileContentFromDirectory(string filename, string directory);

        Task DeleteFileFromDirectory(string filename, string directory);

        Task<IFolder> CreateDirectory(string directoryName);
    }
}
