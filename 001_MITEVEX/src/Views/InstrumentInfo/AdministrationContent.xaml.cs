/*
 * A StackLayout whose child views come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.ViewModels;
using MITEVEX.Models;

namespace MITEVEX.Views.InstrumentInfo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdministrationContent : StackLayout
	{
		public AdministrationContent ()
		{
			// Creates the XAML-declared children, so named elements are usable only after this
			// call.
			InitializeComponent ();
		}
	}
}
