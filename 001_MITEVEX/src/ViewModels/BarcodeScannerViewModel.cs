/*
 * Exposes a bindable list of bonded Bluetooth device names for the barcode scanner screen.
 */
using static MITEVEX.Models.Scan;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MITEVEX.ViewModels
{
    public class BarcodeScannerViewModel : BaseViewModel
    {
        public ObservableCollection<string> BluetoothDevices
        {
            get { return _bluetoothDevices; }
            set { SetValue(ref _bluetoothDevices, value); }
        }
        private ObservableCollection<string> _bluetoothDevices = new ObservableCollection<string>();


        public BarcodeScannerViewModel()
        {
        }

        public void InitializeBluetoothDevicesList(List<string> bondedDevice)
        {
            // Replaces the collection instead of filling the old one, so the new list passes
            // through SetValue in the setter; the constructor copies the given names.
            BluetoothDevices = new ObservableCollection<string>(bondedDevice);
        }
    }
}
