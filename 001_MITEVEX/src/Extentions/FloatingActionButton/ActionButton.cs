/*
 * Wraps an IconButton in a content view that fixes its size. The Size setter sets width and height
 * to 44 for Small and 56 otherwise, and the constructor starts at Small. OnSizeAllocated rounds
 * the corners to half the shorter side. Colour, icon and command pass straight to the inner
 * button, whose taps are raised again as Clicked with this view as sender.
 */
using System;
using System.Windows.Input;
using Plugin.Iconize;
using Xamarin.Forms;

namespace MITEVEX.Extentions.FloatingActionButton
{
    /// <summary>
    /// Round floating button showing an Iconize glyph ("md-…") on a coloured background.
    /// </summary>
    public class ActionButton : ContentView
    {
        /// <summary>
        /// Protected so that ActionButtonImage can put an image on the same button.
        /// </summary>
        protected readonly Button _button;
        private ActionButtonSize _size;

        /// <summary>
        /// Raised after the button's command has been run on a tap.
        /// </summary>
        internal event EventHandler Clicked;

        public ActionButton()
        {
            _button = new IconButton
            {
                FontSize = 24,
                Padding = 0,
                BorderWidth = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            _button.Clicked += (s, e) => Clicked?.Invoke(this, e);
            Content = _button;
            HorizontalOptions = LayoutOptions.Center;
            Size = ActionButtonSize.Small;
        }

        public ActionButtonSize Size
        {
            get { return _size; }
            set
            {
                _size = value;
                WidthRequest = HeightRequest = (value == ActionButtonSize.Small ? 44 : 56);
            }
        }

        public Color ButtonColor
        {
            get { return _button.BackgroundColor; }
            set { _button.BackgroundColor = value; }
        }

        public Color ButtonIconColor
        {
            get { return _button.TextColor; }
            set { _button.TextColor = value; }
        }

        public virtual string ButtonIcon
        {
            get { return _button.Text; }
            set { _button.Text = value; }
        }

        public ICommand Command
        {
            get { return _button.Command; }
            set { _button.Command = value; }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // A Normal button of 56 by 56 gets radius 28; the int cast drops halves, so 45 by 45
            // gives 22.
            base.OnSizeAllocated(width, height);
            // Keeps the button round whatever size the caller gave it.
            _button.CornerRadius = (int)(Math.Min(width, height) / 2);
        }
    }
}
