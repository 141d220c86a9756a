/*
 * Connects to a paired Bluetooth barcode reader over an RFCOMM socket and reports each scanned
 * code. FindBluetoothDevices loads the default adapter and the bonded devices, SetBluetoothDevice
 * picks one of them by name, and Connect opens the socket through ConnectAsync and then starts
 * _readData on a background task. The reader loop and Disconnect share the socket through a lock
 * and the listeningToBluetoothDevice flag. The state moves from Closed to Searching to Opened, and
 * goes back to Closed on a connect failure, a disconnect or a read error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.Bluetooth;

using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Abstracts;
using Xamarin.Forms;

namespace MITEVEX.Droid.Helpers
{
    public class AndroidBluetoothBarcodeScanner : BluetoothBarcodeScannerAbstract
    {
        /// <summary>
        /// Chosen by SetBluetoothDevice and cleared by Disconnect, so after a disconnect a device
        /// has to be chosen again before the next Connect.
        /// </summary>
        private BluetoothDevice _connectedBtDevice;
        private ICollection<BluetoothDevice> _bondedDevices;
        /// <summary>
        /// Assigned only in _initializeBluetoothAdapter, which runs only from FindBluetoothDevices.
        /// Until that call, Connect opens no socket and CheckBluetoothState cannot be used.
        /// </summary>
        private BluetoothAdapter _bluetoothAdapter;

        private BluetoothSocket btSocket;

        /// <summary>
        /// Read by the _readData loop on its task. Clearing it ends the loop at its next pass,
        /// which releases the socket lock.
        /// </summary>
        private bool listeningToBluetoothDevice;

        /// <summary>
        /// Stays true until the user accepts the enable prompt once. After that, a disabled adapter
        /// makes Connect fail without asking again.
        /// </summary>
        private bool _askBluetooth = true;

        public override async Task Connect()
        {
            try
            {
                // Only a closed connection may be opened; any other state throws the already-open
                // error.
                if (BluetoothConnectionState == BluetoothConnectionState.Closed)
                {
                    ChangeBluetoothConnectionState(BluetoothConnectionState.Searching);

                    if (_bluetoothAdapter != null)
                    {
                        if (CheckBluetoothState())
                        {
                            await ConnectAsync();
                            // update BluetoothConnectionState
                            ChangeBluetoothConnectionState(BluetoothConnectionState.Opened);

                            // start listening for barcode scan
                            listeningToBluetoothDevice = true;
                            // The read loop runs on its own task because it keeps looping until
                            // listeningToBluetoothDevice is cleared.
                            Task readDataTask = new Task(() => _readData());
                            readDataTask.Start();
                            Device.BeginInvokeOnMainThread(() => App.UserMessages.ShowInfoMessage(AppResources.BLUETOOTH_DEVICE_CONNECTED));
                        }
                        else
                        {
                            // AllowUserToManageBluetooth is async void and is not awaited, so the
                            // exception below is thrown while the prompt is still open. Once the
                            // user enables Bluetooth, Connect has to be called again.
                            if (_askBluetooth)
                            {
                                AllowUserToManageBluetooth();
                            }
                            throw new CustomException("bluetooth not available", AppResources.BLUETOOTH_INACTIVE);
                        }
                    }
                }
                else
                {
                    throw new CustomException("bluetooth connection already opened", AppResources.BLUETOOTH_CONNECTION_ALREADY_OPEN);
                }
            }
            catch (Exception e)
            {
                // Any failure, including the two exceptions thrown above, returns the state to
                // Closed so that a later Connect passes the state check.
                ChangeBluetoothConnectionState(BluetoothConnectionState.Closed);
                throw e;
            }
        }

        public override void Disconnect()
        {
            if (BluetoothConnectionState == BluetoothConnectionState.Opened)
            {
                if (_connectedBtDevice != null && btSocket != null)
                {
                    // The flag is cleared before taking the lock because the reader holds the lock
                    // for its whole loop. The reader has to see the flag, leave the loop and
                    // release the lock before the streams below can be closed.
                    listeningToBluetoothDevice = false;
                    lock (btSocket)
                    {
                        if (btSocket?.InputStream != null)
                        {
                            try
                            {
                                // The input stream is closed before the socket. A failure gets the
                                // function-not-found user message and is rethrown.
                                btSocket.InputStream.Close();
                            }
                            catch (Exception e)
                            {
                                MITEVEX.Exceptions.ExceptionHandler.SetUserMessage(e, AppResources.BLUETOOTH_FUNCTION_NOT_FOUND);
                                throw e;
                            }

                        }
                        if (btSocket != null)
                        {
                            try
                            {
                                btSocket.Close();
                            }
                            catch (Exception e)
                            {
                                MITEVEX.Exceptions.ExceptionHandler.SetUserMessage(e, AppResources.BLUETOOTH_FUNCTION_NOT_FOUND);
                                throw e;
                            }
                        }
                    }
                    _connectedBtDevice = null;
                    btSocket = null;
                }
                
                ChangeBluetoothConnectionState(BluetoothConnectionState.Closed);
            }
        }

        private void _initializeBluetoothAdapter()
        {
            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            if (_bluetoothAdapter == null)
            {
                throw new CustomException("No bluetooth adapter found", AppResources.BLUETOOTH_FUNCTION_NOT_FOUND);
            }
        }

        /// <summary>
        /// Returns a list of bonded (paired) devices' names
        /// </summary>
        /// <returns>A list of bonded (paired) devices' names</returns>
        public override List<string> FindBluetoothDevices()
        {
            _initializeBluetoothAdapter();

            // Only bonded devices are listed, so a reader has to be paired in the system settings
            // first. An empty set throws the not-found error.
            _bondedDevices = _bluetoothAdapter.BondedDevices;
            if (_bondedDevices.Count == 0)
            {
                throw new CustomException("No bluetooth devices found", AppResources.BLUETOOTH_DEVICE_NOT_FOUND);
            }

            return _bondedDevices.Select(d => d.Name).ToList();
        }
        
        /// <summary>
        /// Set bluetooth device by name
        /// </summary>
        /// <param name="bluetoothDevice">Bluetooth device name</param>
        public override void SetBluetoothDevice(string bluetoothDevice)
        {
            // Uses a case-sensitive name match. When two bonded devices share a name the first one
            // wins, and when no name matches the field is left null.
            _connectedBtDevice = _bondedDevices.Where(device => string.Compare(bluetoothDevice, device.Name) == 0).FirstOrDefault();
        }

        public async Task ConnectAsync()
        {
            try
            {
                // The socket uses the first service UUID the device reports.
                var uuid = Java.Util.UUID.FromString(_connectedBtDevice.GetUuids()[0].ToString());

                // Create a Rfcomm Socket
                try
                {
                    btSocket = _connectedBtDevice.CreateRfcommSocketToServiceRecord(uuid);
                }
                catch(Exception e)
                {
                    MITEVEX.Exceptions.ExceptionHandler.SetUserMessage(e, AppResources.BLUETOOTH_CONNECTION_ERROR);
                    throw e;
                }

                // Connect to created socket
                if (btSocket != null)
                {
                    try
                    {
                        await btSocket.ConnectAsync();

                        // A connect that completes without IsConnected set counts as a failure;
                        // the catch below closes the socket before rethrowing.
                        if (!btSocket.IsConnected)
                        {
                            throw new CustomException("Didn't success to connect the bluetooth socket.");
                        }
                    }
                    catch (Exception e)
                    {
                        btSocket.Close();
                        MITEVEX.Exceptions.ExceptionHandler.SetUserMessage(e, AppResources.BLUETOOTH_CONNECTION_ERROR);
                        throw e;
                    }
                }
                else
                {
                    throw new CustomException("Bluetooth socket is null", AppResources.BLUETOOTH_CONNECTION_ERROR);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        private void _readData()
        {
            try
            {
                Encoding encoding = Encoding.UTF8;
                // create a buffer
                byte[] buff = new byte[256];

                // Holding the lock for the whole loop keeps Disconnect from closing the socket
                // while a read is in progress.
                lock (btSocket)
                {
                    while (listeningToBluetoothDevice)
                    {
                        try
                        {
                            // Reads only when bytes are waiting; a pass without data goes straight
                            // back to the flag check.
                            if (btSocket.InputStream.IsDataAvailable())
                            {
                                // read bytes from socket using the littles chunks of data
                                btSocket.InputStream.Read(buff, 0, buff.Length);
                                // One Read call is taken as one scan. For example, a reader
                                // sending "12345\r\n" fills 7 of the 256 bytes and the rest stay
                                // zero. The decoded string therefore ends in null characters,
                                // which _cleanInputString removes along with the line break,
                                // giving "12345".
                                string scannedDeviceBarcode = _cleanInputString(encoding.GetString(buff));
                                // Subscribers are notified on a separate task so the loop goes
                                // back to reading without waiting for them.
                                Task scannedTask = new Task(() => NotifyBarcodeScanned(scannedDeviceBarcode));
                                scannedTask.Start();
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        // Zeroing the buffer after each pass keeps the bytes of a longer earlier
                        // scan from trailing a shorter later one.
                        Array.Clear(buff, 0, buff.Length);
                    }
                }
            }
            catch (Exception e)
            {
                // A read error (the reader switched off) ends the listening: the reader is marked
                // disconnected, so it can be connected again, and the user is told.
                listeningToBluetoothDevice = false;
                App.IsQuickscanConnected = false;
                ChangeBluetoothConnectionState(BluetoothConnectionState.Closed);
                MITEVEX.Exceptions.ExceptionHandler.SetUserMessage(e, AppResources.BLUETOOTH_CONNECTION_ERROR);
                // The error is handled on the main thread because this catch runs on the reader
                // task.
                Device.BeginInvokeOnMainThread(() => MITEVEX.Exceptions.ExceptionHandler.HandleException(e));
            }
        }

        private string _cleanInputString(string inputString)
        {
            // Removes every null, newline and carriage-return character anywhere in the string,
            // not only at its end; for example "12\r\n34\0\0" becomes "1234".
            return inputString.Replace("\0", string.Empty)
                              .Replace("\n", string.Empty)
                              .Replace("\r", string.Empty);

        }

        /// <summary>
        /// Check is bluetooth is enable
        /// </summary>
        /// <returns></returns>
        public override bool CheckBluetoothState()
        {
            if (_bluetoothAdapter.IsEnabled)
            {
                return true;
            }
            return false;
        }

        public async override void AllowUserToManageBluetooth()
        {
            if (await Application.Current.MainPage.DisplayAlert(AppResources.INFO_MESSAGE_TITLE,
                                     AppResources.BLUETOOTH_ASK_ENABLE,
                                     AppResources.VALIDATE_ACTION,
                                     AppResources.REJECT_ACTION
                                    )
                                   )
            {
                // The flag is cleared only when the user accepts; after a refusal, the next failed
                // Connect asks again.
                _askBluetooth = false;
                _bluetoothAdapter.Enable();
            }
        }

        public override void StartListening()
        {
        }

        public override void StopListening()
        {
        }

    }
}
