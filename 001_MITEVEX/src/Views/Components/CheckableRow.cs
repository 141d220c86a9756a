/*
 * Holds a row's title and an untyped model object next to a checked flag. Only IsChecked goes
 * through the base SetValue; Title and Model are plain properties.
 */
namespace MITEVEX.Views.Components
{
    public class CheckableRow : ViewModels.BaseViewModel
    {
        public string Title { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetValue(ref _isChecked, value); }
        }

        private object _model;
        public object Model
        {
            get { return _model; }
            set { _model = value; }
        }
    }
}
