/*
 * A static holder for the current user and its two login flags.
 */
namespace MITEVEX.Models
{
	public static class LoggedUser
	{
		public static User user { get; set; }
		public static bool IsLogged { get; set; }
		public static bool IsLoggedOnline { get; set; }
	}
}
