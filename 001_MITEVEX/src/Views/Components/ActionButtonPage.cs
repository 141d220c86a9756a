using System.ComponentModel;
using MITEVEX.Extentions.FloatingActionButton;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    /// <summary>
    /// Base page that hosts a caller-supplied MainContent in a RelativeLayout, with a floating
    /// button in the bottom right corner. A tap on the button calls HandleActionButton.
    /// </summary>
    public class ActionButtonPage : ContentPage
    {
        /// <summary>
        /// The layout is built only when this property changes, so a derived page has to set
        /// MainContent once for anything, including the floating button, to appear.
        /// </summary>
        public static BindableProperty MainContentProperty = BindableProperty.Create(
            propertyName: "MainContent",
            returnType: typeof(ContentView),
            declaringType: typeof(ActionButtonPage),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        // Constant for the floating buttons width
        protected const int _widthFloatingElements = 70;
        protected const int _paddingToBorderFloatingElements = 20;

        /// <summary>
        /// Height of the floating button column. The layout reads it lazily, so a subclass can
        /// raise it in its constructor before MainContent is set.
        /// </summary>
        protected int _height = 70;

        /// <summary>
        /// The view placed in the bottom right corner; a subclass may replace the action button
        /// with its own view in its constructor.
        /// </summary>
        protected View _floatingButton;

        private readonly ActionButton _actionButton;

        public ActionButtonPage() : base()
        {
            Content = new RelativeLayout();
            (Content as RelativeLayout).HorizontalOptions = LayoutOptions.FillAndExpand;
            (Content as RelativeLayout).VerticalOptions = LayoutOptions.FillAndExpand;

            _actionButton = new ActionButton
            {
                AutomationId = "ActionButtonPage_ActionButton",
                Size = ActionButtonSize.Normal,
                ButtonIconColor = Color.White,
                Command = new Command(HandleActionButton)
            };
            _floatingButton = _actionButton;

            // Setting MainContent a second time adds the content and the button again.
            PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == MainContentProperty.PropertyName)
                {
                    (Content as RelativeLayout).Children.Add(MainContent, null, null, Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));
                    (Content as RelativeLayout).Children.Add(_floatingButton, () => new Rectangle(Content.Width - _widthFloatingElements - _paddingToBorderFloatingElements,
                                                             Content.Height - _height - _paddingToBorderFloatingElements,
                                                             _widthFloatingElements, _height));
                }
            };
        }

        public ContentView MainContent
        {
            get { return (ContentView)GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        public Color ButtonColor
        {
            get { return _actionButton.ButtonColor; }
            set { _actionButton.ButtonColor = value; }
        }

        public string ButtonIcon
        {
            get { return _actionButton.ButtonIcon; }
            set { _actionButton.ButtonIcon = value; }
        }

        /// <summary>
        /// Called when the floating action button is tapped; does nothing unless overridden.
        /// </summary>
        protected virtual void HandleActionButton()
        {
        }
    }
}
