using System.Windows.Input;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// RootPage's toolbar: the machine's connection state and the command that opens the scanner
    /// on the page shown.
    /// </summary>
    public class RootPageViewModel : ViewModelBase
    {
        Command _connectToDeviceCommand;

        public bool IsConnected => BleDeviceService != null && BleDeviceService.CurrentConnectionState == ConnectionState.Connected;

        public ICommand ConnectToDeviceCommand => _connectToDeviceCommand ?? (_connectToDeviceCommand = new Command(
            o => MessagingCenter.Send(MessageBroadcaster.Instance, "machinescan")));

        public void Refresh()
        {
            OnPropertyChanged(nameof(IsConnected));
        }
    }
}
