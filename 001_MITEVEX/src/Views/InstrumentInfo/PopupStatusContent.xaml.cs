/*
 * Code-behind for a view whose constructor only builds its layout from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.InstrumentInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupStatusContent
    {
        public PopupStatusContent ()
		    {
			    InitializeComponent();
        }
    }
}
