/*
 * Handler signature that receives the new BluetoothConnectionState after it changes.
 */
namespace MITEVEX.Helpers.Abstracts {
    public delegate void OnBluetoothConnectionStateChangedEventHandler(BluetoothConnectionState bluetoothConnectionState);
}
