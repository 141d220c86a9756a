using Xamarin.Forms;

namespace MITEVEX.Services
{
	/// <summary>
	/// Service de couleurs de l'application
	/// </summary>
	public class AppColorService : IAppColorService
	{
		/// <summary>
		/// A key missing from the application resources, or a resource that is not a Color, throws
		/// here.
		/// </summary>
		public static Color Get(string color)
		{
		    return (Color)Application.Current.Resources[color];
		}

        /// <summary>
		/// Renvoi la couleur correspondant à la ressource passée en paramètre.
		/// </summary>
		/// <param name="color">Nom de la ressource (voir App.xaml pour les couleurs disponibles)</param>
		/// <returns>La couleur métier correspondante</returns>
		public Color GetColor(string color)
		{
			return Get(color);
		}
	}
}
