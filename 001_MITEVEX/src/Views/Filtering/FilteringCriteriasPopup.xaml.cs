/*
 * A popup page where the user checks filtering criteria and receives the checked ones through an
 * event. The constructor resolves its view model from the Autofac container, sets the title and
 * button labels, restores the previously active criteria, and then builds the XAML. Tapping a row
 * flips its check state. Validate raises OnValidate with the checked parameters, Cancel raises
 * OnCancel, and both then close every open popup.
 */
using MITEVEX.Exceptions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Components;
using Autofac;

namespace MITEVEX.Views.Filtering
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilteringCriteriasPopup : PopupPage
    {
        public delegate void FilteringBuildParameterHandler(IEnumerable<FilteringCriteriaBuildParameter> criteriaBuildParameters);
        public delegate void CancelHandler();

        public event FilteringBuildParameterHandler OnValidate;
        public event CancelHandler OnCancel;

        public FilteringCriteriasPopupViewModel ViewModel
        {
            // Returns null if the BindingContext has been replaced by an object of another type.
            get { return BindingContext as FilteringCriteriasPopupViewModel; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="activeCriterias"></param>
        public FilteringCriteriasPopup(IEnumerable<FilteringCriteriaBuildParameter> activeCriterias)
        {
            ViewModel = AppContainer.Container.Resolve<FilteringCriteriasPopupViewModel>();
            ViewModel.Title = AppResources.FILTER_ADD_FILTER;
            ViewModel.ValidateLabel = AppResources.LABEL_ADD.ToUpper();
            ViewModel.CancelLabel = AppResources.COMMON_CANCEL.ToUpper();

            // The active criteria are restored before InitializeComponent, so the XAML is built
            // against a view model that already holds those checks.
            ViewModel.RestoreActiveCriteria(activeCriterias);

            InitializeComponent();
        }

        public void Validate_Clicked(object sender, EventArgs e)
        {
            try
            {

                // If the handler or the view model throws, the exception goes to ExceptionHandler
                // and the popups are not closed.
                OnValidate?.Invoke(this.ViewModel.GetCheckedFilteringCriteriaBuildParameters());
                // The close is not awaited, so the method returns before the popups are gone.
                Navigation.PopAllPopupAsync();

            }
            catch (Exception ex)
            {

                ExceptionHandler.HandleException(ex);
            }
        }

        public void Cancel_Clicked(object sender, EventArgs e)
        {
            OnCancel?.Invoke();
            Navigation.PopAllPopupAsync();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnFilterRowTapped(object sender, ItemTappedEventArgs e)
        {
            var currentRow = ((CheckableRow)e.Item);

            ((ListView)sender).SelectedItem = null;

            currentRow.IsChecked = !currentRow.IsChecked;
        }
    }
}
