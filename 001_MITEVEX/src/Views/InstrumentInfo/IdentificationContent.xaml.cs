/*
 * A StackLayout whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.InstrumentInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdentificationContent : StackLayout
    {
        /// <summary>
        /// Without InitializeComponent the children declared in XAML are never created.
        /// </summary>
        public IdentificationContent() { InitializeComponent(); }
    }
}
