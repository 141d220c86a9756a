/*
 * StackLayout whose content comes from XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MITEVEX.Views.InstrumentInfo
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MetrologyContent : StackLayout
	{
		public MetrologyContent ()
		{
			// Builds the children declared in XAML; without it the layout stays empty.
			InitializeComponent ();
		}
	}
}
