/*
 * Base class for Bluetooth barcode scanner drivers. Subclasses do discovery, connection and
 * listening, and call the two protected helpers to report state changes and scanned barcodes to
 * subscribers. The connection state starts as Closed and can only change through
 * ChangeBluetoothConnectionState. Scans go out as quickscan searches over all barcode types,
 * behind a lock shared across the app.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MITEVEX.Models;
using MITEVEX.Services;

namespace MITEVEX.Helpers.Abstracts
{
    public abstract class BluetoothBarcodeScannerAbstract
    {
        public event OnBarcodeScannedEventHandler OnBarcodeScanned;

        public event OnBluetoothConnectionStateChangedEventHandler OnBluetoothConnectionStateChanged;

        public BluetoothConnectionState BluetoothConnectionState { get; private set; }

        public BluetoothBarcodeScannerAbstract()
        {
            BluetoothConnectionState = BluetoothConnectionState.Closed;
        }

        /// <summary>
        /// Raises the event only on a real change. For example, moving Closed to Connected and then
        /// setting Connected again fires one event, not two.
        /// </summary>
        protected void ChangeBluetoothConnectionState(BluetoothConnectionState state)
        {
            if (BluetoothConnectionState != state)
            {
                BluetoothConnectionState = state;
                OnBluetoothConnectionStateChanged?.Invoke(state);
            }

        }

        protected void NotifyBarcodeScanned(string barcode)
        {
            // A scan is dropped when App.QuickscanLocker.doLock() returns false. This gate stops
            // new scans while the lock is held; with no scan page listening, the lock is not taken.
            if (OnBarcodeScanned != null && App.QuickscanLocker.doLock())
            {
                // Subclasses can't choose the scan method or the barcode type. Every scan is
                // reported as QUICKSCAN and searched against all barcode types.
                OnBarcodeScanned?.Invoke(barcode, Scan.ScanMethod.QUICKSCAN, ScanService.BarcodeTypeToSearch.All);
            }
        }

        public abstract List<string> FindBluetoothDevices();
        public abstract void SetBluetoothDevice(string bluetoothDevice);
        public abstract Task Connect();
        public abstract void Disconnect();

        public abstract void StartListening();
        public abstract void StopListening();

        public abstract bool CheckBluetoothState();
        public abstract void AllowUserToManageBluetooth();
    }
}
