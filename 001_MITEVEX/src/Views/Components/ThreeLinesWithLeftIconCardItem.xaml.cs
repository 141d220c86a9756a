/*
 * Code-behind for a list cell whose layout is defined in compiled XAML and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeLinesWithLeftIconCardItem : ViewCell
    {
        public ThreeLinesWithLeftIconCardItem()
        {
            // Builds the cell's views from the XAML; named elements stay unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
