using Xamarin.Forms;

namespace MITEVEX.Custom
{
    /// <summary>
    /// White card with a shadow; Margin, Padding and BackgroundColor are set where it is used.
    /// </summary>
    public class CardView : Frame
    {
        public CardView()
        {
            HasShadow = true;
            CornerRadius = 2;
            BackgroundColor = Color.White;
        }
    }
}
