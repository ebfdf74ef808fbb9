/*
 * Runs a Bluetooth device-picker overlay. It checks Bluetooth availability and permissions, starts
 * a scan, shows the overlay, and then lets the user confirm a device to connect to, cancel, or
 * disconnect. One lazily created instance reads the device list and connection state straight from
 * BleDeviceService, so it keeps only the overlay visibility and the current selection itself. Each
 * command is built on first access and cached in its field. Refresh raises change notifications
 * for the service-backed properties, because their values change outside this class.
 */
using Android.OS;
using EvleDor.Droid;
using EvleDor.Helpers;
using EvleDor.Resx;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleDor
{
    public class ScannerViewModel : ViewModelBase
    {
        #region Variables

        private bool _isVisible;

        private TorratecDevice _selectedDevice;

        private Command _connectToDeviceCommand;

        private Command _cancelCommand;

        private Command _confirmCommand;

        private Command _disconnectCommand;

        private static ScannerViewModel _instance;

        #endregion

        /// <summary>
        /// Built on first read; the private constructor leaves this as the only way to get an
        /// instance.
        /// </summary>
        public static ScannerViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScannerViewModel();
                }

                return _instance;
            }
        }

        private ScannerViewModel() {  }

        #region Getters and Setters

        public System.Collections.ObjectModel.ObservableCollection<TorratecDevice> Devices => BleDeviceService.AvailableDevices;

        /// <summary>
        /// Cancel button command
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(o =>
        {
            // Stops any running scan before hiding the overlay.
            if (BleDeviceService.IsScanning)
            {
                BleDeviceService.StopScan();
            }

            IsVisible = false;
        }));

        /// <summary>
        /// Disconnects from active connection, if any
        /// </summary>
        public ICommand DisconnectCommand => _disconnectCommand ?? (_disconnectCommand = new Command(o =>
        {
            // Disconnect requests are ignored while bonding is in progress; otherwise the stored
            // device is cleared and bindings are refreshed.
            if (BleDeviceService.CurrentConnectionState == ConnectionState.Bonding) return;

            BleDeviceService.Disconnect();
            Settings.Current.Device = null;
            Refresh();
            IsVisible = false;
        }));

        /// <summary>
        /// Connects to the selected device
        /// </summary>
        public ICommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new Command(async o =>
        {
            // Kept in a local because clearing SelectedDevice just below also re-evaluates this
            // command's can-execute state.
            TorratecDevice deviceToConnect = SelectedDevice;

            SelectedDevice = null;

            if (BleDeviceService.IsScanning)
            {
                BleDeviceService.StopScan();
            }

            IsVisible = false;

            // The device is stored in settings before the connection is awaited.
            Settings.Current.Device = deviceToConnect;

            await BleDeviceService.Connect(deviceToConnect.Address);

        }, o =>
        {
            // Confirm is enabled only while a device is selected.
            if (SelectedDevice != null)
            {
                return true;
            }

            return false;
        }));

        /// <summary>
        /// Any exception is swallowed by the empty catch. The method returns early if the overlay
        /// is already showing.
        /// </summary>
        public async void ConnectToDeviceCommand()
        {
            try
            {
                if (IsVisible) return;

                if (!BleDeviceService.IsBluetoothAvailable)
                {
                    await DialogHelper.AlertAsync(AppResources.BluetoothNotPresent, AppResources.MessageErrorTitle,
                        Application.Current.MainPage.Navigation);

                    return;
                }

                if (!BleDeviceService.IsDeviceSelected)
                {
                    // The permission check and the scan run only when no device is selected yet.
                    // On API level S and later the Bluetooth permission message is shown; on older
                    // levels the location message is shown.
                    if (MainActivity.DeviceConnectPermission != PermissionStatus.Granted)
                    {
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                        {
                            await DialogHelper.AlertAsync(AppResources.PermissionBluetoothDeniedMessage,
                                AppResources.PermissionLocationTitle, Application.Current.MainPage.Navigation);

                            return;
                        }
                        else
                        {
                            await DialogHelper.AlertAsync(AppResources.PermissionLocationDenied,
                                AppResources.MessageErrorTitle, Application.Current.MainPage.Navigation);

                            return;
                        }
                    }
                    else
                    {
                        // If the scan fails to start, the overlay stays hidden.
                        if (!BleDeviceService.StartScan()) return;
                    }
                }

                Refresh();

                IsVisible = true;
            }
            catch { }
        }

        /// <summary>
        /// Gets or sets the visibility for the scanner overlay
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // SetProperty returns true only when the value actually changed, so the refresh
                // runs only when the overlay goes from hidden to shown.
                if (SetProperty(ref _isVisible, value))
                {
                    if (value)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected device to connect
        /// </summary>
        public TorratecDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (SetProperty(ref _selectedDevice, value))
                {
                    // Re-evaluates the confirm command so the button's enabled state follows the
                    // selection.
                    _confirmCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsConnected => BleDeviceService.CurrentConnectionState == ConnectionState.Connected;

        /// <summary>
        /// Gets the connected device, if any
        /// </summary>
        public TorratecDevice CurrentDevice => BleDeviceService.CurrentDevice;

        public bool IsDeviceSelected => BleDeviceService.IsDeviceSelected;

        #endregion

        #region Methods

        public void Refresh()
        {
            // These strings must match the property names below for bindings to update.
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("CurrentDevice");
            OnPropertyChanged("IsDeviceSelected");
        }

        #endregion
    }
}
