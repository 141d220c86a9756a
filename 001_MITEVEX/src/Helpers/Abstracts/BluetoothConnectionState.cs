/*
 * The three Bluetooth connection states: Opened, Closed and Searching.
 */
namespace MITEVEX.Helpers.Abstracts {
	public enum BluetoothConnectionState {
		Opened,
		Closed,
		Searching
}
}
