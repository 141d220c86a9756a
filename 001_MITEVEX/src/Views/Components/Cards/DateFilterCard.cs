/*
 * Lets the user pick a begin and an end date side by side, and each picker writes its date into
 * the typed view model when a date is selected. Restore pushes the stored criteria back into the
 * pickers. HandleReset clears the criteria first and then restores, so the pickers show the reset
 * values.
 */
using MITEVEX.ViewModels.Filtering;
using Xamarin.Forms;

namespace MITEVEX.Views.Components.Cards
{
    class DateFilterCard : Filtering.FilteringCriteriaViewComponent
    {
        StackLayout layout;
        DatePicker beginDatePicker;
        DatePicker endDatePicker;

        public new DateCriteriaViewModel ViewModel { get => (DateCriteriaViewModel)base.ViewModel; set => base.ViewModel = value; }

        public DateFilterCard()
        {
            layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true)
            };

            beginDatePicker = new DatePicker();
            endDatePicker = new DatePicker();

            // The begin picker starts at the minimum DateTime value and the end picker at the
            // current time; these show until a selection or Restore replaces them.
            beginDatePicker.Date = default(System.DateTime);
            endDatePicker.Date = System.DateTime.Now;

            beginDatePicker.DateSelected += delegate
            {
                ViewModel.BeginDateCriteria = beginDatePicker.Date;
            };

            endDatePicker.DateSelected += delegate
            {
                ViewModel.EndDateCriteria = endDatePicker.Date;
            };

            // A text label comes before each picker, so the row reads label, begin picker, label,
            // end picker.
            Label beginDateText = new Label { Text = "Du ", FontSize = 18, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.Black };
            Label endDateText = new Label { Text = "au ", FontSize = 18, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.Black };

            layout.Children.Add(beginDateText);
            layout.Children.Add(beginDatePicker);
            layout.Children.Add(endDateText);
            layout.Children.Add(endDatePicker);

            AddContent(layout);
        }

        public override void Restore()
        {
            beginDatePicker.Date = ViewModel.BeginDateCriteria;
            endDatePicker.Date = ViewModel.EndDateCriteria;
        }

        public override void HandleReset()
        {
            // Order matters: resetting after Restore would leave the pickers showing the old
            // dates.
            ViewModel.ResetCriteria();
            Restore();
        }
    }
}
