// Stand-in for InTheHand.Net.Bluetooth: the paired devices come from the setting BLUETOOTH_PAIRED
// ("name|address|port;..."), and a connection is a TCP socket to 127.0.0.1 on that device's port,
// where a printer stand-in (any listener that keeps what it receives) takes the label.
using System.Net.Sockets;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        readonly string texto;
        public BluetoothAddress(string texto) => this.texto = texto;
        public override string ToString() => texto;
        /// <summary>
        /// Addresses compare by their text here, so two spellings of one address differ, unlike
        /// InTheHand, which compares the parsed numeric address.
        /// </summary>
        public override bool Equals(object? obj) => obj is BluetoothAddress o && o.texto == texto;
        public override int GetHashCode() => texto.GetHashCode();
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothDeviceInfo
    {
        internal int Puerto;
        public string DeviceName { get; internal set; } = "";
        public BluetoothAddress DeviceAddress { get; internal set; } = new("");
    }

    public sealed class BluetoothClient : IDisposable
    {
        TcpClient? tcp;

        public IEnumerable<BluetoothDeviceInfo> PairedDevices =>
            (Environment.GetEnvironmentVariable("BLUETOOTH_PAIRED") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.Split('|'))
                .Select(p => new BluetoothDeviceInfo { DeviceName = p[0], DeviceAddress = new(p[1]), Puerto = int.Parse(p[2]) })
                .ToList();

        public bool Connected => tcp?.Connected ?? false;

        /// <summary>
        /// The service argument is ignored here, unlike InTheHand, which connects to that service
        /// on the device.
        /// </summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            var dispositivo = PairedDevices.FirstOrDefault(d => d.DeviceAddress.Equals(address))
                ?? throw new IOException($"El dispositivo {address} no está emparejado");
            tcp = new TcpClient();
            tcp.Connect("127.0.0.1", dispositivo.Puerto);
        }

        public NetworkStream GetStream() => tcp?.GetStream() ?? throw new InvalidOperationException("No conectado");

        public void Dispose() => tcp?.Dispose();
    }
}
