/*
 * Saves file content, yielding a string, and opens a file by path and name.
 */
using System.Threading.Tasks;

namespace MITEVEX.Helpers.Interfaces
{
	public interface ISaveFile
	{
		Task<string> SaveFiles (string filename, object bytes);

		void OpenFile(string filePath, string filename);
	}
}
