/*
 * Shows a choice criterion as a horizontal radio group centred in the card. The group's items and
 * selection are bound by path to Choices and SelectedItem, and Restore copies the view model's
 * selection straight back into the group.
 */
using MITEVEX.Extentions.Chip;
using MITEVEX.Views.Components.Popups;
using Xamarin.Forms;
using AsNum.XFControls;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels.Filtering;

namespace MITEVEX.Views.Components.Cards
{
    class ChoiceFilterCard : Filtering.FilteringCriteriaViewComponent
    {
        private readonly RadioGroup _radioGroup;
        /// <summary>
        /// Hides the base property with a typed view of it; reading it throws InvalidCastException
        /// if the base holds another view model type.
        /// </summary>
        public new ChoiceCriteriaViewModel ViewModel { get => (ChoiceCriteriaViewModel)base.ViewModel; set => base.ViewModel = value; }

        public ChoiceFilterCard() : base()
        {
            StackLayout layout =  new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };
            _radioGroup = new RadioGroup
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),

            };

            // These paths resolve against the binding context, so they take effect only once that
            // context is set.
            _radioGroup.SetBinding(RadioGroup.ItemsSourceProperty, new Binding("Choices"));
            _radioGroup.SetBinding(RadioGroup.SelectedItemProperty, new Binding("SelectedItem"));

            layout.Children.Add(_radioGroup);

            AddContent(layout);
        }

        public override void Restore()
        {
            _radioGroup.SelectedItem = ViewModel.SelectedItem;
        }
    }
}
