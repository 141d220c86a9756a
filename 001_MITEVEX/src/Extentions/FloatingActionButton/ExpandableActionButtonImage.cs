/*
 * Stacks a hidden column of ActionButtons above a main button whose command toggles it. Expand
 * switches both the column's visibility and the main icon between add and close. Each button
 * placed by AddButtons closes the column through its Clicked event. Disabling the whole view
 * disables the main button and closes the column too.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MITEVEX.Extentions.FloatingActionButton
{
    /// <summary>
    /// Main floating button that opens a column of smaller buttons above it; a tap on one of them
    /// runs its command and closes the column again.
    /// </summary>
    public class ExpandableActionButtonImage : ContentView
    {
        private readonly StackLayout _layout;
        private readonly StackLayout _buttonsLayout;
        private readonly ActionButton _mainButton;
        /// <summary>
        /// Replaced, not just filled, by the Buttons setter, which then rebuilds the column.
        /// </summary>
        private ObservableCollection<ActionButton> _buttons = new ObservableCollection<ActionButton>();

        public ExpandableActionButtonImage()
        {
            _buttonsLayout = new StackLayout
            {
                IsVisible = false,
                Spacing = 10,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            _mainButton = new ActionButton
            {
                AutomationId = "ExpandableActionButton",
                Size = ActionButtonSize.Normal,
                ButtonIcon = "md-add",
                ButtonIconColor = Color.White,
                Command = new Command(() => Expand(!_buttonsLayout.IsVisible))
            };
            _layout = new StackLayout
            {
                Spacing = 10,
                VerticalOptions = LayoutOptions.End,
                Children = { _buttonsLayout, _mainButton }
            };
            Content = _layout;
            VerticalOptions = LayoutOptions.End;

            // On each IsEnabled change, re-enabling included, the column is closed and the main
            // button follows the new state.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == IsEnabledProperty.PropertyName)
                {
                    _mainButton.IsEnabled = IsEnabled;
                    Expand(false);
                }
            };
        }

        /// <summary>
        /// Padding around the main button.
        /// </summary>
        public double ButtonPadding
        {
            // The setter turns the double into an even Thickness on every side, so the getter
            // reads the left side alone; setting 8 gives 8 back.
            get { return _mainButton.Padding.Left; }
            set { _mainButton.Padding = value; }
        }

        public Color ButtonColor
        {
            get { return _mainButton.ButtonColor; }
            set { _mainButton.ButtonColor = value; }
        }

        public ObservableCollection<ActionButton> Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                AddButtons();
            }
        }

        /// <summary>
        /// Rebuilds the column from Buttons, so buttons added to the collection afterwards show once
        /// this is called again.
        /// </summary>
        public void AddButtons()
        {
            _buttonsLayout.Children.Clear();
            foreach (var button in _buttons)
            {
                // Removing before adding keeps one handler per button when AddButtons runs again
                // on the same buttons, so one tap closes the column once.
                button.Clicked -= _onButtonClicked;
                button.Clicked += _onButtonClicked;
                _buttonsLayout.Children.Add(button);
            }
        }

        private void _onButtonClicked(object sender, System.EventArgs e)
        {
            Expand(false);
        }

        /// <summary>
        /// The only place that opens or closes the column, so the icon always matches: md-close
        /// while open, md-add while closed.
        /// </summary>
        private void Expand(bool open)
        {
            _buttonsLayout.IsVisible = open;
            _mainButton.ButtonIcon = open ? "md-close" : "md-add";
        }
    }
}
