/*
 * Shows a popup listing Bluetooth device names and returns the name the user taps to a waiting
 * caller. The names passed to the constructor are kept and given to the view model each time the
 * page appears, and the list is then resized to fit them. A caller pushes the popup with Show,
 * awaits WaitResponse until a row is tapped, and removes it with Close.
 */
using System;
using System.Collections.Generic;
using MITEVEX.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace MITEVEX.Views.Scan
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BarcodeScannerPopupPage
	{
        private TaskCompletionSource<string> TCSBarcodeScanner;
        public BarcodeScannerViewModel ViewModel
        {
            get
            {
                return BindingContext as BarcodeScannerViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        /// <summary>
        /// Height per row used to size the list to its contents.
        /// </summary>
        private int _heightRowList = 40;
        private List<string> _bondedDevices;

        public BarcodeScannerPopupPage(List<string> bondedDevices)
		{
			InitializeComponent();

			ViewModel = new BarcodeScannerViewModel();
            _bondedDevices = bondedDevices;


        }
        protected override void OnAppearing()
        {
            ViewModel.InitializeBluetoothDevicesList(_bondedDevices);
            _setListViewHeight();
            
        }

        private void _setListViewHeight() {
            // The list is sized to fit its rows exactly; for example, 3 devices × 40 gives a
            // height of 120.
            NamesListView.HeightRequest = ViewModel.BluetoothDevices.Count * _heightRowList;
        }

        void NamesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var deviceName = (string)e.Item;
            // Completes the task returned by the latest WaitResponse call with the tapped device
            // name; a tap with no waiter, or after the first, is ignored.
            TCSBarcodeScanner?.TrySetResult(deviceName);
        }

        public async Task<string> WaitResponse() {
            // Each call replaces the source, so the next tap completes only the task of the most
            // recent caller.
            TCSBarcodeScanner = new TaskCompletionSource<string>();
            return await TCSBarcodeScanner.Task;
        }

        public async void Show() {
            // The popup is pushed without animation, and because this method is async void, the
            // caller cannot await the push.
            await this.Navigation.PushPopupAsync(this, false);
        }

        public async void Close()
        {
            await this.Navigation.PopPopupAsync();
        }
    }
}
