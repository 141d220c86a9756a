/*
 * Builds a tappable Frame whose content is a vertical stack of an icon label above a text label.
 * Its colour, text and size properties write straight through to those inner views or to the frame
 * itself. The tap handler checks IsClickable and the command's CanExecute at tap time, so either
 * can change after construction and still take effect.
 */
using System.Windows.Input;
using Plugin.Iconize;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    /// <summary>
    /// Coloured tile of the home page: a glyph above an upper-case label. A tap runs ButtonCommand
    /// only while IsClickable is true.
    /// </summary>
    public class CustomButton : Frame
    {
        private readonly IconLabel _icon;
        private readonly Label _label;

        public CustomButton()
        {
            _icon = new IconLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            _label = new Label
            {
                FontSize = 14,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { _icon, _label }
            };
            Padding = new Thickness(5, 10);
            HasShadow = true;
            // Tiles start clickable; setting IsClickable to false later blocks taps without
            // detaching the command.
            IsClickable = true;
            ButtonIconSize = 40;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command is asked and executed with a null parameter, so a command that depends
            // on its parameter gets nothing from the tile.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                if (IsClickable && ButtonCommand != null && ButtonCommand.CanExecute(null))
                {
                    ButtonCommand.Execute(null);
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public Color BackgroundButtonColor
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }

        public Color ButtonIconColor
        {
            get { return _icon.TextColor; }
            set { _icon.TextColor = value; }
        }

        public ICommand ButtonCommand { get; set; }

        public bool IsClickable { get; set; }

        public string ButtonIcon
        {
            get { return _icon.Text; }
            set { _icon.Text = value; }
        }

        public string ButtonLabel
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// The cast truncates the double, and while no height was requested HeightRequest is -1, so
        /// this returns -1.
        /// </summary>
        public int ButtonHeight
        {
            get { return (int)HeightRequest; }
            set { HeightRequest = value; }
        }

        public int ButtonWidth
        {
            get { return (int)WidthRequest; }
            set { WidthRequest = value; }
        }

        public int ButtonIconSize
        {
            get { return (int)_icon.FontSize; }
            set { _icon.FontSize = value; }
        }

        /// <summary>
        /// The int becomes a uniform Thickness on all four sides of the icon, while the getter
        /// reads back only the left side; for example, 8 gives a margin of 8 all round and returns
        /// 8.
        /// </summary>
        public int ButtonMargin
        {
            get { return (int)_icon.Margin.Left; }
            set { _icon.Margin = value; }
        }
    }
}
