/*
 * Code-behind for a ViewCell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckableCardItem : ViewCell
    {
        public CheckableCardItem()
        {
            // Builds the XAML-declared content; it must run before that content is accessed.
            InitializeComponent();
        }
    }
}
