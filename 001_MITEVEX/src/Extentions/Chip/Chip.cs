/*
 * Builds a rounded tag whose colours are given by resource key. The ChipColor and ChipTextColor
 * setters resolve each key through AppColorService when it is set and keep the key itself, so the
 * getters return keys, not colours. A tap runs ChipCommand through the frame's own gesture
 * recognizer.
 */
using System.Windows.Input;
using MITEVEX.Services;
using Xamarin.Forms;

namespace MITEVEX.Extentions.Chip
{
    /// <summary>
    /// Rounded tag showing MainText. The colours are given as application resource keys (for
    /// example "blueThemeColor") and resolved through AppColorService.
    /// </summary>
    public class Chip : Frame
    {
        private readonly Label _label;
        private readonly TapGestureRecognizer _tapGestureRecognizer;
        private string _chipColor;
        private string _chipTextColor;

        public Chip(string mainText, string chipColorKey, string textColorKey)
        {
            // The label and the recognizer are created before the properties are set at the end,
            // because those setters write to them.
            _label = new Label
            {
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            _tapGestureRecognizer = new TapGestureRecognizer();
            GestureRecognizers.Add(_tapGestureRecognizer);

            Content = _label;
            Padding = new Thickness(10, 5);
            // A radius of 15 is half the height of 30, which makes both ends fully round.
            CornerRadius = 15;
            HasShadow = false;
            HeightRequest = 30;

            MainText = mainText;
            ChipColor = chipColorKey;
            ChipTextColor = textColorKey;
        }

        public string MainText
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        public string ChipColor
        {
            get { return _chipColor; }
            set
            {
                _chipColor = value;
                BackgroundColor = AppColorService.Get(value);
            }
        }

        public string ChipTextColor
        {
            get { return _chipTextColor; }
            set
            {
                _chipTextColor = value;
                _label.TextColor = AppColorService.Get(value);
            }
        }

        /// <summary>
        /// Setting it again replaces the command on the same recognizer.
        /// </summary>
        public ICommand ChipCommand
        {
            get { return _tapGestureRecognizer.Command; }
            set { _tapGestureRecognizer.Command = value; }
        }
    }
}
