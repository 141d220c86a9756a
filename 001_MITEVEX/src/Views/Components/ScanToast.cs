/*
 * Builds the card entirely in code. A white, shadowed frame wraps a three-column grid: the glyph,
 * then two left-aligned lines, then two right-aligned lines. Each text and colour property reads
 * and writes its label directly and keeps no state of its own. The single tap recognizer covers
 * the whole view and raises OnClick with no arguments; nothing happens when no handler is
 * attached.
 */
using System;
using Plugin.Iconize;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    /// <summary>
    /// Card that shows the last scanned instrument: a status glyph and four lines of text. A tap
    /// raises OnClick.
    /// </summary>
    public class ScanToast : ContentView
    {
        private readonly Label _mainLabel;
        private readonly Label _secondaryLabel;
        private readonly Label _ternaryLabel;
        private readonly Label _quaternaryLabel;

        public IconLabel ButtonIconLabel { get; }

        public event Action OnClick;

        public ScanToast()
        {
            // The glyph label is public, so callers can style it beyond what IconText and
            // IconColor expose.
            ButtonIconLabel = new IconLabel
            {
                FontSize = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The main line is kept to one line and cut with an ellipsis at its end. The bold
            // secondary line has no break mode set.
            _mainLabel = new Label { FontSize = 14, TextColor = Color.Black, LineBreakMode = LineBreakMode.TailTruncation };
            _secondaryLabel = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
            _ternaryLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.End, LineBreakMode = LineBreakMode.TailTruncation };
            _quaternaryLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.End, LineBreakMode = LineBreakMode.TailTruncation };

            // The first column is fixed at 40 units for the glyph. The last column is Auto, so it
            // grows to fit the right-hand texts, and the Star column in the middle gets only the
            // width that is left.
            var grid = new Grid
            {
                Padding = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 40 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grid.Children.Add(ButtonIconLabel, 0, 0);
            // Spacing 0 puts each pair of lines directly on top of each other.
            grid.Children.Add(new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { _mainLabel, _secondaryLabel } }, 1, 0);
            grid.Children.Add(new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { _ternaryLabel, _quaternaryLabel } }, 2, 0);

            // With Padding 0 on the frame, the grid's 5-unit padding is the only inset around the
            // content.
            Content = new Frame
            {
                Padding = 0,
                HasShadow = true,
                BackgroundColor = Color.White,
                Content = grid
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The recognizer sits on the ContentView itself, so a tap anywhere on the card fires
            // it, including on the glyph.
            tapGestureRecognizer.Tapped += (s, e) => OnClick?.Invoke();
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// The setter writes straight to the label, so the change shows at once. The getter returns
        /// whatever the label holds now.
        /// </summary>
        public string MainText
        {
            get { return _mainLabel.Text; }
            set { _mainLabel.Text = value; }
        }

        public string SecondaryText
        {
            get { return _secondaryLabel.Text; }
            set { _secondaryLabel.Text = value; }
        }

        public string TernaryText
        {
            get { return _ternaryLabel.Text; }
            set { _ternaryLabel.Text = value; }
        }

        public string QuaternaryText
        {
            get { return _quaternaryLabel.Text; }
            set { _quaternaryLabel.Text = value; }
        }

        public string IconText
        {
            get { return ButtonIconLabel.Text; }
            set { ButtonIconLabel.Text = value; }
        }

        public Color IconColor
        {
            get { return ButtonIconLabel.TextColor; }
            set { ButtonIconLabel.TextColor = value; }
        }
    }
}
