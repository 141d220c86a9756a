/*
 * Builds server URLs for instrument pictures from the manufacturer and its reference. The overload
 * without a scale factor derives one from the display scale and hands it to the overload that
 * formats the path.
 */
using MITEVEX.Helpers;
using MITEVEX.Models;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;

namespace MITEVEX.Services
{
    /// <summary>
    /// Gestionnaire des images
    /// </summary>
    public class ImageService
    {
        public static String GetInstrumentImagePath(String constructeur, String referenceConstructeur)
        {
            // Ceiling rounds the factor up, so a display scale of 2.5 asks for folder 3.
            int scaleFactor = (int)Math.Ceiling(App.DisplayScaleFactor);

            return ImageService.GetInstrumentImagePath(constructeur, referenceConstructeur, scaleFactor);
        }

        public static String GetInstrumentImagePath(String constructeur, String referenceConstructeur, int scaleFactor)
        {
            // The factor is clamped to the range 1 to 3, so 0 becomes 1 and 4 becomes 3.
            if (scaleFactor < 1)
            {
                scaleFactor = 1;
            }
            if (scaleFactor > 3)
            {
                scaleFactor = 3;
            }
            // Both parts are lowercased and joined with two underscores, and slashes become "--",
            // so ABC with X/1 gives abc__x--1.
            String name = constructeur.ToLower() + "__" + referenceConstructeur.ToLower();

            name = name.Replace("/", "--");

            return new StringBuilder(Constants.EnvironmentConstants.SERVER_URL).Append("/images/").Append(scaleFactor.ToString()).Append("/").Append(name).Append(".jpg").ToString();
        }
    }
}
