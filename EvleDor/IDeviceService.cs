/*
 * Defines the Bluetooth device contract. Scanning fills an ObservableCollection that raises change
 * events as devices appear, Connect takes a device address, and SendCommand writes raw bytes and
 * reports success.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvleDor
{
    public interface IDeviceService
    {
        bool StartScan();

        void StopScan();

        ObservableCollection<TorratecDevice> AvailableDevices { get; }

        bool IsBluetoothAvailable { get; }

        bool IsScanning { get; }

        TorratecDevice CurrentDevice { get; }

        bool IsDeviceSelected { get; }

        Task<bool> Connect(string address);

        void Disconnect();

        /// <summary>
        /// Settable as well as readable, so the current connection state can be assigned through
        /// this interface.
        /// </summary>
        ConnectionState CurrentConnectionState { get; set; }

        Task<bool> SendCommand(byte[] value);
    }
}
