/*
 * Code-behind for a list cell whose layout is defined in compiled XAML and loaded at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Converters;
using Plugin.Iconize;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoLinesWithLeftIconCardItem : ViewCell
    {
        public TwoLinesWithLeftIconCardItem()
        {
            // Builds the XAML-declared content; without it the cell stays empty.
            InitializeComponent();
        }
    }
}
