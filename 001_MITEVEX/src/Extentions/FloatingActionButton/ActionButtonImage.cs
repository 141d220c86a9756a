using Xamarin.Forms;

namespace MITEVEX.Extentions.FloatingActionButton
{
    /// <summary>
    /// Floating button whose ButtonIcon is an image file instead of a glyph.
    /// </summary>
    public class ActionButtonImage : ActionButton
    {
        private string _icon;

        public override string ButtonIcon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                _button.ImageSource = value;
            }
        }
    }
}
