/*
 * Code-behind for a Xamarin.Forms cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FourLinesWithActionsCardItem : ViewCell
    {
        public FourLinesWithActionsCardItem ()
        {
            // Builds the views declared in the paired XAML markup.
            InitializeComponent ();
        }
    }
}
