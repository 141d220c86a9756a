/*
 * Stores and reads text files under the app's private files directory. Every name is joined to
 * that root: either directly, or as a sub-directory plus a file name. Reads and writes return
 * tasks. The directory listing, delete and create calls run synchronously and hand back tasks that
 * are already complete.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MITEVEX.Helpers.Interfaces;
using PCLStorage;
using Xamarin.Forms;

namespace MITEVEX.Droid.Helpers
{
    /// <summary>
    /// Text files in the app's own folder (Context.FilesDir) and its sub-folders
    /// </summary>
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// This is read again from Forms.Context on each use, so it depends on Forms having been
        /// initialised.
        /// </summary>
        private string _folder => Forms.Context.FilesDir.Path;

        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(_folder, filename);
        }

        /// <summary>
        /// The directory is treated as a relative segment. If it were a rooted path, Path.Combine
        /// would drop the app folder in front of it.
        /// </summary>
        private string GetLocalFilePath(string directory, string filename)
        {
            return Path.Combine(GetLocalFilePath(directory), filename);
        }

        public Task SaveTextFile(string filename, string text)
        {
            return File.WriteAllTextAsync(GetLocalFilePath(filename), text);
        }

        public Task SaveTextFileInDirectory(string filename, string directory, string text)
        {
            string path = GetLocalFilePath(directory, filename);
            // WriteAllTextAsync does not create missing folders, so the parent folder is made
            // first. If it already exists, nothing changes.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.WriteAllTextAsync(path, text);
        }

        // an absent file reads as null
        public async Task<string> LoadTextFile(string filename)
        {
            string path = GetLocalFilePath(filename);
            return File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
        }

        // the names of the files of the directory, none if it does not exist
        public Task<List<string>> GetFilesFromDirectory(string directory)
        {
            string path = GetLocalFilePath(directory);
            // Only the files at the top level are listed, with their paths stripped to bare names.
            // Sub-folders are not listed.
            List<string> files = Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).ToList() : new List<string>();
            return Task.FromResult(files);
        }

        public Task<string> GetFileContentFromDirectory(string filename, string directory)
        {
            // Unlike LoadTextFile, this throws FileNotFoundException when the file is absent.
            return File.ReadAllTextAsync(GetLocalFilePath(directory, filename));
        }

        public Task DeleteFileFromDirectory(string filename, string directory)
        {
            // File.Delete does nothing for a missing file, but it throws when the directory itself
            // is missing.
            File.Delete(GetLocalFilePath(directory, filename));
            return Task.CompletedTask;
        }

        public Task<IFolder> CreateDirectory(string directoryName)
        {
            // CreateDirectory also succeeds when the folder already exists. FullName gives the
            // absolute path that Folder carries.
            return Task.FromResult<IFolder>(new Folder(Directory.CreateDirectory(GetLocalFilePath(directoryName)).FullName));
        }

        private class Folder : IFolder
        {
            public Folder(string path)
            {
                Path = path;
            }

            public string Path { get; }
        }
    }
}
