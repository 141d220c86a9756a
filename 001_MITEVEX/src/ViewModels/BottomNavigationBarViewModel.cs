/*
 * Property bag for a step-based bottom navigation bar: step position, page labels and
 * next/previous commands, held as plain auto-properties that do not go through SetValue.
 */
using System.Windows.Input;

namespace MITEVEX.ViewModels
{
    public class BottomNavigationBarViewModel : BaseViewModel
    {
        public bool HasPreviousPage { get; set; }
        public bool HasNextPage { get; set; }
        public int CurrentStep { get; set; }
        public int NumberOfSteps { get; set; }
        public string PreviousPageLabel { get; set; }
        public string NextPageLabel { get; set; }
        public ICommand OpenNextPageCommand { get; set; }
        public ICommand OpenPreviousPageCommand { get; set; }

        public BottomNavigationBarViewModel()
        {
        }
    }
}
