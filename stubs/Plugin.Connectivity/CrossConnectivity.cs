// Stand-in for Xam.Plugin.Connectivity: IsConnected and ConnectivityChanged from this machine's network state, which
// a test may override to take the phone off the network and back.
using System;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> current = new Lazy<IConnectivity>(() => new MachineConnectivity());

        public static IConnectivity Current => current.Value;

        /// <summary>For tests: false takes the phone off the network, true puts it back, null returns to this machine's state.</summary>
        public static void SimulateNetwork(bool? available) => ((MachineConnectivity)Current).Simulate(available);
    }

    class MachineConnectivity : IConnectivity
    {
        bool? simulated;

        public MachineConnectivity()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
            {
                if (simulated == null)
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
            };
        }

        public bool IsConnected => simulated ?? NetworkInterface.GetIsNetworkAvailable();

        public void Simulate(bool? available)
        {
            simulated = available;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });
        }

        public event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}
