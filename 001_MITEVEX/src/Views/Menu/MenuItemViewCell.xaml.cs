using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemViewCell : ViewCell
    {
        public MenuItemViewCell()
        {
            // Shows a MasterMenuItem: its glyph and its title.
            InitializeComponent();
        }
    }
}
