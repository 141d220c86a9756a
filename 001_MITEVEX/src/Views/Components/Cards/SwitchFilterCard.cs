/*
 * Filter card showing a switch between two labels, bound by name to SwitchLabelLeftText, IsToggle
 * and SwitchLabelRightText. The ViewModel property narrows the base ViewModel to
 * SwitchCriteriaViewModel, so reading it after assigning another criteria type throws an invalid
 * cast.
 */
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Filtering;

using Xamarin.Forms;

namespace MITEVEX.Views.Components.Cards
{
    class SwitchFilterCard : FilteringCriteriaViewComponent
    {

        Switch _mainSwitch;

        public new SwitchCriteriaViewModel ViewModel
        {
            get
            {
                return (SwitchCriteriaViewModel)base.ViewModel;
            }

            set
            {
                base.ViewModel = value;
            }
        }


        public SwitchFilterCard() : base()
        {
            StackLayout rootStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal, HorizontalOptions = new LayoutOptions(LayoutAlignment.Center,true), VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };

            StackLayout switchLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };

            Label leftSwitchLabel = new Label();
            leftSwitchLabel.SetBinding(Label.TextProperty, new Binding("SwitchLabelLeftText"));



            Label rightSwitchLabel = new Label();
            rightSwitchLabel.SetBinding(Label.TextProperty, new Binding("SwitchLabelRightText"));




            _mainSwitch = new Switch();
            _mainSwitch.SetBinding(Switch.IsToggledProperty, new Binding("IsToggle"));




            switchLayout.Children.Add(leftSwitchLabel);
            switchLayout.Children.Add(_mainSwitch);
            switchLayout.Children.Add(rightSwitchLabel);

            rootStack.Children.Add(switchLayout);

            AddContent(rootStack);
        }

        public override void Restore()
        {
            // Pushes the stored toggle state into the switch directly instead of waiting for the
            // binding to refresh it.
            _mainSwitch.IsToggled = ViewModel.IsToggle;

        }
    }
}
