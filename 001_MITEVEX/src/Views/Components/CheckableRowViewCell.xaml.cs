using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckableRowViewCell : ViewCell
    {
        public CheckableRowViewCell()
        {
            // Shows a CheckableRow: its Title and a check box following IsChecked. The list's own
            // tap handler flips IsChecked, so the check box takes no taps itself.
            InitializeComponent();
        }
    }
}
