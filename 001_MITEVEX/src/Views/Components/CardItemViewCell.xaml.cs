using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardItemViewCell : ViewCell
    {
        public CardItemViewCell()
        {
            // Shows a Models.CardItem (or CardItemWithTwoActions); the icon commands receive the
            // card's TertiaryField, its marquage.
            InitializeComponent();
        }
    }
}
