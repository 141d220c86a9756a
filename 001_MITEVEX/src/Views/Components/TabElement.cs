/*
 * Builds a bottom-bar tab in code as a vertical stack of a 24-point glyph over an 11-point label.
 * The properties pass straight through to the two labels and the tap recognizer, so the tab itself
 * holds no state.
 */
using System.Windows.Input;
using Plugin.Iconize;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    /// <summary>
    /// One tab of the BottomTabBar: a glyph over a short label; a tap runs TabCommand.
    /// </summary>
    public class TabElement : StackLayout
    {
        private readonly IconLabel _icon;
        private readonly Label _label;
        private readonly TapGestureRecognizer _tapGestureRecognizer;

        public TabElement()
        {
            _icon = new IconLabel
            {
                FontSize = 24,
                HorizontalOptions = LayoutOptions.Center
            };
            _label = new Label
            {
                FontSize = 11,
                HorizontalOptions = LayoutOptions.Center
            };
            // This one recognizer, added to the whole stack, makes both the glyph and the label
            // respond to taps.
            _tapGestureRecognizer = new TapGestureRecognizer();

            Spacing = 0;
            VerticalOptions = LayoutOptions.Center;
            Children.Add(_icon);
            Children.Add(_label);
            GestureRecognizers.Add(_tapGestureRecognizer);
        }

        public string TabIcon
        {
            get { return _icon.Text; }
            set { _icon.Text = value; }
        }

        public Color TabIconColor
        {
            get { return _icon.TextColor; }
            // One assignment colours both the glyph and the label, so one value switches the tab's
            // whole look. The getter reads only the glyph's colour.
            set { _icon.TextColor = _label.TextColor = value; }
        }

        public string TabLabel
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// No CommandParameter is ever set, so the command's Execute receives null.
        /// </summary>
        public ICommand TabCommand
        {
            get { return _tapGestureRecognizer.Command; }
            set { _tapGestureRecognizer.Command = value; }
        }
    }
}
