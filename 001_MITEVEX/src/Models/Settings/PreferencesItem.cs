/*
 * A display entry for a preferences list: title, subtitle and icon source, all given together to
 * the constructor.
 */
namespace MITEVEX.Models.Settings
{
	public class PreferencesItem
	{
		public string Title { get; set; }

		public string Subtitle { get; set; }

		public string IconSource { get; set; }

		public PreferencesItem(string title, string subtitle, string iconSource)
		{
			Title = title;
			Subtitle = subtitle;
			IconSource = iconSource;
		}
	}
}
