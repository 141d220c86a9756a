/*
 * A popup page that lists instruments: the constructor hides any visible loading dialog, resolves
 * a view model from the container and fills it with the given list, and picking a row passes that
 * instrument to the caller's callback and closes the popup.
 */
using MITEVEX.Models;
using MITEVEX.ViewModels.Popups;
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MITEVEX.Views.Components.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListPopup : PopupPage
	{
		/// <summary>
		/// Assigned only by the list-taking constructor.
		/// </summary>
		private Action<Instrument> _onInstrumentChoosenAction;

		public SimpleInstrumentViewModel ViewModel
		{
			get { return BindingContext as SimpleInstrumentViewModel; }
			set { BindingContext = value; }
		}

		public ListPopup (List<Instrument> instruments, Action<Instrument> OnInstrumentChoosenAction)
		{
			// A showing loading indicator is hidden so it does not stay over the popup.
			if(Acr.UserDialogs.UserDialogs.Instance.Loading().IsShowing)
            {
                Acr.UserDialogs.UserDialogs.Instance.Loading()?.Hide();
            }
            _onInstrumentChoosenAction = OnInstrumentChoosenAction;
            ViewModel = AppContainer.Container.Resolve<SimpleInstrumentViewModel>();
            ViewModel.SetWithList(instruments);
			InitializeComponent();
		}

        public ListPopup()
        {
            InitializeComponent();
        }

        protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var instrument = (Instrument)e.SelectedItem;

            // The callback runs first, then the popup is popped without awaiting the navigation.
            _onInstrumentChoosenAction.Invoke(instrument);
            PopupNavigation.PopAsync();
        }
    }
}
