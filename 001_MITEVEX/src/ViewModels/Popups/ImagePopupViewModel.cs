/*
 * Holds the image address a popup binds to and raises change notification when it is set.
 */
namespace MITEVEX.ViewModels.Popups
{
    public class ImagePopupViewModel : BaseViewModel
    {
        private string _imageUrl;

        public string ImageUrl
        {
            get => _imageUrl;
            set => SetValue(ref _imageUrl, value);
        }
    }
}
