/*
 * Writes content to a file in the app's personal documents folder and then opens it in another
 * app. SaveFiles writes a byte array as raw bytes and anything else as a string, then calls
 * OpenFile. OpenFile copies the file to the root of external storage, picks a MIME type from the
 * extension and starts a view intent for the copy.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Java.IO;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using MITEVEX.Helpers.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MITEVEX.Droid.Helpers.SaveFile))]
namespace MITEVEX.Droid.Helpers
{
    public class SaveFile : ISaveFile
    {
       // save a file, open it and return the path
        public async Task<string> SaveFiles(string filename, object content)
        {
            var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),filename);

            if (content is byte[])
            {
                System.IO.File.WriteAllBytes(path, (byte[])content);
            }
            else
            {
                // Content that is not a byte array is cast to string, so any other type throws
                // InvalidCastException.
                System.IO.File.WriteAllText(path, (string)content);
            }
            OpenFile(path, filename);
            return path;
        }


        // open a file
        public void OpenFile(string filePath, string filename)
        {
            Byte[] bytes = System.IO.File.ReadAllBytes(filePath);
            String mimeType = "";
            switch (System.IO.Path.GetExtension(filePath).ToLower())
            {
                case ".doc":
                case ".docx":
                    mimeType = "application/msword";
                    break;
                case ".pdf":
                    mimeType = "application/pdf";
                    break;
                case ".xls":
                case ".xlsx":
                    mimeType = "application/vnd.ms-excel";
                    break;
                case ".jpg":
                case ".jpeg":
                    mimeType = "image/jpeg";
                    break;
                case ".png":
                    mimeType = "image/png";
                    break;
                default:
                    mimeType = "*/*";
                    break;
            }
            // The intent opens this external copy, not the private file. An existing file with the
            // same name is overwritten.
            string path = Android.OS.Environment.ExternalStorageDirectory.Path + "/" + filename;
            System.IO.File.WriteAllBytes(path, bytes);

            var file = new Java.IO.File(path);
            file.SetReadable(true);
            var uri = Android.Net.Uri.FromFile(file);
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, mimeType);
            // NewTask lets the activity start from a context that may not be an activity.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
            try
            {

                Xamarin.Forms.Forms.Context.StartActivity(intent);
            }
            catch (System.Exception)
            {
                // Any failure to start a viewer shows a short toast instead of throwing.
                Toast.MakeText(Xamarin.Forms.Forms.Context, AppResources.PDF_ERROR, ToastLength.Short).Show();
            }
        }

    }
}
