/*
 * View model that holds only a public previousTab field, which starts null.
 */
using MITEVEX.Views.Components;

namespace MITEVEX.ViewModels.Components
{
    public class BottomTabBarViewModel : BaseViewModel
    {
        public TabElement previousTab;

        public BottomTabBarViewModel()
        {
        }
    }
}
