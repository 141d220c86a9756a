/*
 * Turns content into files through the platform ISaveFile implementation that DependencyService
 * resolves. Base64 input is decoded to bytes first, and intervention-request PDFs get a name
 * stamped with the current local time.
 */
using MITEVEX.Helpers.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MITEVEX.Services
{
    public class FileService : IFileService
    {
        public async Task<String> CreateInterventionRequestPdfFile(string base64string)
        {
            string fileName = "Demande_intervention_"
                + DateTime.Now.ToString("dd-MM-yyyy_HH:mm")
                + ".pdf";
            return await CreateFileFromBase64String(base64string, fileName);
        }

        public async Task<string> CreateFileFromBase64String(string base64string, string filename)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid base64, so
            // nothing is saved in that case.
            byte[] fileContent = Convert.FromBase64String(base64string); 
            return await DependencyService.Get<ISaveFile>().SaveFiles(filename, fileContent);
        }

        public async Task<string> CreateFile(object fileContent, string filename)
        {
            return await DependencyService.Get<ISaveFile>().SaveFiles(filename, fileContent);
        }
    }
}
