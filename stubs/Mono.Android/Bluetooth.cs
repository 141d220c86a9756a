// Stand-in for Mono.Android (Android.Bluetooth): only the members this app calls. The adapter has one
// paired barcode reader; the socket to it is a loopback TCP connection, and the host plays the reader
// by sending codes from the far end (BluetoothDevice.Emit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; private set; } = true;

        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice> { new BluetoothDevice("Lecteur Bluetooth") };

        public bool Enable()
        {
            IsEnabled = true;
            return true;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        /// <summary>The serial port profile, the one service the reader offers.</summary>
        internal static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");

        internal Socket Link;

        internal BluetoothDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public OS.ParcelUuid[] GetUuids()
        {
            return new[] { new OS.ParcelUuid(SerialPort) };
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this, Guid.Parse(uuid.ToString()));
        }

        /// <summary>The reader's trigger: sends the code and a CR LF in one write. False when no phone is connected.</summary>
        public bool Emit(string code)
        {
            Socket link = Link;
            if (link == null || !link.Connected)
            {
                return false;
            }
            link.Send(Encoding.UTF8.GetBytes(code + "\r\n"));
            return true;
        }
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice _device;
        readonly Guid _service;
        Socket _socket;

        internal BluetoothSocket(BluetoothDevice device, Guid service)
        {
            _device = device;
            _service = service;
        }

        public bool IsConnected
        {
            get { return _socket != null && _socket.Connected; }
        }

        public Runtime.InputStreamInvoker InputStream { get; private set; }

        public async System.Threading.Tasks.Task ConnectAsync()
        {
            if (_service != BluetoothDevice.SerialPort)
            {
                throw new IOException("Service discovery failed");
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var accept = listener.AcceptSocketAsync();
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                await _socket.ConnectAsync(listener.LocalEndpoint);
                _device.Link?.Dispose();
                _device.Link = await accept;
            }
            finally
            {
                listener.Stop();
            }
            InputStream = new Runtime.InputStreamInvoker(_socket);
        }

        public void Close()
        {
            _socket?.Dispose();
            _device.Link?.Dispose();
            _device.Link = null;
        }
    }
}

namespace Android.Runtime
{
    public sealed class InputStreamInvoker : NetworkStream
    {
        internal InputStreamInvoker(Socket socket) : base(socket, true)
        {
        }

        /// <summary>Waits up to 50 ms for data, then tells whether some can be read without blocking.</summary>
        public bool IsDataAvailable()
        {
            Socket.Poll(50000, SelectMode.SelectRead);
            return DataAvailable;
        }
    }
}
