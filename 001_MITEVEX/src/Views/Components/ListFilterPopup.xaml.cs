/*
 * A popup page that shows filter criteria for one field as checkable rows. Each tap toggles a row
 * and passes the change to the view model. Validating raises OnValidate with the view model's
 * selected and deselected lists, then closes the popups, while cancelling only closes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Iconize;
using Autofac;
using Rg.Plugins.Popup.Pages;

namespace MITEVEX.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListFilterPopup : PopupPage
    {
        public delegate void ValidateHandler(List<string> selectedFilters, List<string> deselectedFilters);

        public event ValidateHandler OnValidate;

        /// <summary>
        /// The getter uses an "as" cast, so it yields null whenever BindingContext holds anything
        /// other than a ListFilterPopupViewModel.
        /// </summary>
        public ListFilterPopupViewModel ViewModel
        {
            get { return BindingContext as ListFilterPopupViewModel; }
            set { BindingContext = value; }
        }

        public ListFilterPopup(string affectedField, ObservableCollection<string> criterias)
        {
            InitializeComponent();
            // Autofac matches NamedParameter by constructor parameter name, so these strings must
            // equal the view model's parameter names.
            ViewModel = AppContainer.Container.Resolve<ListFilterPopupViewModel>(new NamedParameter("affectedField", affectedField),
                                                                                 new NamedParameter("criterias", criterias));
        }

        public void Validate_Clicked(object sender = null, EventArgs e = null)
        {
            OnValidate?.Invoke(ViewModel.SelectedFilters, ViewModel.DeselectedFilters);
            // Closing after the event means subscribers read the lists while the popup is still on
            // the stack.
            Cancel_Clicked();
        }

        public void Cancel_Clicked(object sender = null, EventArgs e = null)
        {
            // Removes every popup on the stack, not only this one.
            Navigation.PopAllPopupAsync();
        }

        protected void OnFilterSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = (CheckableRow)e.SelectedItem;

                if (item == null)
                    return;

                item.IsChecked = !item.IsChecked;
                ((ListView)sender).SelectedItem = null;
                ViewModel.AddRemoveFilter(item.Title, item.IsChecked);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ViewModel.HandleTextChanged?.Execute(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
